/*
 * Places outbound calls through FreeSWITCH and turns the resulting channel events into ringing,
 * answer and hangup events for subscribers. The constructor reads the inbound connection settings,
 * creates the socket and a processor server on a loopback endpoint, binds the channel handlers,
 * and starts both on background tasks. PSTNCall and SIPCall check a request and build a
 * CallRequest holding one queued Gateway entry per dial attempt. They register it in the socket's
 * request table under a fresh request id, then ask the socket to originate it. The handlers find
 * the request through the agbara_request_uuid channel variable, record a state flag on it, and
 * raise the public events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Configuration;
using System.Collections;
using System.Net;
using Meltaren.Agbara.Core.FreeSwitch;
using Meltaren.Agbara.API.Util;

namespace Meltaren.Agbara.API
{
    public class CallAPI
    {
        #region Access Modifiers
        /// <summary>
        /// Holds the request table shared by the public call methods and the event handlers, and
        /// performs origination.
        /// </summary>
        private APISocket socket;
        private ProcessorServer procserver;
        /// <summary>
        /// One settings reader serves the constructor and both request builders; with
        /// AppSettingsReader, a missing key makes GetValue throw rather than return a default.
        /// </summary>
        private System.Configuration.AppSettingsReader reader = new System.Configuration.AppSettingsReader();
        #endregion

        #region Freeswitch Connection Details
        private string fs_host     = "";
        private int    fs_port     = 0;
        private string fs_password = "";
        #endregion

        public CallAPI()
        {
            //Starting FreeSWITCH Connection
            fs_host = (string)reader.GetValue("Fs_Inbound_Host", fs_host.GetType());
            fs_port = (int)reader.GetValue("Fs_Inbound_Port", fs_port.GetType());
            fs_password = (string)reader.GetValue("Fs_Inbound_Password", fs_password.GetType());

            socket = new APISocket(fs_host, fs_port, fs_password);
            // The processor server always binds to loopback port 8011, whatever the FreeSWITCH
            // host setting is.
            IPEndPoint ip_end = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 8011);

            procserver = new ProcessorServer(ip_end);

            //Event Binding
            socket.OnCHANNEL_PROGRESS += new EventSocket.EventHandlers(ON_CHANNEL_PROGRESS);
            socket.OnCHANNEL_PROGRESS_MEDIA += new EventSocket.EventHandlers(ON_CHANNEL_PROGRESS_MEDIA);
            socket.OnCHANNEL_HANGUP += new EventSocket.EventHandlers(ON_CHANNEL_HANGUP);
            socket.OnCALL_UPDATE += new EventSocket.EventHandlers(OnCALL_UPDATE);
            socket.OnCHANNEL_PARK += new EventSocket.EventHandlers(OnCHANNEL_PARK);
            // Re-raises the socket's own hangup notification with this object as sender, so
            // subscribers see one source for both hangup paths.
            socket.OnCallHangup += (sender, hangupEvent) => { if (OnCallHangup != null) OnCallHangup(this, hangupEvent); };

            try
            {
                //Socket Connection Binding
                Task.Factory.StartNew(() => socket.connect());
                
                //Http Listener Binding
                Task.Factory.StartNew(() => procserver.serve_forever());
                
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #region Events Handling
        /// <summary>
        /// Raised from both channel progress and early media, only for outbound legs that carry a
        /// request id.
        /// </summary>
        public event RingingEventHandler OnCallRinging;
        public event HangupEventHandler OnCallHangup;
        public event AnsweredEventHandler OnCallAnswer;
        #endregion

        #region API Methods

        private static string _clean_dial_value(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Strips quotes, commas, braces, brackets, CR, LF and spaces so a value cannot add
            // variables or break the quoting of the list it is placed in; for example "12 3,4"
            // becomes "1234". Null or empty input is returned unchanged.
            return new string(value.Where(c => "',{}[]\r\n ".IndexOf(c) < 0).ToArray());
        }

        /// <summary>
        /// Builds one comma-separated channel variable string and copies it into a Gateway entry
        /// for every configured gateway, repeated by that gateway's retry count. It reads codec,
        /// timeout and retry lists that line up with the gateway list by position.
        /// </summary>
        internal CallRequest _prepare_call_request(string caller_id, string to, string extra_dial_string, string send_digits, string time_limit, string hangup_on_ring)
        {
            Queue<Gateway> _gateways            = new Queue<Gateway>();
            Queue<string> _retries              = new Queue<string>();
            Queue<string> _codecs               = new Queue<string>();
            Queue<string> _timeouts             = new Queue<string>();
            Queue<string> _devices              = new Queue<string>();
            StringBuilder call_vars             = new StringBuilder();
            // The gateway settings are read into locals, so calls prepared at the same time keep their own.
            string gw = string.Empty, gw_codecs = string.Empty, gw_timeouts = string.Empty, gw_retries = string.Empty;

            string sched_hangup_id              = string.Empty;
            string[] to_numbers                 = to.Split(',', '|');
            // Only the first number of a list separated by commas or pipes is dialed; the rest are
            // dropped.
            to                                  = _clean_dial_value(to_numbers[0]);

            gw                                  = (string)reader.GetValue("PSTN_Gateways", gw.GetType());
            // An empty PSTN_Gateways value still splits into one empty device, so one Gateway
            // entry with an empty device is built.
            foreach (string tempgw in gw.Split('|'))
                _devices.Enqueue(tempgw.TrimEnd('/'));

            gw_codecs                           = (string)reader.GetValue("PSTN_GatewayCodecs", gw_codecs.GetType());
            if (!string.IsNullOrEmpty(gw_codecs))
            {
                foreach (string temp_gw_codec in gw_codecs.Split('|'))
                    _codecs.Enqueue(temp_gw_codec);
            }

            gw_timeouts                         = (string)reader.GetValue("PSTN_GatewayTimeouts", gw_timeouts.GetType());
            if (!string.IsNullOrEmpty(gw_timeouts))
            {
                foreach (string temp_gw_timeout in gw_timeouts.Split('|'))
                    _timeouts.Enqueue(temp_gw_timeout);
            }

            gw_retries                          = (string)reader.GetValue("PSTN_GatewayRetries", gw_retries.GetType());
            if (!string.IsNullOrEmpty(gw_retries))
            {
                foreach (string temp_gw_retry in gw_retries.Split('|'))
                    _retries.Enqueue(temp_gw_retry);
            }

            string request_uuid                 = Guid.NewGuid().ToString();
            // The extra dial string goes first with no separator added after it, so it must end in
            // a comma of its own.
            if (!string.IsNullOrEmpty(extra_dial_string)) call_vars.Append(extra_dial_string);

           int hangup_on_ring_sec              = 0;
           // For example "0" hangs up at the first ring, "10" schedules a hangup 10 seconds after
           // ringing starts, and a negative or unparsable value adds neither variable.
           if (!Int32.TryParse(hangup_on_ring, out hangup_on_ring_sec)) hangup_on_ring_sec = -1;

           if (hangup_on_ring_sec == 0) call_vars.Append("execute_on_ring='hangup ORIGINATOR_CANCEL',");
           else if (hangup_on_ring_sec > 0) call_vars.Append(string.Format("execute_on_ring='sched_hangup +{0} ORIGINATOR_CANCEL',", hangup_on_ring_sec));

            // The digits are cleaned before being placed inside the single-quoted send_dtmf
            // command.
            if (!string.IsNullOrEmpty(send_digits)) call_vars.Append(string.Format("execute_on_answer='send_dtmf {0}',", _clean_dial_value(send_digits)));

            int call_timelimit = 0;
            // Unparsable input becomes -1 here and 0 in the VOIP path; both skip the limit.
            if (!Int32.TryParse(time_limit, out call_timelimit)) call_timelimit = -1;
            if (call_timelimit > 0)
            {
                sched_hangup_id = Guid.NewGuid().ToString();
                // With time_limit "30", this adds api_on_answer='sched_api +30 <hangup id> hupall
                // ALLOTTED_TIMEOUT agbara_request_uuid <request id>', which hangs up every channel
                // of this request 30 seconds after answer.
                call_vars.Append(string.Format("api_on_answer='sched_api +{1} {0} hupall ALLOTTED_TIMEOUT agbara_request_uuid {2}',",
                                                                             sched_hangup_id,    call_timelimit,                                     request_uuid));
                call_vars.Append(string.Format("agbara_sched_hangup_id={0},", sched_hangup_id));
            }

            // FreeSWITCH reports this channel variable back as the variable_agbara_request_uuid
            // header, which every event handler below uses to find the request.
            call_vars.Append(string.Format("agbara_request_uuid={0},", request_uuid));

           // The caller id is the last variable and has no trailing comma.
           call_vars.Append(string.Format("origination_caller_id_number={0}", _clean_dial_value(caller_id)));

            foreach (string device in _devices)
            {
                string codec                    = string.Empty;
                int  retry                      =  0;
                int timeout                     =  0;

                // When there are fewer codecs than gateways, Dequeue on the empty queue throws,
                // and the gateway gets an empty codec.
                try { codec                     = _codecs.Dequeue(); } catch(Exception e) { codec = "" ; }
                // A non-numeric retry value falls back to one try and a non-numeric timeout to 60
                // seconds, the gateway's originate timeout.
                try { retry                     = Int32.Parse(_retries.Dequeue()); } catch (Exception e) { retry = 1; }
                try { timeout                   = Int32.Parse(_timeouts.Dequeue()); } catch (Exception e) { timeout = 60; }

                // A retry count of 2 adds two identical entries for this device, and 0 or a
                // negative count adds none, so that gateway is never tried.
                for (int i = 1; i <= retry; i++)
                {
                    // Every entry shares the request id, the cleaned number and the same finished
                    // variable string.
                    var gateway                 = new Gateway(request_uuid, to, device, codec, timeout.ToString(), call_vars.ToString());
                    _gateways.Enqueue(gateway);
                }
            }

            CallRequest objCallRequest          = new CallRequest(request_uuid, _gateways);
            return objCallRequest;
        }
        /// <summary>
        /// Mirrors the PSTN builder but reads the VOIP_Gateways, VOIP_GatewayCodecs,
        /// VOIP_GatewayTimeouts and VOIP_GatewayRetries settings; the resulting Gateway queue has
        /// the same shape.
        /// </summary>
        internal CallRequest _prepare_voipcall_request(string caller_id, string to, string extra_dial_string, string send_digits, string time_limit, string hangup_on_ring)
        {
            Queue<Gateway> _gateways = new Queue<Gateway>();
            Queue<string> _retries = new Queue<string>();
            Queue<string> _codecs = new Queue<string>();
            Queue<string> _timeouts = new Queue<string>();
            Queue<string> _devices = new Queue<string>();
           StringBuilder call_vars = new StringBuilder();
            string gw = string.Empty, gw_codecs = string.Empty, gw_timeouts = string.Empty, gw_retries = string.Empty;

            string sched_hangup_id = string.Empty;
            string[] to_numbers = to.Split(',', '|');
            to = _clean_dial_value(to_numbers[0]);

            gw = (string)reader.GetValue("VOIP_Gateways", gw.GetType());
            foreach (string tempgw in gw.Split('|'))
                _devices.Enqueue(tempgw.TrimEnd('/'));

            gw_codecs = (string)reader.GetValue("VOIP_GatewayCodecs", gw_codecs.GetType());
            if (!string.IsNullOrEmpty(gw_codecs))
            {
                foreach (string temp_gw_codec in gw_codecs.Split('|'))
                    _codecs.Enqueue(temp_gw_codec);
            }

           gw_timeouts = (string)reader.GetValue("VOIP_GatewayTimeouts", gw_timeouts.GetType());
           if (!string.IsNullOrEmpty(gw_timeouts))
           {
               foreach (string temp_gw_timeout in gw_timeouts.Split('|'))
                   _timeouts.Enqueue(temp_gw_timeout);
           }

           gw_retries = (string)reader.GetValue("VOIP_GatewayRetries", gw_retries.GetType());
           if (!string.IsNullOrEmpty(gw_retries))
           {
               foreach (string temp_gw_retry in gw_retries.Split('|'))
                   _retries.Enqueue(temp_gw_retry);
           }
          
           string request_uuid = Guid.NewGuid().ToString();
            if (!string.IsNullOrEmpty(extra_dial_string)) call_vars.Append(extra_dial_string);

            int hangup_on_ring_sec = 0;
            if (!Int32.TryParse(hangup_on_ring, out hangup_on_ring_sec)) hangup_on_ring_sec = -1;

            if (hangup_on_ring_sec == 0) call_vars.Append("execute_on_ring='hangup ORIGINATOR_CANCEL',");
            else if (hangup_on_ring_sec > 0) call_vars.Append(string.Format("execute_on_ring='sched_hangup +{0} ORIGINATOR_CANCEL',", hangup_on_ring_sec));

            if (!string.IsNullOrEmpty(send_digits)) call_vars.Append(string.Format("execute_on_answer='send_dtmf {0}',", _clean_dial_value(send_digits)));

            int call_timelimit = 0;
            if (!Int32.TryParse(time_limit, out call_timelimit)) call_timelimit = 0;
            if (call_timelimit > 0)
            {
                sched_hangup_id = Guid.NewGuid().ToString();
                call_vars.Append(string.Format("api_on_answer='sched_api +{1} {0} hupall ALLOTTED_TIMEOUT agbara_request_uuid {2}',",
                                                                             sched_hangup_id, call_timelimit, request_uuid));
                call_vars.Append(string.Format("agbara_sched_hangup_id={0},", sched_hangup_id));
            }
           
            call_vars.Append(string.Format("agbara_request_uuid={0},", request_uuid));
            call_vars.Append(string.Format("origination_caller_id_number={0}", _clean_dial_value(caller_id)));

           foreach (string device in _devices)
           {
               string codec = string.Empty;
               int retry = 0;
               int timeout = 0;

               try { codec = _codecs.Dequeue(); } catch (Exception e) { codec = ""; }
               try { retry = Int32.Parse(_retries.Dequeue()); } catch (Exception e) { retry = 1; }
               try { timeout = Int32.Parse(_timeouts.Dequeue()); } catch (Exception e) { timeout = 60; }

               for (int i = 1; i <= retry; i++)
               {
                   var gateway = new Gateway(request_uuid, to, device, codec, timeout.ToString(), call_vars.ToString());
                   _gateways.Enqueue(gateway);
               }
           }

           CallRequest objCallRequest = new CallRequest(request_uuid, _gateways);
           return objCallRequest;
        }
        #endregion

        #region API Public Methods
        /// <summary>
        /// Both From and To must be non-empty; otherwise a failure response with an empty request
        /// id is returned and nothing is registered.
        /// </summary>
        public Model.CallResponse PSTNCall(Model.PstnCallRequest request)
        {
            Model.CallResponse Resp = new Model.CallResponse();
            if (string.IsNullOrEmpty(request.From) || string.IsNullOrEmpty(request.To))
            {
                Resp.Message = "Mandatory Parameters Missing";
                Resp.Result = false;
                Resp.RequestUUID = "";
                return Resp;
            }

            CallRequest objCallRequest          = _prepare_call_request(request.From, request.To, "",
                                                                        request.SendDigits, request.TimeLimit, request.HangupOnRing);
            string request_uuid                 = objCallRequest.request_uuid;
            // The request is registered before Originate because the event handlers look it up by
            // this id.
            socket._callRequests[request_uuid]  = objCallRequest;
            // When Originate returns false, the response says the call failed, and the request
            // stays registered.
            if (socket.Originate(request_uuid))
            {
                Resp.Message = "Call Request Executed Successfully";
                Resp.Result = true;
                Resp.RequestUUID = request_uuid;
            }
            else
            {
                Resp.Message = "Call Request Failed";
                Resp.Result = false;
                Resp.RequestUUID = "";
            }
            return Resp;
        }

       /// <summary>
       /// Same flow as PSTNCall, but the request is built from the VOIP gateway settings.
       /// </summary>
       public Model.CallResponse SIPCall(Model.SipCallRequest request)
       {
           Model.CallResponse Resp = new Model.CallResponse();
           if (string.IsNullOrEmpty(request.From) || string.IsNullOrEmpty(request.To))
           {
               Resp.Message = "Mandatory Parameters Missing";
               Resp.Result = false;
               Resp.RequestUUID = "";
               return Resp;
           }

           CallRequest objCallRequest = _prepare_voipcall_request(request.From, request.To, "",
                                                                       request.SendDigits, request.TimeLimit, request.HangupOnRing);
           string request_uuid = objCallRequest.request_uuid;
           socket._callRequests[request_uuid] = objCallRequest;
           if (socket.Originate(request_uuid))
           {
               Resp.Message = "Call Request Executed Successfully";
               Resp.Result = true;
               Resp.RequestUUID = request_uuid;
           }
           else
           {
               Resp.Message = "Call Request Failed";
               Resp.Result = false;
               Resp.RequestUUID = "";
           }
           return Resp;
        }
        #endregion

        //Event Handlers
        private void OnCHANNEL_PARK(Event ev)
        {
            // No direction or id check is made here; set_state_flag ignores ids that are not in
            // the table, but the answer event is raised either way.
            set_state_flag(ev.get_header("variable_agbara_request_uuid", ""), "Answered");
            if (OnCallAnswer != null)
            {
                string to            = ev.get_header("Caller-Destination-Number", "");
                string from          = ev.get_header("Caller-Caller-ID-Number", "");
                string request_uuid  = ev.get_header("variable_agbara_request_uuid", "");
                string call_dir      = ev.get_header("Call-Direction", "");
                string call_uuid     = ev.get_header("Unique-ID", "");

                AnsweredEventHandler handler =OnCallAnswer;
                // The answer event carries the socket and this API instance, so subscribers can
                // act on the answered call.
                handler(this, new AnsweredEvent(request_uuid, call_uuid, call_dir, to, "answer", from, socket) { api = this });
            }
        }

        private void OnCALL_UPDATE(Meltaren.Agbara.Core.FreeSwitch.Event ev)
        {
        }

        /// <summary>
        /// Records "Ringing" on the request and raises OnCallRinging, but only for outbound legs
        /// that carry a request id.
        /// </summary>
        private void ON_CHANNEL_PROGRESS(Event ev)
        {
            string request_uuid     = ev.get_header("variable_agbara_request_uuid", "");
            string call_direction   = ev.get_header("Call-Direction", "");
            
            if (!string.IsNullOrEmpty(request_uuid) && call_direction == "outbound")
            {
                set_state_flag(request_uuid, "Ringing");
                string to           = ev.get_header("Caller-Destination-Number", "");
                string from         = ev.get_header("Caller-Caller-ID-Number", "");
                if (OnCallRinging != null)
                {
                    RingingEventHandler handler = OnCallRinging;
                    handler(this, new RingingEvent(request_uuid, call_direction, to, "Ringing", from));
                }
            }
        }

        private void ON_CHANNEL_PROGRESS_MEDIA(Event ev)
        {
            string request_uuid = ev.get_header("variable_agbara_request_uuid", "");
            string call_direction = ev.get_header("Call-Direction", "");

            if (!string.IsNullOrEmpty(request_uuid) && call_direction == "outbound")
            {
                // Early media is recorded as "EarlyMedia", yet subscribers get the same
                // RingingEvent with status "Ringing", so a call that sends both progress and early
                // media raises OnCallRinging twice.
                set_state_flag(request_uuid, "EarlyMedia");
                string to = ev.get_header("Caller-Destination-Number", "");
                string from = ev.get_header("Caller-Caller-ID-Number", "");
                if (OnCallRinging != null)
                {
                    RingingEventHandler handler = OnCallRinging;
                    handler(this, new RingingEvent(request_uuid, call_direction, to, "Ringing", from));
                }
            }
        }

        /// <summary>
        /// Any non-empty flag marks the request as having reached the far end, which the hangup
        /// handler checks.
        /// </summary>
        private void set_state_flag(string request_uuid, string state)
        {
            CallRequest request;
            if (socket._callRequests.TryGetValue(request_uuid, out request)) request.state_flag = state;
        }

        private void ON_CHANNEL_HANGUP(Event ev)
        {
            string request_uuid = ev.get_header("variable_agbara_request_uuid", "");
            string direction    = ev.get_header("Call-Direction", "");
            // Outbound legs with a request id continue, and so do legs without any request id;
            // these reach the lookup below.
            if (!string.IsNullOrEmpty(request_uuid) && direction != "outbound") return;
            
            string call_uuid    = ev.get_header("Unique-ID", "");
            string hangup_cause = ev.get_header("Hangup-Cause", "");
            CallRequest request = null;
            try
            {
                // When the lookup throws, as for an id that is not registered, the handler returns
                // without raising anything.
                request         = socket._callRequests[request_uuid];
            }
            catch (Exception)
            {
                return;
            }

            // A hangup with gateways still queued, on a call that never rang, is a failed attempt
            // that another gateway may follow, so no hangup event is raised yet.
            if (request.gateways.Count == 0 || !string.IsNullOrEmpty(request.state_flag))
            {
                HangupComplete(request_uuid, call_uuid, hangup_cause, ev);
            }

        }

        /// <summary>
        /// Direction is always "Outbound" and the status "Completed"; the numbers come from the
        /// hangup event's own headers.
        /// </summary>
        private void HangupComplete(string request_uuid, string call_uuid, string reason, Event ev)
        {
            //HANGUP EVENT
            if (OnCallHangup != null)
            {
                string to           = ev.get_header("Caller-Destination-Number", "");
                string from         = ev.get_header("Caller-Caller-ID-Number", "");

                HangupEventHandler handler = OnCallHangup;
                handler(this, new HangUpEvent(request_uuid, call_uuid, reason, "Outbound", to, "Completed", from));
            }
        }
    }
}
