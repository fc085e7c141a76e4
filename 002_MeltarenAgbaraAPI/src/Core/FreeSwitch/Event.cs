using System;
using System.Collections.Generic;

namespace Meltaren.Agbara.Core.FreeSwitch
{
    /// <summary>
    /// One message of the switch's event socket: its headers and its body. An event's own headers
    /// replace the envelope's once its body has been read.
    /// </summary>
    public class Event
    {
        public Dictionary<string, string> headers;
        public string body;

        public Event(Dictionary<string, string> headers, string body)
        {
            this.headers = headers;
            this.body = body;
        }

        public string EventName
        {
            get { return get_header("Event-Name", ""); }
        }

        public string get_header(string name, string default_value)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : default_value;
        }

        public bool is_reply_text_success()
        {
            return get_header("Reply-Text", "").StartsWith("+OK");
        }

        /// <summary>
        /// Reads "Name: value" lines up to the first empty one; the rest is the body, cut to
        /// Content-Length when the headers give one. Values are URL-decoded when asked.
        /// </summary>
        internal static Event Parse(string text, bool urldecode)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            int pos = 0;
            while (pos < text.Length)
            {
                int end = text.IndexOf('\n', pos);
                if (end < 0) end = text.Length;
                string line = text.Substring(pos, end - pos);
                pos = end + 1;
                if (line.Length == 0) break;
                int colon = line.IndexOf(": ");
                if (colon < 0) continue;
                string value = line.Substring(colon + 2);
                headers[line.Substring(0, colon)] = urldecode ? Uri.UnescapeDataString(value) : value;
            }
            string body = pos < text.Length ? text.Substring(pos) : "";
            int length;
            if (int.TryParse(headers.ContainsKey("Content-Length") ? headers["Content-Length"] : "", out length) && length < body.Length)
                body = body.Substring(0, length);
            return new Event(headers, body);
        }
    }

    /// <summary>The reply to bgapi: accepted with the id of the job whose BACKGROUND_JOB event follows.</summary>
    public class BgApiResponse : Event
    {
        public BgApiResponse(Event reply) : base(reply.headers, reply.body) { }

        public bool IsSuccess()
        {
            return is_reply_text_success();
        }

        public string GetJobUUID()
        {
            return get_header("Job-UUID", "");
        }
    }

    /// <summary>The reply to api: the command's output is the body.</summary>
    public class APIResponse : Event
    {
        public APIResponse(Event reply) : base(reply.headers, reply.body) { }
    }
}
