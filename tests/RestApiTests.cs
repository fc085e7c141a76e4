using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using FreeSwitchStub;
using Xunit;

/// <summary>The REST API server as its start serves it, over HTTP, against the switch stand-in.</summary>
[Collection("switch")]
public class RestApiTests
{
    static readonly HttpClient http = new HttpClient();
    readonly Telephony t;

    public RestApiTests(Telephony t)
    {
        this.t = t;
        t.Reset(e => { }, "gwDown");
    }

    JsonElement Post(string route, params string[] form)
    {
        var fields = new Dictionary<string, string>();
        // Form is read as name and value pairs; an odd count indexes past its end and throws.
        for (int i = 0; i < form.Length; i += 2) fields[form[i]] = form[i + 1];
        HttpResponseMessage response = http.PostAsync("http://127.0.0.1:18088/" + route, new FormUrlEncodedContent(fields)).Result;
        // Every route must answer with a JSON body, since the HTTP status is never checked.
        return JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;
    }

    /// <summary>Places a call and gives the switch's answered leg of it.</summary>
    Call Placed(string gateways = "gwA", string to = "5552000")
    {
        JsonElement r = Post("Call", "From", "5551000", "To", to, "Gateways", gateways, "AnswerUrl", "http://127.0.0.1/answer", "GatewayTimeouts", "30,40");
        Assert.True(r.GetProperty("Result").GetBoolean());
        string id = r.GetProperty("RequestUUID").GetString();
        // The originate runs as a bgapi job, and the switch takes RingMs (100 ms by default)
        // before answering, so 400 ms leaves time for the leg to be in Calls and up; Single fails
        // if two legs carry this request id.
        Thread.Sleep(400);
        return t.Switch.Calls.Values.Single(c => c.Vars["agbaravoip_request_uuid"] == id);
    }

    static void Answers(JsonElement r, string message, bool result = true)
    {
        Assert.Equal(message, r.GetProperty("Message").GetString());
        Assert.Equal(result, r.GetProperty("Result").GetBoolean());
    }

    [Fact]
    public void CallReachesTheSwitchWithItsVariables()
    {
        Call call = Placed();
        Assert.Equal("gwA", call.Gateway);
        Assert.Equal("5551000", call.CallerId);
        Assert.Equal("http://127.0.0.1/answer", call.Vars["agbaravoip_answer_url"]);
        // GatewayTimeouts pair with the gateways in order, so the first gateway, gwA, gets 30.
        Assert.Equal("30", call.Vars["originate_timeout"]);
        Assert.True(call.Up);
    }

    [Fact]
    public void DownGatewayIsFollowedByTheNext()
    {
        // gwDown fails before it enters Calls, so the only leg is on gwB with the second timeout,
        // 40, after two logged originates.
        Call call = Placed("gwDown,gwB");
        Assert.Equal("gwB", call.Gateway);
        Assert.Equal("40", call.Vars["originate_timeout"]);
        Assert.Equal(2, t.Logged("bgapi originate"));
    }

    [Fact]
    public void MissingFieldOrFailedCallIsAnswered()
    {
        // Without AnswerUrl, the request is refused before anything reaches the switch, and
        // RequestUUID comes back empty.
        JsonElement r = Post("Call", "From", "5551000", "To", "5552000", "Gateways", "gwA");
        Answers(r, "Mandatory Parameters Missing", false);
        Assert.Equal("", r.GetProperty("RequestUUID").GetString());
        // No retry leaves no gateway attempt to dial.
        r = Post("Call", "From", "5551000", "To", "5552000", "Gateways", "gwA", "GatewayRetries", "0", "AnswerUrl", "http://127.0.0.1/answer");
        Answers(r, "Call Request Failed", false);
        Assert.Equal("", r.GetProperty("RequestUUID").GetString());
        // With no Destination, the transfer never reaches the switch, so no uuid_transfer is
        // logged.
        Answers(Post("TransferCall", "CallUUID", "x"), "Mandatory Parameters Missing", false);
        Assert.Equal(0, t.Logged("uuid_transfer"));
    }

