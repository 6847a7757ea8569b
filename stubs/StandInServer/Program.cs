// Stand-in for the base platform, the PersonDisk service and the resource file server of the real product,
// for tests and local runs. This file is the command line:
//   StandInServer.exe --port 8090 [--folder DIR] [--users "u1:1:User One,u2:2:Li Si"] [--capacity BYTES]
using System;
using System.IO;
using System.Threading;

namespace StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8090;
            long capacity = 10737418240L;
            string folder = null, users = "u1:1:User One";
            try
            {
                for (int i = 0; i < args.Length; i += 2)
                {
                    if (Array.IndexOf(new[] { "--port", "--folder", "--users", "--capacity" }, args[i]) < 0) throw new ArgumentException("unknown option " + args[i]);
                    if (i + 1 >= args.Length) throw new ArgumentException("missing value for " + args[i]);
                    string v = args[i + 1];
                    if (args[i] == "--port") port = int.Parse(v);
                    else if (args[i] == "--folder") folder = v;
                    else if (args[i] == "--users") users = v;
                    else capacity = long.Parse(v);
                }
                if (port == 0) port = StandInServer.FreePort();
                if (folder == null) folder = Path.Combine(Path.GetTempPath(), "StandInServer-" + Guid.NewGuid().ToString("N"));
                var server = new StandInServer(port, folder, users, capacity);
                server.Start();
                Console.WriteLine("Server address (type it into the settings window): " + server.BaseAddress);
                Console.WriteLine("Files are kept in: " + Path.GetFullPath(folder));
                Console.Out.Flush();
                Thread.Sleep(Timeout.Infinite);
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("StandInServer: " + e.Message);
                Console.Error.WriteLine("usage: StandInServer.exe --port 8090 [--folder DIR] [--users \"u1:1:User One,u2:2:Li Si\"] [--capacity BYTES]");
                return 2;
            }
        }
    }
}
