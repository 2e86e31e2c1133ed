/*
 * Starts the sync service: opens a WCF host for ServerDataCacheSyncService on the endpoint that
 * App.config names and keeps it open until the process is ended.
 */
namespace SolnoFen
{
    using System;
    using System.ServiceModel;
    using System.Threading;

    public static class Program
    {
        public static void Main()
        {
            using (ServiceHost host = new ServiceHost(typeof(ServerDataCacheSyncService)))
            {
                host.Open();
                Console.WriteLine("Listening on " + host.Description.Endpoints[0].Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
