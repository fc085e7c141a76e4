/*
 * Connects an inbound socket to the switch using the host, port and password from app settings,
 * and stores it in RestApi's static field. It then starts a Nancy host on Rest_Server_Url. Main
 * sleeps forever inside the using, so in normal running the host is never disposed.
 */
using System;
using System.Configuration;
using System.Threading;
using Meltaren.AgbaraVOIP.FreeSwitch;
using Meltaren.AgbaraVOIP.Rest.FreeSwitch;
using Nancy.Hosting.Self;

namespace Meltaren.AgbaraVOIP
{
    /// <summary>The REST API server: connects to the switch, then serves RestApi until stopped.</summary>
    public static class Program
    {
        public static NancyHost Start()
        {
            var settings = ConfigurationManager.AppSettings;
            RESTInboundSocket socket = new RESTInboundSocket(settings["Fs_Inbound_Host"], int.Parse(settings["Fs_Inbound_Port"]), settings["Fs_Inbound_Password"]);
            socket.connect();
            // This is set before host.Start, so no request is ever served while the socket is
            // unset.
            RestApi.inboundsocket = socket;
            NancyHost host = new NancyHost(new Uri(settings["Rest_Server_Url"]));
            host.Start();
            Console.WriteLine("REST API serving on {0}", settings["Rest_Server_Url"]);
            return host;
        }

        static void Main()
        {
            using (Start()) Thread.Sleep(Timeout.Infinite);
        }
    }
}
