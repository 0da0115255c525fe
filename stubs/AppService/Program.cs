// Stand-in for the application server: hosts IAppServiceWcf at net.tcp://HOST:PORT/SERVICE.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using AppServerBridge.ServiceReference;
using KactusDiscovery;

namespace AppService
{
    public static class Program
    {
        /// <summary>
        /// Opens the service with the binding that ServiceWrapper uses, one instance a session.
        /// </summary>
        public static ServiceHost Start(string hostPort, string service)
        {
            ServiceHost host = new ServiceHost(typeof(AppServiceWcf));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IAppServiceWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://" + hostPort + "/" + service);
            KnownTypesSerializerBehavior.Apply(endpoint);
            // Under Mono a fault's text reaches the client only with this on.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono AppService.exe HOST:PORT SERVICE");
                Environment.Exit(2);
            }
            ServiceHost host = Start(args[0], args[1]);
            Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