    [Fact]
    public void BulkCallPlacesEachNumber()
    {
        // To is split on the given Delimiter '<' into 1001 and 1002, one call and request id for
        // each.
        JsonElement r = Post("BulkCall", "From", "5551000", "To", "1001<1002", "Delimiter", "<", "Gateways", "gwA", "AnswerUrl", "http://127.0.0.1/answer");
        Answers(r, "Call Request Executed Successfully");
        Assert.Equal(2, r.GetProperty("RequestUUIDs").GetArrayLength());
        Thread.Sleep(400);
        // The numbers are sorted before comparing, because Calls is a dictionary with no set
        // order.
        Assert.Equal(new[] { "1001", "1002" }, t.Switch.Calls.Values.Select(c => c.Number).OrderBy(n => n));
    }

    [Fact]
    public void HangUpCallByCallOrByRequest()
    {
        Call first = Placed(), second = Placed();
        // A call can be hung up by its switch uuid or by the request id kept in
        // agbaravoip_request_uuid. Hanging up the first again passes the switch's -ERR reply back
        // as the Message, with Result false.
        Answers(Post("HangUpCall", "CallUUID", first.Uuid), "Hangup Call Executed");
        Answers(Post("HangUpCall", "RequestUUID", second.Vars["agbaravoip_request_uuid"]), "Hangup Call Executed");
        Assert.False(first.Up || second.Up);
        Answers(Post("HangUpCall", "CallUUID", first.Uuid), "-ERR No such channel!", false);
    }

    [Fact]
    public void TransferCallMovesTheCall()
    {
        Call call = Placed();
        Answers(Post("TransferCall", "CallUUID", call.Uuid, "Destination", "5559000"), "Transfer Call Executed");
        Assert.Equal("5559000", call.Vars["transfer_destination"]);
    }

    [Fact]
    public void HangUpAllCallEndsEveryCall()
    {
        Call first = Placed(), second = Placed();
        // The switch's hupall ends each call still up that matches its optional variable and
        // value, so both placed calls go down.
        Answers(Post("HangUpAllCall"), "Hangup All Calls Executed");
        Assert.False(first.Up || second.Up);
    }

    [Fact]
    public void ScheduledHangUpRunsUnlessCancelled()
    {
        Call kept = Placed(), ended = Placed();
        // Both hangups are due in 1 s, and the first is cancelled through its ScheduleId, which
        // must be the key the switch's sched_del looks up.
        JsonElement cancelled = Post("ScheduleHangUpCall", "CallUUID", kept.Uuid, "Time", "1");
        JsonElement scheduled = Post("ScheduleHangUpCall", "CallUUID", ended.Uuid, "Time", "1");
        Answers(scheduled, "Scheduled Hangup Executed");
        Answers(Post("CancelScheduleHangUpCall", "ScheduleId", cancelled.GetProperty("ScheduleId").GetString()), "Scheduled Hangup Cancelled");
        Thread.Sleep(1500);
        Assert.True(kept.Up);
        Assert.Equal("ALLOTTED_TIMEOUT", ended.Vars["hangup_cause"]);
        // The switch drops a schedule once it fires, so cancelling the one that already ran finds
        // no such id.
        Answers(Post("CancelScheduleHangUpCall", "ScheduleId", scheduled.GetProperty("ScheduleId").GetString()), "-ERR no such id " + scheduled.GetProperty("ScheduleId").GetString(), false);
    }
}

public class AccountRepositoryTests
{
    [Fact]
    public void AuthenticatesOnlyTheConfiguredAccount()
    {
        // Only TestId with TestToken is accepted; a wrong token, empty strings or another id with
        // the right token all fail, and GetAccount gives null for the unknown id.
        Meltaren.AgbaraVOIP.Model.Interface.IAccountRepository accounts = new Meltaren.AgbaraVOIP.ApiServer.Storage.AccountRepository();
        Assert.True(accounts.Authenticate("TestId", "TestToken"));
        Assert.NotNull(accounts.GetAccount("TestId", "TestToken"));
        Assert.False(accounts.Authenticate("TestId", "token"));
        Assert.False(accounts.Authenticate("", ""));
        Assert.Null(accounts.GetAccount("id", "TestToken"));
    }
}
