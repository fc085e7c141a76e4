using System.Collections.Generic;

namespace Meltaren.AgbaraVOIP.Rest.Model
{
    public class PostCallResponse : Meltaren.Agbara.API.Model.CallResponse
    {
    }

    public class PostBulkCallResponse
    {
        public string Message { get; set; }
        public bool Result { get; set; }
        public List<string> RequestUUIDs { get; set; } = new List<string>();
    }

    public class PostHangUpResponse
    {
        public string Message { get; set; }
        public bool Result { get; set; }
    }

    public class PostTransferResponse
    {
        public string Message { get; set; }
        public bool Result { get; set; }
    }

    public class PostHangUpAllResponse
    {
        public string Message { get; set; }
        public bool Result { get; set; }
    }

    public class PostScheduleHangUpResponse : Meltaren.Agbara.API.Model.ScheduleHangUpResponse
    {
    }

    public class PostCancelScheduledHangUpResponse
    {
        public string Message { get; set; }
        public bool Result { get; set; }
    }
}
