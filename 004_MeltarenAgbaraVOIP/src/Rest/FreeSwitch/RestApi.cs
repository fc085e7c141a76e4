/*
 * Exposes call control of a FreeSWITCH switch as HTTP POST routes. Each route binds the posted
 * data into a request model and returns a result with a message. Call builds a CallRequest, stores
 * it in the shared inbound socket's call_requests under a new request uuid, and asks the socket to
 * originate it; BulkCall runs Call once per number. The other routes each send one switch api
 * command through api and treat output beginning with +OK as success. Every route relies on the
 * static inboundsocket being set before the first request arrives.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Meltaren.AgbaraVOIP.Rest.Util;
using Meltaren.AgbaraVOIP.Rest.Model;
using System.Web;
using Meltaren.AgbaraVOIP.FreeSwitch;
using Nancy;
using Nancy.ModelBinding;
using Gateway = Meltaren.Agbara.API.Util.Gateway;

namespace Meltaren.AgbaraVOIP.Rest.FreeSwitch
{
    public class RestApi : NancyModule
    {
        /// <summary>Set by the start; Nancy builds a module for each request, and all share it.</summary>
        internal static RESTInboundSocket inboundsocket;

        /// <summary>
        /// Nancy runs this for every module instance, so the route table is built again on each
        /// request; each handler binds the request into its model before calling the matching
        /// method.
        /// </summary>
        public RestApi()
        {
            Post["/Call"] = _ => Call(this.Bind<PostCallRequest>());
            Post["/BulkCall"] = _ => BulkCall(this.Bind<PostBulkCallRequest>());
            Post["/HangUpCall"] = _ => HangUpCall(this.Bind<PostHangUpRequest>());
            Post["/TransferCall"] = _ => TransferCall(this.Bind<PostTransferRequest>());
            Post["/HangUpAllCall"] = _ => HangUpAllCall(this.Bind<PostHangUpAllCallRequest>());
            Post["/ScheduleHangUpCall"] = _ => ScheduleHangUpCall(this.Bind<PostScheduleHangUpRequest>());
            Post["/CancelScheduleHangUpCall"] = _ => CancelScheduleHangUpCall(this.Bind<PostCancelScheduledHangUpRequest>());
        }

        #region Call



        /// <summary>
        /// Turns the raw string parameters into a CallRequest whose queue holds one Gateway per
        /// dial attempt. Codecs, timeouts and retries are matched to gateways by position; a
        /// gateway past the end of a list gets an empty codec, one attempt and timeout 0. Every
        /// attempt shares the same request uuid and the same channel variable string.
        /// </summary>
        private CallRequest _prepare_call_request(string caller_id, string to, string extra_dial_string, string gw, string gw_codecs, string gw_timeouts, string gw_retries, string send_digits, string time_limit, string hangup_on_ring, string answer_url, string ring_url, string hangup_url)
        {
            Queue<Gateway> gateways = new Queue<Gateway>();
            Queue<string> retries = new Queue<string>();
            Queue<string> codecs = new Queue<string>();
            Queue<string> timeouts = new Queue<string>();
            Queue<string> gateway_list = new Queue<string>();

            StringBuilder call_vars = new StringBuilder();
            string sched_id = string.Empty;

            // remove parallel-dial delimiter and take only first number till first occurence of "," or "|"
            to = to.Split(new char[] { ',', '|' })[0];

            // break gateway list and store it in a queue
            foreach (string gateway in gw.Split(new char[] { ',' }))
            {
                // Trailing slashes are dropped from each gateway, so "gw1/" becomes "gw1".
                gateway_list.Enqueue(gateway.TrimEnd(new char[] { '/' }));
            }

            // break gateway codecs and store it in a queue
            if (!string.IsNullOrEmpty(gw_codecs))
            {
                foreach (string codec in gw_codecs.Split(new char[] { ',' }))
                {
                    codecs.Enqueue(codec);
                }
            }

            // break gateway timeouts array and store it in a queue
            if (!string.IsNullOrEmpty(gw_timeouts))
            {
                foreach (string timeout in gw_timeouts.Split(new char[] { ',' }))
                {
                    timeouts.Enqueue(timeout);
                }
            }

            // break gateway retries and store it in a queue
            if (!string.IsNullOrEmpty(gw_retries))
            {
                foreach (string retry in gw_retries.Split(new char[] { ',' }))
                {
                    retries.Enqueue(retry);
                }
            }

            // Create a Unique ID for this Request
            Guid request_uuid = Guid.NewGuid();
            // This uuid is both the key Call stores the request under and the
            // agbaravoip_request_uuid channel variable that the hupall commands in HangUpCall and
            // the time limit filter on.
            string uuid = request_uuid.ToString();

            // Store request UUID
            call_vars.Append("agbaravoip_request_uuid=" + uuid + ",");

            call_vars.AppendFormat("agbaravoip_answer_url={0},", answer_url);

            call_vars.AppendFormat("origination_caller_id_number={0},", caller_id);

            // PLACE THE EXTRA DIAL STRING IN THE B-LEG (USED IN FMC)
            if (!string.IsNullOrEmpty(extra_dial_string))
                call_vars.Append(extra_dial_string + ",");

            // CHECK IF THE HANGUP-ON-RING IS SET
            int _hangup_on_ring = 0;
            // Missing or non-numeric input becomes -1 and adds nothing; 0 hangs up as soon as
            // ringing starts; for example, 5 adds execute_on_ring='sched_hangup +5
            // ORIGINATOR_CANCEL'.
            if (!Int32.TryParse(hangup_on_ring, out _hangup_on_ring))
                _hangup_on_ring = -1;

            if (_hangup_on_ring == 0)
                call_vars.Append("execute_on_ring='hangup ORIGINATOR_CANCEL',");
            else if (_hangup_on_ring > 0)
                call_vars.AppendFormat("execute_on_ring='sched_hangup +{0} ORIGINATOR_CANCEL',", _hangup_on_ring);

            // CHECK IF THE SEND-DIGITS IS SET
            if (!string.IsNullOrEmpty(send_digits))
                call_vars.AppendFormat("execute_on_answer='send_dtmf {0}',", send_digits);

            // CHECK IF THE TIME LIMIT IS SET (min = -1)
            int _time_limit = 0;
            if (!Int32.TryParse(time_limit, out _time_limit))
                _time_limit = -1;

            // A positive limit schedules a hupall of every channel tagged with this request uuid
            // once the call is answered; for example, 30 gives sched_api +30 <sched_id> hupall
            // ALLOTTED_TIMEOUT agbaravoip_request_uuid <uuid>. The same sched_id is stored as
            // agbaravoip_sched_hangup_id; zero, negative or unparsable limits add nothing.
            if (_time_limit > 0)
            {
                sched_id = Guid.NewGuid().ToString();
                call_vars.AppendFormat("api_on_answer='sched_api +{1} {0} hupall ALLOTTED_TIMEOUT agbaravoip_request_uuid {2}',",
                    sched_id, _time_limit, uuid);

                call_vars.AppendFormat("agbaravoip_sched_hangup_id={0},", sched_id);
            }

            // Every piece above ends in a comma, so only the last one is trimmed away.
            string vars = call_vars.ToString().TrimEnd(',');

            // CREATE CALL STRINGS (COMMA-SEPARATED IF MORE THAN ONE)
            foreach (string gateway in gateway_list)
            {
                string _gw_codec = string.Empty;
                int _gw_retry = 0;
                int _gw_timeout = 0;

                // Dequeue on an empty queue throws, and each catch turns that into the default for
                // this gateway.
                try
                {
                    _gw_codec = codecs.Dequeue();
                }
                catch (Exception)
                {
                    _gw_codec = "";
                }

                try
                {
                    // A missing or non-numeric retry count means one attempt; 0 or a negative
                    // count adds no Gateway for this gateway at all.
                    _gw_retry = Int32.Parse(retries.Dequeue());
                }
                catch (Exception)
                {
                    _gw_retry = 1;
                }

                try
                {
                    // A missing or bad timeout leaves the value at 0, which is passed on as "0".
                    _gw_timeout = Int32.Parse(timeouts.Dequeue());
                }
                catch (Exception)
                {
                }

                // Example: gw "gw1,gw2" with retries "2" queues gw1, gw1, gw2, because gw2 has no
                // retry entry and falls back to one attempt.
                for (int _index = 1; _index <= _gw_retry; _index++)
                {
                    Gateway _gateway = new Gateway(uuid, to, gateway, _gw_codec, _gw_timeout.ToString(), vars);
                    gateways.Enqueue(_gateway);
                }
            }

            // Create CallRequest
            CallRequest call_request = new CallRequest(uuid, gateways, answer_url, ring_url, hangup_url);

            return call_request;
        }

        bool is_valid_url(string url)
        {
            return true;
        }

        /// <summary>
        /// Returns early with Result false and an empty RequestUUID when From, To, Gateways or
        /// AnswerUrl is empty. Otherwise the request is stored in call_requests under its uuid
        /// before spawn_originate is called with that uuid, and the uuid is returned only when
        /// spawn_originate gives true.
        /// </summary>
        PostCallResponse Call(PostCallRequest request)
        {
            PostCallResponse response = new PostCallResponse();

            // CHECK IF MANDATORY PARAMETERS SUCH AS 'FROM', 'TO', 'GW', 'ANSWER_URL' ARE AVAILABLE
            if (string.IsNullOrEmpty(request.From) ||
                string.IsNullOrEmpty(request.To) ||
                string.IsNullOrEmpty(request.Gateways) ||
                string.IsNullOrEmpty(request.AnswerUrl))
            {
                response.Message = "Mandatory Parameters Missing";
                response.Result = false;
                response.RequestUUID = "";
                return response;
            }

            // Check whether the URL is in a proper Format, if yes, send them to the CallRequest.
            if (!is_valid_url(request.AnswerUrl))
            {
                // Invalid Answer URL - Throw an Error
                response.Message = "Answer URL is not Valid";
                response.RequestUUID = "";
                response.Result = false;
                return response;
            }

            if (!is_valid_url(request.HangupUrl))
                response.Message += "Hangup URL is not Valid";
            else if (!is_valid_url(request.RingUrl))
                response.Message += "Ring URL is not Valid";
            else
            {
                CallRequest call_request = this._prepare_call_request(request.From, request.To, request.ExtraDialString, request.Gateways, request.GatewayCodecs, request.GatewayTimeouts, request.GatewayRetries, request.SendDigits, request.TimeLimit, request.HangupOnRing, request.AnswerUrl, request.RingUrl, request.HangupUrl);
                string uuid = call_request.request_uuid;

                // REGISTER THIS REQUEST INTO THE QUEUE, ALONG WITH ITS UUID
                inboundsocket.call_requests[uuid] = call_request;

                if (inboundsocket.spawn_originate(uuid))
                {
                    response.Message = "Call Request Executed Successfully";
                    response.Result = true;
                    response.RequestUUID = uuid;
                }
                else
                {
                    response.Message = "Call Request Failed";
                    response.Result = false;
                    response.RequestUUID = "";
                }
            }

            return response;
        }

        /// <summary>
        /// Splits To on the Delimiter string, drops empty parts, and places one Call per number
        /// with the same request object, so request.To ends up holding the last number tried.
        /// Message and Result reflect the last Call made, and RequestUUIDs holds only the calls
        /// that succeeded. If the split leaves no numbers, the response is returned as newly
        /// constructed.
        /// </summary>
        PostBulkCallResponse BulkCall(PostBulkCallRequest request)
        {
            PostBulkCallResponse response = new PostBulkCallResponse();
            if (string.IsNullOrEmpty(request.To) || string.IsNullOrEmpty(request.Delimiter))
            {
                response.Message = "Mandatory Parameters Missing";
                return response;
            }

            // EACH NUMBER IS PLACED AS ITS OWN CALL; THE FIRST THAT FAILS STOPS THE REST
            foreach (string to in request.To.Split(new string[] { request.Delimiter }, StringSplitOptions.RemoveEmptyEntries))
            {
                request.To = to;
                PostCallResponse call = Call(request);
                response.Message = call.Message;
                response.Result = call.Result;
                if (!call.Result)
                    break;
                response.RequestUUIDs.Add(call.RequestUUID);
            }
            return response;
        }

        #endregion

        #region HangUpCall

        /// <summary>
        /// CallUUID takes precedence and kills that single channel; otherwise RequestUUID removes
        /// the pending request and hangs up every channel tagged with it.
        /// </summary>
        PostHangUpResponse HangUpCall(PostHangUpRequest request)
        {
            PostHangUpResponse response = new PostHangUpResponse();
            string output;
            if (!string.IsNullOrEmpty(request.CallUUID))
                output = api("uuid_kill " + request.CallUUID);
            else if (!string.IsNullOrEmpty(request.RequestUUID))
            {
                // NO GATEWAY IS DIALLED FOR THIS REQUEST ANY MORE
                CallRequest dropped;
                inboundsocket.call_requests.TryRemove(request.RequestUUID, out dropped);
                output = api("hupall NORMAL_CLEARING agbaravoip_request_uuid " + request.RequestUUID);
            }
            else
                output = "Mandatory Parameters Missing";
            // Success means the switch body starts with "+OK"; any other text, including the
            // missing-parameters message, gives Result false with that text as the Message.
            response.Result = output.StartsWith("+OK");
            response.Message = response.Result ? "Hangup Call Executed" : output;
            return response;
        }

        #endregion

        #region Transfer call

        PostTransferResponse TransferCall(PostTransferRequest request)
        {
            PostTransferResponse response = new PostTransferResponse();
            string output = "Mandatory Parameters Missing";
            // Both values are required and are passed on unchanged; for example, CallUUID abc with
            // Destination 1000 sends "uuid_transfer abc 1000".
            if (!string.IsNullOrEmpty(request.CallUUID) && !string.IsNullOrEmpty(request.Destination))
                output = api(string.Format("uuid_transfer {0} {1}", request.CallUUID, request.Destination));
            response.Result = output.StartsWith("+OK");
            response.Message = response.Result ? "Transfer Call Executed" : output;
            return response;
        }
        #endregion

        #region HangUp ALL Call

        PostHangUpAllResponse HangUpAllCall(PostHangUpAllCallRequest request)
        {
            PostHangUpAllResponse response = new PostHangUpAllResponse();
            // The hupall has no filter, so every registered request is dropped along with every
            // channel on the switch; nothing in the bound request is read.
            inboundsocket.call_requests.Clear();
            string output = api("hupall NORMAL_CLEARING");
            response.Result = output.StartsWith("+OK");
            response.Message = response.Result ? "Hangup All Calls Executed" : output;
            return response;
        }
        #endregion

        #region Scheduled Call HangUp

        PostScheduleHangUpResponse ScheduleHangUpCall(PostScheduleHangUpRequest request)
        {
            PostScheduleHangUpResponse response = new PostScheduleHangUpResponse();
            // A new schedule id is made for each request but is returned only when sched_api
            // answers +OK; Time follows the '+' as given, so Time 60 gives sched_api +60 <id>
            // uuid_kill <CallUUID> ALLOTTED_TIMEOUT.
            string sched_id = Guid.NewGuid().ToString();
            string output = "Mandatory Parameters Missing";
            if (!string.IsNullOrEmpty(request.CallUUID) && !string.IsNullOrEmpty(request.Time))
                output = api(string.Format("sched_api +{0} {1} uuid_kill {2} ALLOTTED_TIMEOUT", request.Time, sched_id, request.CallUUID));
            response.Result = output.StartsWith("+OK");
            response.Message = response.Result ? "Scheduled Hangup Executed" : output;
            response.ScheduleId = response.Result ? sched_id : "";
            return response;
        }
        #endregion

        #region Cancel Scheduled Call Hangup

        PostCancelScheduledHangUpResponse CancelScheduleHangUpCall(PostCancelScheduledHangUpRequest request)
        {
            PostCancelScheduledHangUpResponse response = new PostCancelScheduledHangUpResponse();
            string output = "Mandatory Parameters Missing";
            // The id can come from ScheduleHangUpCall or from the agbaravoip_sched_hangup_id of a
            // time-limited Call, since both are ids passed to sched_api.
            if (!string.IsNullOrEmpty(request.ScheduleId))
                output = api("sched_del " + request.ScheduleId);
            response.Result = output.StartsWith("+OK");
            response.Message = response.Result ? "Scheduled Hangup Cancelled" : output;
            return response;
        }

        /// <summary>Runs an api command on the switch and gives its output.</summary>
        string api(string command)
        {
            // Surrounding whitespace is trimmed so the callers' "+OK" prefix test and their
            // messages see only the text itself.
            return inboundsocket.APICommand(command).body.Trim();
        }
        #endregion
    }
}
