/*
 * A call request pairs its UUID with a queue of gateway attempts that APISocket.Originate consumes
 * from the front, one per try. state_flag starts empty; "Ringing" or "EarlyMedia" stops failover
 * on a failed attempt. Each Gateway holds what DialString needs: the destination, gateway name,
 * codecs, timeout and extra dial variables.
 */
using System.Collections.Generic;
using Meltaren.Agbara.API.Util;

namespace Meltaren.Agbara.API.Util
{
    public class CallRequest
    {
        public string request_uuid { get; set; }
        public string state_flag { get; set; }
        public Queue<Gateway> gateways { get; set; }

        public CallRequest(string request_uuid, Queue<Gateway> gateways)
        {
            this.request_uuid = request_uuid;
            this.gateways = gateways;
            this.state_flag = "";
        }
    }

    public class Gateway
    {
        public string request_uuid { get; set; }
        public string to { get; set; }
        public string gw { get; set; }
        public string codecs { get; set; }
        public string timeout { get; set; }
        public string extra_dial_string { get; set; }

        public Gateway(string request_uuid, string to, string gw, string codec, string timeout, string extra_dial_string)
        {
            this.request_uuid = request_uuid;
            this.to = to;
            this.gw = gw;
            this.codecs = codec;
            this.timeout = timeout;
            this.extra_dial_string = extra_dial_string;
        }
    }
}
