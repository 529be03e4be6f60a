// The replacement ARDI server's command line:
//   dotnet run --project stubs/ArdiServer [--site DIR] [--web PORT] [--data PORT] [--collab PORT] [--mumble PORT] [--discovery PORT]
// While it runs, a line "code=value" on its input changes that live value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ArdiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string site = Path.Combine(AppContext.BaseDirectory, "site");
            Dictionary<string, int> ports = new Dictionary<string, int>();
            Server s = null;
            try
            {
                for (int i = 0; i + 1 < args.Length; i += 2)
                    if (args[i] == "--site") site = args[i + 1];
                    else ports[args[i]] = int.Parse(args[i + 1]);
                s = new Server(site);
                foreach (KeyValuePair<string, int> p in ports)
                    switch (p.Key)
                    {
                        case "--web": s.WebPort = p.Value; break;
                        case "--data": s.DataPort = p.Value; break;
                        case "--collab": s.CollabPort = p.Value; break;
                        case "--mumble": s.MumblePort = p.Value; break;
                        case "--discovery": s.DiscoveryPort = p.Value; break;
                        default: throw new ArgumentException("unknown option " + p.Key);
                    }
                s.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ArdiServer: " + e.Message);
                return 1;
            }
            Console.WriteLine("ARDI server '" + s.Site.Text("name") + "' on http://127.0.0.1:" + s.WebPort + "/ (data " + s.DataPort +
                              ", collab " + s.CollabPort + ", discovery " + s.DiscoveryPort + ")");
            // A line "code=value" changes a live value, as the plant would.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) s.Live.SetValue(line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
                }
            }) { IsBackground = true }.Start();
            ManualResetEvent done = new ManualResetEvent(false);
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; done.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (o, e) => done.Set();
            done.WaitOne();
            s.Dispose();
            return 0;
        }
    }
}
