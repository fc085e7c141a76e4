/*
 * Holds the settings for one SIP call request as settable text properties: the two parties, three
 * callback URLs, dialing extras and hang-up limits.
 */
namespace Meltaren.Agbara.InboundServer.Model
{
    public class SipCallRequest
    {
        public string From { get; set; }
        public string To { get; set; }
        public string AnswerUrl { get; set; }
        public string HangupUrl { get; set; }
        public string RingUrl { get; set; }
        public string ExtraDialString { get; set; }
        public string SendDigits { get; set; }
        /// <summary>
        /// Stored as a string like every other property, and this class does no parsing or
        /// checking.
        /// </summary>
        public string TimeLimit  { get; set; }
        public string HangupOnRing  { get; set; }
    }
}
