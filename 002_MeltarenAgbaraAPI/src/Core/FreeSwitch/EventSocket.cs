using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Meltaren.Agbara.Core.FreeSwitch
{
    /// <summary>
    /// The switch's event socket, either side. A reader thread takes every message off the wire:
    /// replies go back to the command waiting for them, events go to a dispatcher that raises them
    /// in order. A handler still running after a short wait is left to run on its own, so a handler
    /// that waits for a later event or reply never stalls the socket.
    /// </summary>
    public class EventSocket
    {
        public delegate void EventHandlers(Event ev);

        public event EventHandlers OnCHANNEL_PROGRESS;
        public event EventHandlers OnCHANNEL_PROGRESS_MEDIA;
        public event EventHandlers OnCHANNEL_ANSWER;
        public event EventHandlers OnCHANNEL_PARK;
        public event EventHandlers OnCHANNEL_EXECUTE_COMPLETE;
        public event EventHandlers OnCHANNEL_HANGUP;
        public event EventHandlers OnCHANNEL_HANGUP_COMPLETE;
        public event EventHandlers OnCALL_UPDATE;
        public event EventHandlers OnBACKGROUND_JOB;

        protected string filter;
        protected int connect_timeout;
        private Stream stream, reader;
        private readonly object send_lock = new object();
        private readonly BlockingCollection<Event> replies = new BlockingCollection<Event>();
        private readonly BlockingCollection<Event> events = new BlockingCollection<Event>();

        protected EventSocket(string filter, int connect_timeout)
        {
            this.filter = filter;
            this.connect_timeout = connect_timeout;
        }

        /// <summary>Starts reading from a connected socket.</summary>
        protected void start(Socket socket)
        {
            stream = new NetworkStream(socket, true);
            reader = new BufferedStream(stream);
            new Thread(read_loop) { IsBackground = true }.Start();
            new Thread(dispatch_loop) { IsBackground = true }.Start();
        }

        /// <summary>Sends one command and waits for its reply, or null once the socket is closed.</summary>
        protected Event send(string command)
        {
            lock (send_lock)
            {
                byte[] data = Encoding.UTF8.GetBytes(command + "\n\n");
                stream.Write(data, 0, data.Length);
                Event reply;
                return replies.TryTake(out reply, Timeout.Infinite) ? reply : null;
            }
        }

        protected Event next_reply()
        {
            return replies.Take();
        }

        /// <summary>Asks the switch for the events of the filter, in plain format.</summary>
        protected void subscribe()
        {
            Event reply = send("event plain " + filter);
            if (reply == null || !reply.is_reply_text_success()) throw new IOException("event subscription refused");
        }

        private string read_line()
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = reader.ReadByte()) != '\n')
            {
                if (b < 0) throw new EndOfStreamException();
                line.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }

        private void read_loop()
        {
            try
            {
                while (true)
                {
                    StringBuilder text = new StringBuilder();
                    string line;
                    while ((line = read_line()).Length > 0) text.Append(line).Append('\n');
                    Event message = Event.Parse(text.ToString(), false);
                    int length = int.Parse(message.get_header("Content-Length", "0"));
                    byte[] body = new byte[length];
                    int read = 0;
                    while (read < length)
                    {
                        int n = reader.Read(body, read, length - read);
                        if (n <= 0) throw new EndOfStreamException();
                        read += n;
                    }
                    message.body = Encoding.UTF8.GetString(body);
                    string type = message.get_header("Content-Type", "");
                    if (type == "text/event-plain") events.Add(Event.Parse(message.body, true));
                    else if (type == "text/disconnect-notice") break;
                    else replies.Add(message);
                }
            }
            catch (Exception) { }
            replies.CompleteAdding();
            events.CompleteAdding();
        }

        private void dispatch_loop()
        {
            foreach (Event ev in events.GetConsumingEnumerable())
                Task.Run(() => raise(ev)).Wait(100);
        }

        private void raise(Event ev)
        {
            EventHandlers handler = null;
            switch (ev.EventName)
            {
                case "CHANNEL_PROGRESS": handler = OnCHANNEL_PROGRESS; break;
                case "CHANNEL_PROGRESS_MEDIA": handler = OnCHANNEL_PROGRESS_MEDIA; break;
                case "CHANNEL_ANSWER": handler = OnCHANNEL_ANSWER; break;
                case "CHANNEL_PARK": handler = OnCHANNEL_PARK; break;
                case "CHANNEL_EXECUTE_COMPLETE": handler = OnCHANNEL_EXECUTE_COMPLETE; break;
                case "CHANNEL_HANGUP": handler = OnCHANNEL_HANGUP; break;
                case "CHANNEL_HANGUP_COMPLETE": handler = OnCHANNEL_HANGUP_COMPLETE; break;
                case "CALL_UPDATE": handler = OnCALL_UPDATE; break;
                case "BACKGROUND_JOB": handler = OnBACKGROUND_JOB; break;
            }
            try
            {
                if (handler != null) handler(ev);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("{0} handler failed: {1}", ev.EventName, e);
            }
        }

        /// <summary>
        /// Runs an application on a call through sendmsg; an empty uuid names the socket's own call
        /// (outbound mode). The reply says whether the switch took it, the application's end comes
        /// later as CHANNEL_EXECUTE_COMPLETE.
        /// </summary>
        public Event execute(string app, string arg, string uuid = "", bool lock_ = true, int loops = 1)
        {
            string msg = "call-command: execute\nexecute-app-name: " + app;
            if (!string.IsNullOrEmpty(arg)) msg += "\nexecute-app-arg: " + arg;
            if (loops > 1) msg += "\nloops: " + loops;
            return sendmsg(uuid, msg, lock_);
        }

        private Event sendmsg(string uuid, string msg, bool lock_)
        {
            return send(("sendmsg " + uuid).Trim() + "\n" + msg + (lock_ ? "\nevent-lock: true" : ""));
        }

        private void set_terminators(string terminators, string uuid, bool lock_)
        {
            if (!string.IsNullOrEmpty(terminators)) execute("set", "playback_terminators=" + terminators, uuid, lock_);
        }

        public Event playback(string filename, string terminators = "", string uuid = "", bool lock_ = true)
        {
            set_terminators(terminators, uuid, lock_);
            return execute("playback", filename, uuid, lock_);
        }

        public Event record(string filename, string time_limit_secs, string silence_thresh, string silence_hits, string terminators = "", string uuid = "", bool lock_ = true)
        {
            set_terminators(terminators, uuid, lock_);
            return execute("record", string.Join(" ", filename, time_limit_secs, silence_thresh, silence_hits), uuid, lock_);
        }

        /// <summary>A missing sound file plays a moment of silence instead.</summary>
        public Event play_and_get_digits(string min_digits, string max_digits, string max_tries, string timeout, string terminators, string sound_file, string invalid_file, string var_name, string valid_digits, string digit_timeout, bool lock_ = true, string uuid = "")
        {
            return execute("play_and_get_digits", string.Join(" ", min_digits, max_digits, max_tries, timeout, terminators,
                sound_file ?? "silence_stream://1", invalid_file ?? "silence_stream://1", var_name, valid_digits, digit_timeout).TrimEnd(), uuid, lock_);
        }

        public Event speak(string text, string uuid = "", bool lock_ = true, int loops = 1)
        {
            return execute("speak", text, uuid, lock_, loops);
        }

        public Event sleep(string milliseconds, string uuid = "", bool lock_ = true)
        {
            return execute("sleep", milliseconds, uuid, lock_);
        }

        public Event conference(string name, string uuid = "", bool lock_ = true)
        {
            return execute("conference", name, uuid, lock_);
        }

        public Event bridge(string dial_string, string uuid = "", bool lock_ = true)
        {
            return execute("bridge", dial_string, uuid, lock_);
        }

        public Event answer(string uuid = "", bool lock_ = true)
        {
            return execute("answer", "", uuid, lock_);
        }

        /// <summary>Hangs the call up; an empty cause is NORMAL_CLEARING.</summary>
        public Event hangup(string cause = "", string uuid = "", bool lock_ = true)
        {
            return sendmsg(uuid, "call-command: hangup\nhangup-cause: " + (string.IsNullOrEmpty(cause) ? "NORMAL_CLEARING" : cause), lock_);
        }
    }

    /// <summary>Connects to the switch's event socket, authenticates and subscribes to the filter.</summary>
    public class InboundSocket : EventSocket
    {
        private string host, password;
        private int port;
        private readonly ManualResetEventSlim ready = new ManualResetEventSlim();

        /// <summary>Events are taken in plain format; eventjson is kept for callers that name it.</summary>
        public InboundSocket(string host, int port, string password, string filter = "ALL", int connect_timeout = 5, bool eventjson = false)
            : base(filter, connect_timeout)
        {
            this.host = host;
            this.port = port;
            this.password = password;
        }

        public void connect()
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            if (!socket.ConnectAsync(host, port).Wait(connect_timeout * 1000)) throw new TimeoutException("no answer from " + host + ":" + port);
            start(socket);
            if (next_reply().get_header("Content-Type", "") != "auth/request") throw new IOException("no auth request");
            Event reply = send("auth " + password);
            if (reply == null || !reply.is_reply_text_success()) throw new IOException("authentication refused");
            subscribe();
            ready.Set();
        }

        /// <summary>Commands sent while connect() is still under way wait for it, up to the connect timeout.</summary>
        private Event send_when_ready(string line)
        {
            if (!ready.Wait(connect_timeout * 1000)) throw new IOException("not connected to the switch");
            return send(line);
        }

        public APIResponse APICommand(string command)
        {
            return new APIResponse(send_when_ready("api " + command));
        }

        public BgApiResponse BgAPICommand(string command)
        {
            return new BgApiResponse(send_when_ready("bgapi " + command));
        }
    }

    /// <summary>
    /// One call that the switch put through to the application's server (outbound mode). The
    /// server starts run() once the socket and the class built on it are constructed; the socket
    /// then stays open for the call's events until the switch closes it.
    /// </summary>
    public class OutboundSocket : EventSocket
    {
        [ThreadStatic]
        internal static OutboundSocket constructed;

        public Event channel;

        public OutboundSocket(Socket sock, string filter = "ALL", bool eventjson = false, int connect_timeout = 60)
            : base(filter, connect_timeout)
        {
            start(sock);
            constructed = this;
        }

        /// <summary>Takes the call: its channel's headers become channel, then its events are asked for.</summary>
        public void connect()
        {
            channel = send("connect");
            if (channel == null) throw new IOException("the switch closed the call's socket");
            subscribe();
        }

        public virtual void run()
        {
        }
    }

    /// <summary>Listens for the switch's outbound connections and hands each to handle_request.</summary>
    public class OutboundServer
    {
        protected IPEndPoint address;
        protected string filter;

        public OutboundServer(IPEndPoint address, string filter = "ALL")
        {
            this.address = address;
            this.filter = filter;
        }

        public void serve_forever()
        {
            Socket listener = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(address);
            listener.Listen(100);
            while (true)
            {
                Socket client = listener.Accept();
                OutboundSocket.constructed = null;
                handle_request(client);
                OutboundSocket call = OutboundSocket.constructed;
                if (call != null) Task.Run(() => call.run());
            }
        }

        public virtual void handle_request(Socket socket)
        {
        }
    }
}
