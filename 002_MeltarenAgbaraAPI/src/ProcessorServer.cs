/*
 * Listens on the given endpoint with filter "ALL" and wraps each socket passed to handle_request
 * in a new Processor.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Meltaren.Agbara.Core.FreeSwitch;

namespace Meltaren.Agbara.API
{
    public class ProcessorServer : OutboundServer
    {
        public ProcessorServer(IPEndPoint address)
            : base(address, "ALL")
        {
            Console.WriteLine("Server Started ...");
        }

        public override void handle_request(Socket socket)
        {
            Processor protocol = new Processor(socket);
        }
    }
}
