/*
 * Each test places one outbound PSTN call through the Agbara API and hands Answered a script that
 * drives the answered call. It then checks what the script put in results, the events returned for
 * the request and how often the switch logged a given line. The "switch" collection shares one
 * Telephony fixture, so these tests run one after another, and Reset is given each new script and
 * the gateways to treat as down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Meltaren.Agbara.API;
using Meltaren.Agbara.API.Model;
using Xunit;

[Collection("switch")]
public class AnsweredCallTests
{
    readonly Telephony t;
    readonly List<object> results = new List<object>();

    public AnsweredCallTests(Telephony t)
    {
        this.t = t;
    }

    /// <summary>
    /// Gives what t.Of returns for the new call's RequestUUID; the tests read the script's results
    /// and the HangUpEvent from it as soon as it returns, so the script has already run by then.
    /// </summary>
    List<object> Answered(Action<AnsweredEvent> drive, params string[] down)
    {
        t.Reset(drive, down);
        return t.Of(t.Api.PSTNCall(new PstnCallRequest { From = "5551000", To = "5552000" }).RequestUUID);
    }

    [Fact]
    public void SpeakLoopsThenDigitsArePressedOrNot()
    {
        Answered(e =>
        {
            // Only four digits of 0042 give 42, so the default GetDigit must allow a max of at
            // least 4; with Digits empty, the switch removes the variable, and GetDigit gives -1.
            t.Switch.Digits = "0042";
            e.Speak("hello", false, 2);
            results.Add(e.GetDigit());
            t.Switch.Digits = "";
            // This is logged below as min 1, max 2, 1 try and a 3000 ms timeout, read into
            // pagd_input.
            results.Add(e.GetDigit(2, 3));
            e.HangUp();
        });
        // Both speak loops were taken before the digits came back.
        Assert.Equal(new object[] { 42, -1 }, results);
        // Both loops go out as one sendmsg with loops: 2 and event-lock, so it is logged once
        // rather than twice.
        Assert.Equal(1, t.Logged("execute-app-name: speak | execute-app-arg: flite|kal|hello | loops: 2 | event-lock: true"));
        Assert.Equal(1, t.Logged("execute-app-arg: 1 2 1 3000 # silence_stream://1 silence_stream://1 pagd_input 0123456789*#"));
    }

    [Fact]
    public void PlayAndWait()
    {
        Stopwatch watch = new Stopwatch();
        Answered(e =>
        {
            results.Add(e.Play("/sounds/hello.wav", "#"));
            watch.Start();
            // The watch times only this call, so the playback before it does not count towards the
            // 1000 ms.
            e.Wait(1);
            watch.Stop();
            e.HangUp();
        });
        Assert.Equal(new object[] { true }, results);
        // A terminator makes Play set playback_terminators before the playback itself.
        Assert.Equal(1, t.Logged("execute-app-name: set | execute-app-arg: playback_terminators=#"));
        Assert.Equal(1, t.Logged("execute-app-name: playback | execute-app-arg: /sounds/hello.wav"));
        Assert.True(watch.ElapsedMilliseconds >= 1000);
    }

    [Fact]
    public void RecordWithAndWithoutBeep()
    {
        Answered(e =>
        {
            // With RecordMs still 0, the switch takes the limit from a[1] of the record arg, so 3
            // gives 3000 ms; after RecordMs is set to 1500, the next Record reports 1500 whatever
            // its limit.
            results.Add(e.Record(true, 3));
            t.Switch.RecordMs = 1500;
            results.Add(e.Record());
            e.HangUp();
        });
        RecordResponse beeped = (RecordResponse)results[0], plain = (RecordResponse)results[1];
        Assert.True(beeped.Result);
        Assert.Equal(3000, beeped.RecordDuration);
        Assert.EndsWith(".wav", beeped.RecordFile);
        Assert.Equal(1500, plain.RecordDuration);
        Assert.Equal(1, t.Logged("execute-app-name: playback | execute-app-arg: tone_stream://%(300,200,700)"));
        // The beep is played as a tone_stream first, and the record arg carries the 3 s limit
        // followed by 500 and 15.
        Assert.Equal(1, t.Logged(" 3 500 15 | event-lock: true"));
    }

    [Fact]
    public void HangUpAtOnceOrLater()
    {
        HangUpEvent now = Answered(e => e.HangUp()).OfType<HangUpEvent>().Single();
        Assert.Equal("NORMAL_CLEARING", now.HangupCause);

        // The call stays in its conference until the scheduled hangup ends it.
        Stopwatch watch = Stopwatch.StartNew();
        // HangUp(2) goes out as sched_api +2, so the conference holds the call until the scheduled
        // uuid_kill ends it with ALLOTTED_TIMEOUT; the watch stops only once Conference returns,
        // hence at least 2000 ms.
        HangUpEvent later = Answered(e => { e.HangUp(2); e.Conference(); watch.Stop(); }).OfType<HangUpEvent>().Single();
        Assert.Equal("ALLOTTED_TIMEOUT", later.HangupCause);
        Assert.True(watch.ElapsedMilliseconds >= 2000);
        Assert.Equal(1, t.Logged("api sched_api +2 "));
        Assert.Equal(1, t.Logged("execute-app-name: conference | execute-app-arg: " + later.CallUUID));
    }

    [Fact]
    public void ActionsOnACallThatHungUpReturnAtOnce()
    {
        Answered(e =>
        {
            // The call is hung up in the switch first, so every later sendmsg gets an invalid
            // session id, and each action must give its failed value: false, -1, false.
            t.Switch.Hangup(t.Switch.Calls[e.CallUUID], "NORMAL_CLEARING");
            results.Add(e.Play("/sounds/hello.wav"));
            results.Add(e.GetDigit());
            results.Add(e.Record(true).Result);
            e.Speak("hello");
            e.Wait(1);
            results.Add("returned");
        });
        Assert.Equal(new object[] { false, -1, false, "returned" }, results);
    }

    [Fact]
    public void DialPstnFallsBackAndDialSipBridges()
    {
        Answered(e =>
        {
            // Because pstn1 is down, the bridge must list pstn1 and then a second target after
            // '|'. The switch skips pstn1 and keeps a leg on pstn2, so pstn1 never enters Calls.
            e.DialPSTN(new List<PstnCallRequest> { new PstnCallRequest { From = "5551000", To = "5553000" } });
            e.DialSIP(new List<SipCallRequest> { new SipCallRequest { From = "1000", To = "3000" } });
            e.HangUp();
        }, "sofia/gateway/pstn1");
        Assert.Equal(1, t.Logged("]sofia/gateway/pstn1/5553000|[agbara_request_uuid="));
        Assert.Equal(1, t.Logged("]sofia/gateway/voip1/3000|[agbara_request_uuid="));
        Assert.Single(t.Switch.Calls.Values, c => c.Gateway == "sofia/gateway/pstn2" && c.Number == "5553000");
        // The voip1 leg is already down, because the switch's bridge hangs it up after TalkMs
        // before the application completes.
        Assert.Single(t.Switch.Calls.Values, c => c.Gateway == "sofia/gateway/voip1" && c.Number == "3000" && !c.Up);
        Assert.DoesNotContain(t.Switch.Calls.Values, c => c.Gateway == "sofia/gateway/pstn1");
    }

    [Fact]
    public void IncomingCallReachesTheProcessor()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // The synchronized writer lets several threads write into the one StringWriter; finally
        // puts the real console back even when an assertion fails.
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            // The processor is expected on loopback port 8011. The loop waits up to 50 × 100 ms =
            // 5 s for it to print CHANNEL_HANGUP_COMPLETE, which follows when the switch's answer
            // application hangs up after TalkMs.
            var call = t.Switch.PlaceIncomingCall(new IPEndPoint(IPAddress.Loopback, 8011), "5557000", "5558000");
            for (int i = 0; i < 50 && !output.ToString().Contains("CHANNEL_HANGUP_COMPLETE"); i++) Thread.Sleep(100);
            string printed = output.ToString();
            Assert.Contains("Unique-ID = " + call.Uuid, printed);
            Assert.Contains("Caller-Destination-Number = 5558000", printed);
            Assert.Contains("Call answered", printed);
            Assert.Contains("application done answer", printed);
            Assert.Contains("channel complete with CHANNEL_HANGUP_COMPLETE", printed);
        }
        finally
        {
            Console.SetOut(console);
        }
    }
}
