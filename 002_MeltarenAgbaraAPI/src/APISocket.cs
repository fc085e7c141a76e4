/*
 * Connects an inbound event socket to the switch, subscribed to all events, and dials outbound
 * calls that fail over across a queue of gateways. Originate takes the next gateway of a request
 * held in _callRequests, sends a background originate that parks the answered leg, and maps the
 * returned job id to the request id. ON_BACKGROUND_JOB reads that job's result and, on failure,
 * tries the next gateway or raises OnCallHangup once none remain, unless the request is already
 * ringing or in early media. Execute-complete events of a fixed set of blocking applications are
 * queued, and WaitForAction hands them out one at a time in arrival order.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections.Concurrent;
using System.Text;
using Meltaren.Agbara.Core.FreeSwitch;
using Meltaren.Agbara.API;
using Meltaren.Agbara.API.Util;

namespace Meltaren.Agbara.API
{
    public class APISocket : InboundSocket
    {
        /// <summary>
        /// Background job UUID to the request UUID that started it; written by Originate and looked
        /// up when that job's result arrives.
        /// </summary>
        internal Dictionary<string, string> _bkJobs;
        /// <summary>
        /// Request UUID to its call request; Originate removes the entry once the request's gateway
        /// queue is empty.
        /// </summary>
        internal Dictionary<string, CallRequest> _callRequests;

        /// <summary>
        /// Unbounded FIFO of completion events shared by every caller on this socket, so each Take
        /// goes to whichever waiter asks first.
        /// </summary>
        private BlockingCollection<Event> _actionQueue;

        /// <summary>
        /// Only completions of these applications are queued; any other application's completion
        /// never releases a WaitForAction.
        /// </summary>
        private string[] WAIT_FOR_ACTIONS = new string[]{"playback","record","play_and_get_digits","bridge","sleep","speak","conference", "park"};

        public APISocket(string host, int port, string password) : base(host, port, password, "ALL", 5, false)
        {
            _bkJobs = new Dictionary<string, string>();
            _callRequests = new Dictionary<string, CallRequest>();
            _actionQueue = new BlockingCollection<Event>();

            OnBACKGROUND_JOB += new EventHandlers(ON_BACKGROUND_JOB);
            OnCHANNEL_EXECUTE_COMPLETE += new EventHandlers(ON_CHANNEL_EXECUTE_COMPLETE);
        }

        public event HangupEventHandler OnCallHangup;

        /// <summary>
        /// Acts only on originate jobs. The body is split at its first space, so "-ERR NO_ANSWER"
        /// gives status "-ERR" and reason "NO_ANSWER"; a body with no space leaves both empty and
        /// counts as a failure, and a null body throws inside the try and is ignored.
        /// </summary>
        private void ON_BACKGROUND_JOB(Event ev)
        {
            CallRequest callRequest;
            string status = string.Empty;
            string reason = string.Empty;

            string command = ev.get_header("Job-Command", "");
            string jobUUID = ev.get_header("Job-UUID", "");

            if (command == "originate" && !string.IsNullOrEmpty(jobUUID))
            {
                try
                {
                    String str = ev.body;
                    int i = str.IndexOf(' ');
                    if (i != -1)
                    {
                        status = str.Substring(0, i).Trim();
                        reason = str.Substring(i + 1).Trim();
                       
                    }
                }
                catch (Exception)
                {
                    return;
                }

                string requestUUID;
                // A job id not recorded by Originate yields null, so jobs started elsewhere are
                // dropped here.
                _bkJobs.TryGetValue(jobUUID, out requestUUID);

                if (string.IsNullOrEmpty(requestUUID))
                {
                    return;
                }

                try
                {
                    callRequest = _callRequests[requestUUID];
                }
                catch (Exception)
                {
                    return;
                }

                // Any status containing "OK", such as "+OK", is success and needs nothing more
                // here.
                if (!status.Contains("OK"))
                {
                    // A failure arriving after the call reached ringing or early media is neither
                    // retried nor reported.
                    if (callRequest.state_flag == "Ringing" || callRequest.state_flag == "EarlyMedia")
                    {
                        return;
                    }

                    if (callRequest.gateways.Count == 0)
                    {
                        // No call UUID exists for a failed originate, so an empty one is passed
                        // along with the switch's reason.
                        HangupComplete(requestUUID, "", reason, ev);
                        return;
                    }

                    // The next attempt's result comes back through this handler as its own job, so
                    // failover advances one gateway per job.
                    if (callRequest.gateways.Count > 0)
                        Originate(requestUUID);
                }
            }
        }

        private void ON_CHANNEL_EXECUTE_COMPLETE(Event ev)
        {
            string AppName = ev.get_header("Application", "");
            if (WAIT_FOR_ACTIONS.Contains(AppName))
                _actionQueue.Add(ev);
        }

        public Event WaitForAction()
        {
            return _actionQueue.Take();
        }

        /// <summary>
        /// Returns true only when the switch accepts the background command and returns a job id;
        /// an unknown request, an empty gateway queue (which also drops the request) or a refused
        /// command give false.
        /// </summary>
        internal bool Originate(string request_uuid)
        {
            CallRequest cr;
            bool ret = false;
            Gateway gw;
            try
            {
                cr = _callRequests[request_uuid];
                
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                gw = cr.gateways.Dequeue();
            }
            catch (Exception)
            {
                _callRequests.Remove(request_uuid);
                return false;
            }

            // For example "originate [...]gw1/123 'park' inline": the answered leg is parked for
            // later control.
            string dial_str = string.Format("originate {0} 'park' inline", DialString(gw));

            BgApiResponse bg = BgAPICommand(dial_str);

            if (bg.IsSuccess())
            {
                string jobUUID = bg.GetJobUUID();
                if (!string.IsNullOrEmpty(jobUUID))
                {
                    // Lets ON_BACKGROUND_JOB map this job's result back to the request.
                    _bkJobs[jobUUID] = request_uuid;
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// One gateway attempt as the switch dials it, for originate and bridge, and for the REST
        /// server's originate too. For example
        /// extra "x=1", timeout 30, gateway "gw1", number "123" gives
        /// "[x=1,agbara_app=true,originate_timeout=30,ignore_early_media=true,]gw1/123".
        /// </summary>
        public static string DialString(Gateway gw)
        {
            StringBuilder str = new StringBuilder();
            str.Append("agbara_app=true,");
            
            if (!string.IsNullOrEmpty(gw.timeout))
            {
                str.Append(string.Format("originate_timeout={0},", gw.timeout));
            }

            str.Append("ignore_early_media=true,");

            if (!string.IsNullOrEmpty(gw.codecs))
            {
                str.Append(string.Format("absolute_codec_string={0}", gw.codecs));
            }

            // An empty extra_dial_string still leaves the separating comma, giving
            // "[,agbara_app=true,...]".
            return string.Format("[{0},{1}]{2}/{3}", gw.extra_dial_string, str, gw.gw, gw.to);
        }

        /// <summary>
        /// Direction and state are fixed; to and from come from the event's caller headers, empty
        /// when absent.
        /// </summary>
        private void HangupComplete(string request_uuid, string call_uuid, string reason, Event ev)
        {
            if (OnCallHangup != null)
            {
                string direction = "Outbound";

                string CallState = "Completed";
                string to = ev.get_header("Caller-Destination-Number", "");
                string from = ev.get_header("Caller-Caller-ID-Number", "");
             
                OnCallHangup(this, new HangUpEvent(request_uuid, call_uuid, reason, direction, to, CallState, from));
            }
        }
    }
}
