/*
 * Carries the inputs of a SIP call as strings; SIPCall requires From and To and sends the call
 * through the VOIP gateways.
 */
namespace Meltaren.Agbara.API.Model
{
    public class SipCallRequest
    {
        private string _from;

        public string From
        {
            get { return _from; }
            set { _from = value; }
        }

        private string _to;

        public string To
        {
            get { return _to; }
            set { _to = value; }
        }

        private string _send_digits;

        public string SendDigits
        {
            get { return _send_digits; }
            set { _send_digits = value; }
        }

        /// <summary>
        /// Seconds from answer until hangup; a non-positive or unparsable value sets no limit.
        /// </summary>
        private string _time_limit;

        public string TimeLimit
        {
            get { return _time_limit; }
            set { _time_limit = value; }
        }

        /// <summary>
        /// "0" hangs up at the first ring, a positive number that many seconds after ringing, and
        /// other values have no effect.
        /// </summary>
        private string _hangup_on_ring;

        public string HangupOnRing
        {
            get { return _hangup_on_ring; }
            set { _hangup_on_ring = value; }
        }
    }
}
