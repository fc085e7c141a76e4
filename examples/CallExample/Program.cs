using System;
using System.Threading;
using Meltaren.Agbara.API;
using Meltaren.Agbara.API.Model;

// dotnet run --project examples/CallExample -- pstn|sip <number>, or -- incoming
// Places one call through CallAPI (settings in App.config) and prints what happens to it.
class Program
{
    static void Main(string[] args)
    {
        CallAPI api = new CallAPI();
        ManualResetEvent done = new ManualResetEvent(false);
        api.OnCallRinging += (s, e) => Console.WriteLine("Ringing: request {0}, to {1}, from {2}", e.RequestUUID, e.To, e.From);
        api.OnCallAnswer += (s, e) =>
        {
            Console.WriteLine("Answered: request {0}, call {1}", e.RequestUUID, e.CallUUID);
            e.Speak("Welcome. Please enter your code.");
            Console.WriteLine("Digits pressed: {0}", e.GetDigit(4, 5, "#"));
            Console.WriteLine("Played: {0}", e.Play("/sounds/thanks.wav"));
            RecordResponse record = e.Record(true, 10);
            Console.WriteLine("Recorded: {0} {1} ({2} ms)", record.Result, record.RecordFile, record.RecordDuration);
            e.HangUp();
        };
        api.OnCallHangup += (s, e) => { Console.WriteLine("Hangup: request {0}, call {1}, cause {2}", e.RequestUUID, e.CallUUID, e.HangupCause); done.Set(); };

        if (args[0] == "incoming")
        {
            Console.WriteLine("Waiting for an incoming call on 127.0.0.1:8011");
            Thread.Sleep(5000);
            return;
        }
        CallResponse response = args[0] == "sip"
            ? api.SIPCall(new SipCallRequest { From = "5551000", To = args[1], TimeLimit = "60" })
            : api.PSTNCall(new PstnCallRequest { From = "5551000", To = args[1], SendDigits = "1w2", HangupOnRing = "" });
        Console.WriteLine("CallResponse: {0} {1} {2}", response.Result, response.Message, response.RequestUUID);
        done.WaitOne(TimeSpan.FromSeconds(30));
    }
}
