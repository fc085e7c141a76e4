using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FreeSwitchStub;
using Meltaren.Agbara.API;
using Xunit;

/// <summary>
/// The switch stand-in on the port of the tests' App.config, and one CallAPI on it: CallAPI's
/// processor server takes the fixed port 8011, so the tests that use it share it and run one at a time.
/// </summary>
public class Telephony
{
    public readonly Switch Switch = new Switch(18021, "TestPass") { RingMs = 60, TalkMs = 200 };
    public readonly CallAPI Api;
    public readonly ConcurrentQueue<object> Events = new ConcurrentQueue<object>();
    public Action<AnsweredEvent> OnAnswer = e => e.HangUp();

    public Telephony()
    {
        Switch.Start();
        Api = new CallAPI();
        Api.OnCallRinging += (s, e) => Events.Enqueue(e);
        Api.OnCallAnswer += (s, e) => { Events.Enqueue(e); OnAnswer(e); };
        Api.OnCallHangup += (s, e) => Events.Enqueue(e);
        Meltaren.AgbaraVOIP.Program.Start();
    }

    /// <summary>Resets the stand-in's settings for a test.</summary>
    public void Reset(Action<AnsweredEvent> onAnswer, params string[] down)
    {
        Switch.DownGateways = new HashSet<string>(down);
        Switch.Digits = "";
        Switch.RecordMs = 0;
        OnAnswer = onAnswer ?? (e => e.HangUp());
        lock (Switch.Log) Switch.Log.Clear();
        Switch.Calls.Clear();
    }

    /// <summary>The events of one request, once its hangup came (or after ten seconds).</summary>
    public List<object> Of(string requestUUID)
    {
        Func<object, string> id = e => e is RingingEvent ? ((RingingEvent)e).RequestUUID : e is AnsweredEvent ? ((AnsweredEvent)e).RequestUUID : ((HangUpEvent)e).RequestUUID;
        for (int i = 0; i < 100 && !Events.Any(e => e is HangUpEvent && id(e) == requestUUID); i++) Thread.Sleep(100);
        Thread.Sleep(300);
        return Events.Where(e => id(e) == requestUUID).ToList();
    }

    public int Logged(string text)
    {
        lock (Switch.Log) return Switch.Log.Count(l => l.Contains(text));
    }
}

[CollectionDefinition("switch")]
public class SwitchCollection : ICollectionFixture<Telephony> { }
