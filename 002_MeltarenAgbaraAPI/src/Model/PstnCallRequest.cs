/*
 * Carries the inputs of a PSTN call as strings; PSTNCall requires From and To, and dials only the
 * first number in To.
 */
namespace Meltaren.Agbara.API.Model
{
    public class PstnCallRequest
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
        /// Seconds from answer until hangup; an unparsable or non-positive value sets no limit.
        /// </summary>
        private string _time_limit;

        public string TimeLimit
        {
            get { return _time_limit; }
            set { _time_limit = value; }
        }

        /// <summary>
        /// "0" hangs up at the first ring, a positive number that many seconds later, and anything
        /// else does nothing.
        /// </summary>
        private string _hangup_on_ring;

        public string HangupOnRing
        {
            get { return _hangup_on_ring; }
            set { _hangup_on_ring = value; }
        }
    }
}
