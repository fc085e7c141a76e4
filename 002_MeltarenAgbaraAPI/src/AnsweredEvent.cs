using System;
using System.Collections.Generic;
using System.Linq;
using Meltaren.Agbara.Core.FreeSwitch;
using Meltaren.Agbara.API.Model;
using Meltaren.Agbara.API.Util;


namespace Meltaren.Agbara.API
{
    /// <summary>
    /// Wraps one answered call and drives it through the shared APISocket; each blocking method
    /// that the switch took waits for the matching execute-complete event before returning.
    /// </summary>
    public class AnsweredEvent
    {
        private APISocket socket;
        internal CallAPI api;

        public string RequestUUID { get; set; }
        public string CallUUID { get; set; }
        public string Direction { get; set; }
        public string To { get; set; }
        public string CallStatus { get; set; }
        public string From { get; set; }

        public AnsweredEvent(string RequestUUID, string CallUUID, string Direction, string To, string CallStatus, string From, APISocket socket)
        {
            this.CallStatus = CallStatus;
            this.CallUUID = CallUUID;
            this.Direction = Direction;
            this.From = From;
            this.RequestUUID = RequestUUID;
            this.To = To;
            this.socket = socket;
        }

        /// <summary>
        /// Returns true only when the playback command was accepted and the completion event
        /// carried more than one header.
        /// </summary>
        public bool Play(string filename, string terminatorKey = "*")
        {
            Event response = socket.playback(filename, terminatorKey, CallUUID, true);
            // Blocks until the next queued execute-complete event, so calls on one socket must not
            // overlap or they take each other's events. A refused command never completes.
            Event playResult = response.is_reply_text_success() ? socket.WaitForAction() : response;

            if (response.is_reply_text_success() && playResult.headers.Count > 1)
            {
               
                return true;
            }

            return false;
        }

        public void DialPSTN(List<PstnCallRequest> Numbers)
        {
            Bridge(Numbers.Select(n => api._prepare_call_request(n.From, n.To, "", n.SendDigits, n.TimeLimit, n.HangupOnRing)));
        }

        public void DialSIP(List<SipCallRequest> Addresses)
        {
            Bridge(Addresses.Select(a => api._prepare_voipcall_request(a.From, a.To, "", a.SendDigits, a.TimeLimit, a.HangupOnRing)));
        }

        /// <summary>
        /// Bridges this call to the first gateway attempt of the requests that answers, tried in
        /// order, and returns once that leg has ended.
        /// </summary>
        private void Bridge(IEnumerable<CallRequest> requests)
        {
            if (socket.bridge(string.Join("|", requests.SelectMany(r => r.gateways).Select(APISocket.DialString)), CallUUID, true).is_reply_text_success())
                socket.WaitForAction();
        }

        public void HangUp(int TimeToHangUp = 0)
        {
            // Zero or a negative delay hangs up at once; any positive value schedules the kill
            // instead.
            if (TimeToHangUp <= 0)
            {
                this.socket.hangup("", this.CallUUID, true);
            }
            else
            {
                string jobUUID = Guid.NewGuid().ToString();
                // Schedules uuid_kill TimeToHangUp seconds ahead, e.g. 30 gives "+30"; the job id
                // is a fresh GUID so schedules never collide.
                socket.APICommand(string.Format("sched_api +{1} {0} uuid_kill {2} ALLOTTED_TIMEOUT", jobUUID, TimeToHangUp, CallUUID));
            }

        }

        /// <summary>
        /// The file is named after the call UUID, so a second recording on the same call overwrites
        /// the first.
        /// </summary>
        public RecordResponse Record(bool PlayBeep = false, int Length = 15, string FinishOnKey = "0123456789*#")
        {
            RecordResponse result = new RecordResponse();
            string ext = "wav";
            string filename = string.Format("C:/sounds/{0}.{1}", CallUUID, ext);
            string beep = "tone_stream://%(300,200,700)";

            // The beep must finish before recording starts, otherwise the tone would be captured
            // in the file.
            if (PlayBeep && socket.playback(beep, "", CallUUID).is_reply_text_success())
            {
                socket.WaitForAction();
            }

            Event recordResponse = socket.record(filename, Length.ToString(), "500", "15", FinishOnKey, CallUUID, true);

            if (recordResponse.is_reply_text_success())
            {
                Event recordResult = socket.WaitForAction();
                
                try
                {
                    // RecordDuration is -1 when the length header is missing or unparsable, and 0
                    // when recording never started.
                    string recordDuration = recordResult.get_header("variable_record_ms", "");
                    if (string.IsNullOrEmpty(recordDuration))
                        result.RecordDuration = -1;
                    else
                        result.RecordDuration = int.Parse(recordDuration);
                }
                catch (Exception)
                {
                    result.RecordDuration = -1;
                }

                result.RecordFile = filename;
                result.Result = true;
            }
            else
            {
                result.Result = false;
                result.RecordFile = "";
                result.RecordDuration = 0;
            }

            return result;
        }

        /// <summary>
        /// Returns -1 when no digits arrive or they overflow int, e.g. "*" or ten digits; leading
        /// zeros are lost, so "0042" becomes 42.
        /// </summary>
        public int GetDigit(int NumberOfDigit = 4, int Timeout = 5, string FinishOnKey = "#")
        {
            int result = 0;
            // The timeout is given in milliseconds, so the default 5 becomes "5000".
            Event getDigitResponse = socket.play_and_get_digits("1", NumberOfDigit.ToString(), "1", (Timeout * 1000).ToString(), FinishOnKey, null, null, "pagd_input", "0123456789*#", "", true, CallUUID);

            // A refused command never completes, and its reply holds no digits.
            Event response = getDigitResponse.is_reply_text_success() ? socket.WaitForAction() : getDigitResponse;
            string digit = response.get_header("variable_pagd_input", "");

            if (!string.IsNullOrEmpty(digit))
            {
                try
                {
                    result = int.Parse(digit);
                }
                catch (Exception)
                {
                    result = -1;
                }
            }
            else
                result = -1;

            return result;
        }

        public void Speak(string Text, bool IsFemaleVoice = true, int Loop = 1)
        {
            string ttsEngine = "flite";
            string voice = "slt";
            if (!IsFemaleVoice)
                voice = "kal";

            // A zero or negative Loop is treated as 10 repetitions.
            if (Loop <= 0)
                Loop = 10;

            string TTSEngineAndVoice = String.Format("{0}|{1}|{2}",ttsEngine,voice,Text);

            bool accepted = socket.speak(TTSEngineAndVoice, CallUUID, true, Loop).is_reply_text_success();
            
            // One completion event is consumed per loop, so the queue stays aligned for the next
            // action; a refused command has none.
            for (int i = 1; i <= Loop && accepted; i++)
            {
                socket.WaitForAction();
            }
            
        }

        public void Wait(int Length = 0)
        {
            // Length is in seconds; the default 0 returns as soon as the sleep completes.
            if (socket.sleep((Length * 1000).ToString(), CallUUID).is_reply_text_success())
            {
                socket.WaitForAction();
            }
        }

        public void Conference(int Length = 0)
        {
            // Length is not used. The room is named after the call, which stays in it until it
            // leaves; its completion is taken so the next action gets its own.
            if (socket.conference(this.CallUUID, this.CallUUID, true).is_reply_text_success())
                socket.WaitForAction();
        }
    }
}
