// Stand-in for the back-end application server that KSlMetapBD calls. It is not that server: it
// hosts the contract IKSlMetapWCF over net.tcp and answers each call from what it is sent, with
// one in-memory SQLite database. Run it as: mono KSlMetapServer.exe PORT
using System;
using System.ServiceModel;
using KSlMetapBD.ServiceReference;

namespace KSlMetapServer
{
    public static class Program
    {
        public static ServiceHost Start(int port)
        {
            var host = new ServiceHost(typeof(KSlMetapService));
            host.AddServiceEndpoint(typeof(IKSlMetapWCF), new NetTcpBinding(SecurityMode.None),
                                    "net.tcp://localhost:" + port + "/IKSlMetapWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            var host = Start(int.Parse(args[0]));
            Console.WriteLine("KSlMetapServer listening on port " + args[0] + "; Enter stops it");
            Console.ReadLine();
            host.Close();
        }
    }
}
