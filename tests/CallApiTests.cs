using System.Linq;
using Meltaren.Agbara.API;
using Meltaren.Agbara.API.Model;
using Xunit;

[Collection("switch")]
public class CallApiTests
{
    readonly Telephony t;

    /// <summary>
    /// xUnit passes in the one Telephony built for the "switch" collection, so the switch and its
    /// event queue outlive each test; Reset and filtering by RequestUUID keep the tests apart.
    /// </summary>
    public CallApiTests(Telephony t)
    {
        this.t = t;
    }

    [Fact]
    public void PstnCallRingsAnswersAndHangsUp()
    {
        t.Reset(null);
        CallResponse r = t.Api.PSTNCall(new PstnCallRequest { From = "5551000", To = "5552000" });
        Assert.True(r.Result);
        Assert.Equal("Call Request Executed Successfully", r.Message);
        // Of filters the shared queue by this RequestUUID, so events left over from earlier tests
        // are not counted.
        var events = t.Of(r.RequestUUID);
        Assert.IsType<RingingEvent>(events[0]);
        AnsweredEvent answer = Assert.IsType<AnsweredEvent>(events[1]);
        Assert.Equal("5552000", answer.To);
        // It answered on the first of three attempts and still reports its hangup.
        HangUpEvent hangup = Assert.IsType<HangUpEvent>(events.Last());
        Assert.Equal(answer.CallUUID, hangup.CallUUID);
        Assert.Equal(3, events.Count);
        // Exactly one log line dials 5552000 through pstn1, so no other gateway was tried.
        Assert.Equal(1, t.Logged("]sofia/gateway/pstn1/5552000 'park' inline"));
    }

    [Fact]
    public void SipCallGoesThroughTheVoipGateways()
    {
        t.Reset(null);
        CallResponse r = t.Api.SIPCall(new SipCallRequest { From = "1000", To = "2000" });
        var events = t.Of(r.RequestUUID);
        // Compares the types in order, so ringing must come before answer and answer before
        // hangup.
        Assert.Equal(new[] { typeof(RingingEvent), typeof(AnsweredEvent), typeof(HangUpEvent) }, events.Select(e => e.GetType()));
        Assert.Equal(1, t.Logged("originate_timeout=20,ignore_early_media=true,absolute_codec_string=G722]sofia/gateway/voip1/2000"));
    }

    [Fact]
    public void FromAndToAreMandatory()
    {
        // Neither request is expected to reach the switch, so the test skips Reset and never waits
        // in Of.
        CallResponse pstn = t.Api.PSTNCall(new PstnCallRequest { To = "5552000" });
        CallResponse sip = t.Api.SIPCall(new SipCallRequest { From = "1000" });
        foreach (CallResponse r in new[] { pstn, sip })
        {
            Assert.False(r.Result);
            Assert.Equal("Mandatory Parameters Missing", r.Message);
            Assert.Equal("", r.RequestUUID);
        }
    }

    [Fact]
    public void DownGatewayFallsBackToTheNext()
    {
        t.Reset(null, "sofia/gateway/pstn1");
        CallResponse r = t.Api.PSTNCall(new PstnCallRequest { From = "5551000", To = "5552000" });
        var events = t.Of(r.RequestUUID);
        Assert.Equal(3, events.Count);
        // The fallback dial is expected to carry pstn2's own timeout and codec, not pstn1's.
        Assert.Equal(1, t.Logged("originate_timeout=45,ignore_early_media=true,absolute_codec_string=PCMA]sofia/gateway/pstn2/5552000"));
    }

    [Fact]
    public void AllGatewaysDownEndInOneHangup()
    {
        t.Reset(null, "sofia/gateway/pstn1", "sofia/gateway/pstn2");
        CallResponse r = t.Api.PSTNCall(new PstnCallRequest { From = "5551000", To = "5552000" });
        // Assert.Single requires that the failed dials raise no ringing or answer event and only
        // one hangup.
        HangUpEvent hangup = Assert.IsType<HangUpEvent>(Assert.Single(t.Of(r.RequestUUID)));
        Assert.Equal("GATEWAY_DOWN", hangup.HangupCause);
        // pstn1 once, pstn2 twice, as the retries say.
        Assert.Equal(3, t.Logged("bgapi originate"));
    }

    [Fact]
    public void HangupOnRingEndsTheCallWithoutRedialling()
    {
        t.Reset(null);
        // A HangupOnRing of "0" is expected to become an immediate hangup on ring, with no
        // sched_hangup.
        CallResponse r = t.Api.PSTNCall(new PstnCallRequest { From = "5551000", To = "5552000", HangupOnRing = "0" });
        var events = t.Of(r.RequestUUID);
        Assert.Equal("ORIGINATOR_CANCEL", Assert.IsType<HangUpEvent>(events.Last()).HangupCause);
        Assert.Single(events.OfType<HangUpEvent>());
        Assert.Equal(1, t.Logged("bgapi originate [execute_on_ring='hangup ORIGINATOR_CANCEL',"));
    }

    [Fact]
    public void DialVariablesReachTheSwitch()
    {
        // An answer handler that does nothing leaves the call up, so only the time limit can end
        // it.
        t.Reset(e => { });
        // The space in From and the second number in To test how the request is cleaned up before
        // it is dialled.
        CallResponse r = t.Api.PSTNCall(new PstnCallRequest { From = "555 1000", To = "5552000,5553000", SendDigits = "12#", TimeLimit = "1", HangupOnRing = "5" });
        var events = t.Of(r.RequestUUID);
        // Nobody hangs up: the time limit does, through the schedule set at answer.
        Assert.Equal("ALLOTTED_TIMEOUT", Assert.IsType<HangUpEvent>(events.Last()).HangupCause);
        // HangupOnRing 5 is expected as sched_hangup +5, SendDigits as send_dtmf on answer, and
        // TimeLimit 1 as sched_api +1.
        Assert.Equal(1, t.Logged("execute_on_ring='sched_hangup +5 ORIGINATOR_CANCEL',execute_on_answer='send_dtmf 12#',api_on_answer='sched_api +1 "));
        Assert.Equal(1, t.Logged("agbara_request_uuid=" + r.RequestUUID + ",origination_caller_id_number=5551000,agbara_app=true,originate_timeout=30,"));
        Assert.Equal(1, t.Logged("executed on answer: send_dtmf 12#"));
        Assert.Equal(1, t.Logged("scheduled: hupall ALLOTTED_TIMEOUT agbara_request_uuid " + r.RequestUUID));
        // Only the first number of To is dialled; 5553000 must not appear in any log line.
        Assert.Equal(0, t.Logged("5553000"));
    }
}
