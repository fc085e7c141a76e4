/*
 * Holds the payload classes that CallAPI passes to ringing and hangup subscribers; each class
 * copies its constructor arguments into settable properties without checking them.
 */
namespace Meltaren.Agbara.API
{
    #region Event RINGING
    /// <summary>
    /// CallAPI raises this for both channel progress and early media, always with CallStatus
    /// "Ringing" and the Direction header value, which is "outbound" in that case.
    /// </summary>
    public class RingingEvent
    {
        private string _request_uuid;

        public string RequestUUID
        {
            get { return _request_uuid; }
            set { _request_uuid = value; }
        }

        private string _direction;

        public string Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }
        private string _to;

        public string To
        {
            get { return _to; }
            set { _to = value; }
        }

        private string _call_status;

        public string CallStatus
        {
            get { return _call_status; }
            set { _call_status = value; }
        }

        private string _from;

        public string From
        {
            get { return _from; }
            set { _from = value; }
        }

        /// <summary>
        /// All arguments are strings in one position order, so swapping To and From still compiles;
        /// CallAPI passes the destination number as To and the caller id number as From.
        /// </summary>
        public RingingEvent(string RequestUUID, string Direction, string To, string CallStatus, string From)
        {
            this.CallStatus = CallStatus;
            this.Direction = Direction;
            this.From = From;
            this.RequestUUID = RequestUUID;
            this.To = To;
        }
    }
    #endregion

    #region Event HANGUP
    /// <summary>
    /// CallAPI fills Direction with the fixed "Outbound", CallStatus with "Completed", and
    /// HangupCause with the channel's Hangup-Cause header.
    /// </summary>
    public class HangUpEvent
    {
        private string _request_uuid;

        public string RequestUUID
        {
            get { return _request_uuid; }
            set { _request_uuid = value; }
        }

        /// <summary>
        /// The Unique-ID of the channel that hung up, as distinct from RequestUUID, which every
        /// gateway attempt of one request shares.
        /// </summary>
        private string _call_uuid;

        public string CallUUID
        {
            get { return _call_uuid; }
            set { _call_uuid = value; }
        }

        private string _hangup_cause;

        public string HangupCause
        {
            get { return _hangup_cause; }
            set { _hangup_cause = value; }
        }

        private string _direction;

        public string Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        private string _to;

        public string To
        {
            get { return _to; }
            set { _to = value; }
        }

        private string _call_status;

        public string CallStatus
        {
            get { return _call_status; }
            set { _call_status = value; }
        }

        private string _from;

        public string From
        {
            get { return _from; }
            set { _from = value; }
        }

        /// <summary>
        /// The argument order differs from the property order here, so callers must follow this
        /// signature and not the property layout.
        /// </summary>
        public HangUpEvent(string RequestUUID, string CallUUID, string HangupCause, string Direction, string To, string CallStatus, string From)
        {
            this.CallStatus = CallStatus;
            this.CallUUID = CallUUID;
            this.Direction = Direction;
            this.From = From;
            this.HangupCause = HangupCause;
            this.RequestUUID = RequestUUID;
            this.To = To;
        }
    }
    #endregion
}
