/*
 * Handles one connection that the switch opens to this program, with the event filter "ALL". run
 * connects, prints every header of the channel data, then answers the call. The execute-complete,
 * hangup-complete and answer handlers registered in the constructor only write to the console.
 */
using System.Net.Sockets;
using Meltaren.Agbara.Core.FreeSwitch;
using System;

namespace Meltaren.Agbara.API
{
    public class Processor : OutboundSocket
    {
        public Processor(Socket sock, string filter = "ALL")
            : base(sock, filter, false, 60)
        {
            OnCHANNEL_EXECUTE_COMPLETE += new Meltaren.Agbara.Core.FreeSwitch.EventSocket.EventHandlers(on_channel_execute_complete);
            OnCHANNEL_HANGUP_COMPLETE += new Meltaren.Agbara.Core.FreeSwitch.EventSocket.EventHandlers(on_channel_hangup_complete);
            OnCHANNEL_ANSWER += new Meltaren.Agbara.Core.FreeSwitch.EventSocket.EventHandlers(on_channel_answer);
        }

        private void on_channel_execute_complete(Event ev)
        {
            Console.WriteLine(string.Format("application done {0}", ev.get_header("Application", "")));

            // Only a notice is printed; the event is not stored anywhere.
            if (ev.get_header("Application", "") == "play_and_get_digits")
            {
                Console.WriteLine("Added event to queue");
            }
        }

        private void on_channel_hangup_complete(Event evt)
        {
            Console.WriteLine("channel complete with {0}", evt.EventName);
        }

        private void on_channel_answer(Event ev)
        {
            Console.WriteLine("Call answered");
        }

        /// <summary>
        /// connect is called before the channel headers are read and before the call is answered.
        /// </summary>
        public override void run()
        {
            connect();
            foreach (string key in channel.headers.Keys)
            {
                Console.WriteLine("{0} = {1}", key, channel.get_header(key, ""));
            }

            answer();
        }
    }
}
