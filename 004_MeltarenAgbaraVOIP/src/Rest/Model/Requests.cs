namespace Meltaren.AgbaraVOIP.Rest.Model
{
    /// <summary>A call request of the REST API: the model's SipCallRequest and the gateways to try.</summary>
    public class PostCallRequest : Meltaren.Agbara.InboundServer.Model.SipCallRequest
    {
        public string Gateways { get; set; }
        public string GatewayCodecs { get; set; }
        public string GatewayTimeouts { get; set; }
        public string GatewayRetries { get; set; }
    }

    /// <summary>Several calls in one: To holds the numbers, split by Delimiter.</summary>
    public class PostBulkCallRequest : PostCallRequest
    {
        public string Delimiter { get; set; }
    }

    /// <summary>One call by CallUUID, or every leg of a request by RequestUUID.</summary>
    public class PostHangUpRequest
    {
        public string CallUUID { get; set; }
        public string RequestUUID { get; set; }
    }

    public class PostTransferRequest
    {
        public string CallUUID { get; set; }
        public string Destination { get; set; }
    }

    public class PostHangUpAllCallRequest
    {
    }

    public class PostScheduleHangUpRequest : Meltaren.Agbara.API.Model.ScheduleHangUpRequest
    {
    }

    public class PostCancelScheduledHangUpRequest
    {
        public string ScheduleId { get; set; }
    }
}
