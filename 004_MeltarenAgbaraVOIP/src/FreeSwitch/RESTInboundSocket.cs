using System.Collections.Concurrent;
using Gateway = Meltaren.Agbara.API.Util.Gateway;
using Meltaren.Agbara.API;
using Meltaren.Agbara.Core.FreeSwitch;
using Meltaren.AgbaraVOIP.Rest.Util;

namespace Meltaren.AgbaraVOIP.FreeSwitch
{
    /// <summary>
    /// The REST server's event socket to the switch: it dials each call request's gateway attempts
    /// in turn, the next one whenever an attempt fails.
    /// </summary>
    public class RESTInboundSocket : InboundSocket
    {
        internal ConcurrentDictionary<string, CallRequest> call_requests = new ConcurrentDictionary<string, CallRequest>();
        /// <summary>Maps a background job UUID to the request UUID whose attempt it dials.</summary>
        private ConcurrentDictionary<string, string> bk_jobs = new ConcurrentDictionary<string, string>();

        public RESTInboundSocket(string host, int port, string password) : base(host, port, password, "ALL", 5, false)
        {
            OnBACKGROUND_JOB += new EventHandlers(on_background_job);
        }

        /// <summary>
        /// Dials the request's next gateway attempt and parks the answered leg, as CallAPI does;
        /// true once the switch took the job. With no attempt left the request is dropped.
        /// </summary>
        public bool spawn_originate(string request_uuid)
        {
            CallRequest request;
            if (!call_requests.TryGetValue(request_uuid, out request)) return false;
            if (request.gateways.Count == 0)
            {
                call_requests.TryRemove(request_uuid, out request);
                return false;
            }
            Gateway gw = request.gateways.Dequeue();
            BgApiResponse bg = BgAPICommand(string.Format("originate {0} 'park' inline", APISocket.DialString(gw)));
            if (!bg.IsSuccess() || string.IsNullOrEmpty(bg.GetJobUUID())) return false;
            bk_jobs[bg.GetJobUUID()] = request_uuid;
            return true;
        }

        private void on_background_job(Event ev)
        {
            string request_uuid;
            if (ev.get_header("Job-Command", "") == "originate" && bk_jobs.TryRemove(ev.get_header("Job-UUID", ""), out request_uuid) && !ev.body.StartsWith("+OK"))
                spawn_originate(request_uuid);
        }
    }
}
