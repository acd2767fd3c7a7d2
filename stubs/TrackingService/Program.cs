// Stands in for the hand-tracking service's process: `--port N`, `--device "HARDWARE NAME,SERIAL,USBSPEED"` (any number),
// then typed commands from standard input (plug, unplug, fps, quit).
using System;
using System.Threading;

namespace TrackingService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 1024;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--port")
                    port = int.Parse(args[++i]);
            var service = new Service(port);
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--device")
                    Console.WriteLine(service.Command("plug " + args[++i]));
            service.Start();
            Console.WriteLine("Tracking service stand-in on 127.0.0.1:" + port);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "")
                    continue;
                Console.WriteLine(service.Command(line));
                if (line.Trim() == "quit")
                    return;
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
