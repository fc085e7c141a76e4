// Stand-in for the FreeSWITCH switch (not to be had here). It speaks the event socket of
// shared/ESL.md on a loopback port: inbound clients authenticate and send commands, and it can put
// an incoming call through to an application's server (outbound mode). Its calls follow from the
// commands: an originate through a gateway named down fails, any other rings, answers and parks;
// applications run for a moment and complete with the variables they set.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FreeSwitchStub
{
    public class Call
    {
        public string Uuid = Guid.NewGuid().ToString(), Number, CallerId, Gateway, Direction = "outbound";
        public Dictionary<string, string> Vars = new Dictionary<string, string>();
        public bool Up = true;
        internal Client Owner;
    }

    class Client
    {
        public Stream Stream;
        public bool Authed, Events;
        public Call OwnCall;
    }

    public class Switch
    {
        public int Port;
        public string Password;
        public HashSet<string> DownGateways = new HashSet<string>();
        /// <summary>What the caller "presses" when asked for digits; empty presses nothing.</summary>
        public string Digits = "";
        /// <summary>The recorded length; 0 takes the record application's own time limit.</summary>
        public int RecordMs, RingMs = 100, TalkMs = 500;
        public bool Echo;
        public readonly List<string> Log = new List<string>();
        public readonly ConcurrentDictionary<string, Call> Calls = new ConcurrentDictionary<string, Call>();
        readonly List<Client> clients = new List<Client>();
        readonly ConcurrentDictionary<string, CancellationTokenSource> schedules = new ConcurrentDictionary<string, CancellationTokenSource>();
        int scheduled;

        public Switch(int port, string password)
        {
            Port = port;
            Password = password;
        }

        public void Start()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                while (true)
                {
                    Client c = new Client { Stream = listener.AcceptTcpClient().GetStream() };
                    lock (clients) clients.Add(c);
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
                    Send(c, "Content-Type: auth/request\n");
                }
            }) { IsBackground = true }.Start();
        }

        public void Note(string line)
        {
            lock (Log) Log.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        public bool Logged(string text)
        {
            lock (Log) return Log.Any(l => l.Contains(text));
        }

        /// <summary>Puts an incoming call through to an application's server, as the switch does in outbound mode.</summary>
        public Call PlaceIncomingCall(IPEndPoint server, string from, string to)
        {
            Call call = new Call { Number = to, CallerId = from, Direction = "inbound" };
            call.Vars["sip_from_user"] = from;
            TcpClient tcp = new TcpClient();
            tcp.Connect(server);
            Client c = new Client { Stream = tcp.GetStream(), Authed = true, OwnCall = call };
            call.Owner = c;
            Calls[call.Uuid] = call;
            lock (clients) clients.Add(c);
            new Thread(() => Serve(c)) { IsBackground = true }.Start();
            return call;
        }

        void Serve(Client c)
        {
            try
            {
                while (true)
                {
                    List<string> lines = new List<string>();
                    string line;
                    while ((line = ReadLine(c.Stream)).Length > 0) lines.Add(line);
                    if (lines.Count > 0) Handle(c, lines);
                }
            }
            catch (Exception) { }
            lock (clients) clients.Remove(c);
        }

        static string ReadLine(Stream s)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) != '\n')
            {
                if (b < 0) throw new EndOfStreamException();
                if (b != '\r') sb.Append((char)b);
            }
            return sb.ToString();
        }

        void Handle(Client c, List<string> lines)
        {
            string first = lines[0], verb = first.Split(' ')[0], rest = first.Substring(verb.Length).Trim();
            Note(string.Join(" | ", lines));
            if (!c.Authed)
            {
                c.Authed = verb == "auth" && rest == Password;
                Reply(c, c.Authed ? "+OK accepted" : "-ERR invalid");
                if (!c.Authed) { Send(c, "Content-Type: text/disconnect-notice\n"); c.Stream.Close(); }
                return;
            }
            switch (verb)
            {
                // Here, event and myevents subscribe the socket to every event and ignore the
                // names, format or uuid after the verb; FreeSWITCH sends only the events named,
                // and myevents limits them to one channel.
                case "event":
                case "myevents":
                    c.Events = true;
                    Reply(c, "+OK event listener enabled plain");
                    break;
                case "connect":
                    Send(c, "Content-Type: command/reply\nReply-Text: +OK\n" + Headers(c.OwnCall, new Dictionary<string, string> { { "Channel-State", "CS_EXECUTE" } }, false));
                    break;
                case "api":
                    Send(c, "Content-Type: api/response\n", Api(rest) + "\n");
                    break;
                case "bgapi":
                    string job = Guid.NewGuid().ToString();
                    Send(c, string.Format("Content-Type: command/reply\nReply-Text: +OK Job-UUID: {0}\nJob-UUID: {0}\n", job));
                    Task.Run(() =>
                    {
                        string output = Api(rest);
                        Note("job " + job + ": " + output);
                        Fire(null, "BACKGROUND_JOB", new Dictionary<string, string> { { "Job-UUID", job }, { "Job-Command", rest.Split(' ')[0] }, { "Job-Command-Arg", rest.Substring(rest.IndexOf(' ') + 1) } }, output + "\n");
                    });
                    break;
                case "sendmsg":
                    Call call;
                    if (!Calls.TryGetValue(rest == "" ? c.OwnCall.Uuid : rest, out call) || !call.Up) { Reply(c, "-ERR invalid session id"); break; }
                    Dictionary<string, string> msg = lines.Skip(1).Select(l => l.Split(new[] { ": " }, 2, StringSplitOptions.None)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");
                    Reply(c, "+OK");
                    Task.Run(() => Execute(call, msg));
                    break;
                default:
                    Reply(c, "-ERR command not found");
                    break;
            }
        }

        void Reply(Client c, string text)
        {
            Send(c, "Content-Type: command/reply\nReply-Text: " + text + "\n");
        }

        static void Send(Client c, string head, string body = null)
        {
            if (body != null) head += "Content-Length: " + Encoding.UTF8.GetByteCount(body) + "\n";
            byte[] data = Encoding.UTF8.GetBytes(head + "\n" + body);
            try { lock (c) c.Stream.Write(data, 0, data.Length); } catch (Exception) { }
        }

        static string Headers(Call call, Dictionary<string, string> extra, bool encode)
        {
            Dictionary<string, string> h = new Dictionary<string, string>(extra);
            if (call != null)
            {
                h["Unique-ID"] = call.Uuid;
                h["Call-Direction"] = call.Direction;
                h["Caller-Destination-Number"] = call.Number;
                h["Caller-Caller-ID-Number"] = call.CallerId;
                foreach (var v in call.Vars) h["variable_" + v.Key] = v.Value;
            }
            return string.Concat(h.Select(p => p.Key + ": " + (encode ? Uri.EscapeDataString(p.Value ?? "") : p.Value) + "\n"));
        }

        /// <summary>Sends an event to every subscribed client; an outbound-mode call's socket gets its own call's events only.</summary>
        void Fire(Call call, string name, Dictionary<string, string> extra = null, string body = null)
        {
            Dictionary<string, string> h = new Dictionary<string, string>(extra ?? new Dictionary<string, string>());
            h["Event-Name"] = name;
            string text = Headers(call, h, true);
            text += body == null ? "\n" : "Content-Length: " + Encoding.UTF8.GetByteCount(body) + "\n\n" + body;
            List<Client> to;
            lock (clients) to = clients.Where(c => c.Events && (c.OwnCall == null || c.OwnCall == call)).ToList();
            foreach (Client c in to) Send(c, "Content-Type: text/event-plain\n", text);
        }

        /// <summary>Runs an api command and gives its output.</summary>
        public string Api(string command)
        {
            try { return Run(command); } catch (Exception) { return "-ERR invalid arguments"; }
        }

        string Run(string command)
        {
            string[] a = command.Split(' ');
            Call call;
            switch (a[0])
            {
                case "originate":
                    return Originate(command.Substring(a[0].Length + 1));
                case "sched_api":
                    CancellationTokenSource cts = new CancellationTokenSource();
                    schedules[a[2]] = cts;
                    string later = string.Join(" ", a.Skip(3));
                    // The delay always counts from now, with or without '+', and a[2] is kept only
                    // as the key that sched_del looks up; FreeSWITCH reads a time without '+' as
                    // an absolute epoch time.
                    Task.Delay(int.Parse(a[1].TrimStart('+')) * 1000, cts.Token).ContinueWith(t => { schedules.TryRemove(a[2], out cts); Note("scheduled: " + later); Api(later); }, TaskContinuationOptions.NotOnCanceled);
                    return "+OK Added: " + Interlocked.Increment(ref scheduled);
                case "sched_del":
                    CancellationTokenSource found;
                    // Only that key is found here, not the number sched_api answered with;
                    // FreeSWITCH's sched_del takes either the task id or the group name.
                    if (!schedules.TryRemove(a[1], out found)) return "-ERR no such id " + a[1];
                    found.Cancel();
                    return "+OK Deleted: " + a[1];
                case "uuid_kill":
                    if (!Calls.TryGetValue(a[1], out call) || !call.Up) return "-ERR No such channel!";
                    Hangup(call, a.Length > 2 ? a[2] : "NORMAL_CLEARING");
                    return "+OK";
                case "uuid_transfer":
                    if (!Calls.TryGetValue(a[1], out call) || !call.Up) return "-ERR No such channel!";
                    // This only records the destination and sends CALL_UPDATE, and the call stays
                    // where it was; FreeSWITCH moves the channel to the new dialplan destination.
                    call.Vars["transfer_destination"] = a[2];
                    Fire(call, "CALL_UPDATE");
                    return "+OK";
                case "hupall":
                    foreach (Call c in Calls.Values.Where(c => c.Up && (a.Length < 4 || (c.Vars.ContainsKey(a[2]) && c.Vars[a[2]] == a[3]))).ToList())
                        Hangup(c, a[1]);
                    return "+OK hangup all";
                default:
                    return "-ERR " + a[0] + " Command not found!";
            }
        }

        /// <summary>Splits "[a=1,b='x y']gw/123|{c=2}gw2/456" at the separators that stand outside brackets and quotes.</summary>
        static List<string> SplitOutside(string s, char sep)
        {
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == '\'') quoted = !quoted;
                else if (!quoted && (ch == '[' || ch == '{')) depth++;
                else if (!quoted && (ch == ']' || ch == '}')) depth--;
                else if (!quoted && depth == 0 && ch == sep) { parts.Add(s.Substring(start, i - start)); start = i + 1; }
            }
            parts.Add(s.Substring(start));
            return parts;
        }

        /// <summary>A new outbound leg for "[vars]gateway/number": its variables, gateway and number.</summary>
        static Call Leg(string target)
        {
            Call call = new Call();
            target = target.Trim();
            while (target.StartsWith("[") || target.StartsWith("{"))
            {
                int end = 1;
                for (bool quoted = false; quoted || target[end] != (target[0] == '[' ? ']' : '}'); end++)
                    if (target[end] == '\'') quoted = !quoted;
                foreach (string v in SplitOutside(target.Substring(1, end - 1), ','))
                    if (v.Contains('=')) call.Vars[v.Substring(0, v.IndexOf('='))] = v.Substring(v.IndexOf('=') + 1).Trim('\'');
                target = target.Substring(end + 1);
            }
            target = target.Split(' ')[0];
            call.Gateway = target.Substring(0, target.LastIndexOf('/'));
            call.Number = target.Substring(target.LastIndexOf('/') + 1);
            string id;
            call.CallerId = call.Vars.TryGetValue("origination_caller_id_number", out id) ? id : "0000000000";
            return call;
        }

        string Originate(string arg)
        {
            Call call = Leg(arg);
            Thread.Sleep(RingMs / 2);
            if (DownGateways.Contains(call.Gateway)) return "-ERR GATEWAY_DOWN";
            Calls[call.Uuid] = call;
            Fire(call, "CHANNEL_PROGRESS");
            string onRing;
            if (call.Vars.TryGetValue("execute_on_ring", out onRing))
            {
                string[] r = onRing.Split(' ');
                if (r[0] == "hangup") Hangup(call, r[1]);
                else Api(string.Format("sched_api {0} {1} uuid_kill {2} {3}", r[1], Guid.NewGuid(), call.Uuid, r[2]));
            }
            Thread.Sleep(RingMs / 2);
            if (!call.Up) return "-ERR ORIGINATOR_CANCEL";
            Answer(call);
            // Every originated leg is parked here, because Leg drops whatever follows the target's
            // first space; FreeSWITCH runs the extension or application that the originate names.
            Fire(call, "CHANNEL_PARK");
            return "+OK " + call.Uuid;
        }

        void Answer(Call call)
        {
            Fire(call, "CHANNEL_ANSWER");
            string todo;
            // execute_on_answer is only logged, not run, whereas FreeSWITCH executes that
            // application on the answered channel.
            if (call.Vars.TryGetValue("execute_on_answer", out todo)) Note("executed on answer: " + todo);
            if (call.Vars.TryGetValue("api_on_answer", out todo)) Note("api on answer: " + todo + " -> " + Api(todo));
        }

        public void Hangup(Call call, string cause)
        {
            lock (call) { if (!call.Up) return; call.Up = false; }
            call.Vars["hangup_cause"] = cause;
            Dictionary<string, string> h = new Dictionary<string, string> { { "Hangup-Cause", cause } };
            Fire(call, "CHANNEL_HANGUP", h);
            Fire(call, "CHANNEL_HANGUP_COMPLETE", h);
            if (call.Owner != null) { Send(call.Owner, "Content-Type: text/disconnect-notice\n"); call.Owner.Stream.Close(); }
        }

        /// <summary>Runs a sendmsg: each loop of an application completes with CHANNEL_EXECUTE_COMPLETE.</summary>
        void Execute(Call call, Dictionary<string, string> msg)
        {
            string command, app, arg, loops;
            msg.TryGetValue("call-command", out command);
            if (command == "hangup") { Hangup(call, msg["hangup-cause"]); return; }
            msg.TryGetValue("execute-app-name", out app);
            if (!msg.TryGetValue("execute-app-arg", out arg)) arg = "";
            string[] a = arg.Split(' ');
            for (int loop = msg.TryGetValue("loops", out loops) ? int.Parse(loops) : 1; loop > 0 && call.Up; loop--)
            {
                Thread.Sleep(20);
                // Applications not matched below, playback and speak among them, only wait 20 ms
                // and complete, where FreeSWITCH plays or speaks to the caller.
                switch (app)
                {
                    case "set": call.Vars[arg.Split('=')[0]] = arg.Substring(arg.IndexOf('=') + 1); break;
                    case "sleep": Thread.Sleep(int.Parse(arg)); break;
                    case "record": call.Vars["record_ms"] = (RecordMs > 0 ? RecordMs : int.Parse(a[1]) * 1000).ToString(); break;
                    case "play_and_get_digits":
                        // At most the max count in a[1] of Digits is stored, with no minimum or
                        // regexp check, whereas FreeSWITCH validates the digits against the regexp
                        // argument.
                        if (Digits == "") call.Vars.Remove(a[7]);
                        else call.Vars[a[7]] = Digits.Substring(0, Math.Min(Digits.Length, int.Parse(a[1])));
                        break;
                    case "bridge": Bridge(call, arg); break;
                    case "answer":
                        Fire(call, "CHANNEL_ANSWER");
                        // Here, answer also hangs the call up with NORMAL_CLEARING after TalkMs;
                        // FreeSWITCH's answer only answers the channel.
                        Task.Delay(TalkMs).ContinueWith(t => Hangup(call, "NORMAL_CLEARING"));
                        break;
                    case "conference": // holds the call until it hangs up, then completes
                        while (call.Up) Thread.Sleep(20);
                        break;
                    case "park":
                        return; // holds the call until it leaves; a hangup ends it unreported
                }
                if (call.Up || app == "conference") Fire(call, "CHANNEL_EXECUTE_COMPLETE", new Dictionary<string, string> { { "Application", app }, { "Application-Data", arg } });
            }
        }

        /// <summary>Dials the '|'-separated targets in turn; the first that answers talks for TalkMs, then hangs up.</summary>
        void Bridge(Call call, string arg)
        {
            call.Vars["originate_disposition"] = "GATEWAY_DOWN";
            // Only '|' separates targets here, and only a down gateway fails one, so the first
            // other leg always answers and is hung up after TalkMs; FreeSWITCH also rings
            // ','-separated targets at once and keeps a bridge up until a side hangs up.
            foreach (string target in SplitOutside(arg, '|'))
            {
                Call leg = Leg(target);
                if (DownGateways.Contains(leg.Gateway)) continue;
                Calls[leg.Uuid] = leg;
                Answer(leg);
                call.Vars["last_bridge_to"] = leg.Uuid;
                call.Vars["originate_disposition"] = "SUCCESS";
                Thread.Sleep(TalkMs);
                Hangup(leg, "NORMAL_CLEARING");
                return;
            }
        }
    }
}
