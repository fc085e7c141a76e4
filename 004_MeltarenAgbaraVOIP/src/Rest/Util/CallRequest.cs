using System.Collections.Generic;
using Meltaren.Agbara.API.Util;

namespace Meltaren.AgbaraVOIP.Rest.Util
{
    /// <summary>
    /// One REST call request and the gateway attempts still left to dial, with the urls it was
    /// given.
    /// </summary>
    public class CallRequest
    {
        public string request_uuid { get; set; }
        public Queue<Gateway> gateways { get; set; }
        public string answer_url { get; set; }
        public string ring_url { get; set; }
        public string hangup_url { get; set; }

        public CallRequest(string request_uuid, Queue<Gateway> gateways, string answer_url, string ring_url, string hangup_url)
        {
            this.request_uuid = request_uuid;
            this.gateways = gateways;
            this.answer_url = answer_url;
            this.ring_url = ring_url;
            this.hangup_url = hangup_url;
        }
    }
}
