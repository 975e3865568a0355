// Stand-in for the AR.Drone 1.0 (a device): starts DroneStandIn on the address given, 127.0.0.1
// when none is, until the process is stopped.
using System;
using System.Net;
using System.Threading;

namespace Velrivo.Interactive.Drone.StandIn
{
    internal static class Program
    {
        private static void Main(String[] args)
        {
            IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            using (new DroneStandIn(address))
            {
                Console.WriteLine("Drone stand-in on " + address + " (ports 5554-5556 UDP, 5559 TCP); Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
