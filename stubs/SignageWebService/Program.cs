// Stand-in for the signage web service and its web drive: starts the host on the port given and keeps it
// running until the process is stopped (Ctrl+C).
using System;
using System.Threading;

namespace StandIns
{
    public static class Program
    {
        /// <summary>
        /// SignageWebService.exe &lt;port&gt; [--player &lt;uuid&gt;:&lt;name&gt;[:&lt;pairing code&gt;]]...
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: SignageWebService.exe <port> [--player <uuid>:<name>[:<pairing code>]]...");
                return;
            }
            var service = new SignageWebService(int.Parse(args[0]));
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] != "--player") { continue; }
                string[] player = args[i + 1].Split(':');
                service.AddPlayer(Guid.Parse(player[0]), player[1], player.Length > 2 ? player[2] : null);
            }
            Console.WriteLine("Signage web service and web drive on http://127.0.0.1:" + service.Port + "/ (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
