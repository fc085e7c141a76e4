namespace Meltaren.Agbara.API.Model
{
    /// <summary>
    /// CallResponse is what PSTNCall and SIPCall return. Result is true only once the switch
    /// accepted the originate request.
    /// </summary>
    public class CallResponse
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        private bool _result;

        public bool Result
        {
            get { return _result; }
            set { _result = value; }
        }

        /// <summary>
        /// Empty when mandatory parameters were missing or the call failed; otherwise the id that
        /// ringing, answer and hangup events will carry.
        /// </summary>
        private string _request_uuid;

        public string RequestUUID
        {
            get { return _request_uuid; }
            set { _request_uuid = value; }
        }
    }
}
