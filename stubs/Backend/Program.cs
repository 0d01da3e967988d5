// Stand-in for the analytics backend: starts it on 127.0.0.1 until Ctrl+C.
using System;
using System.IO;
using System.Threading;

namespace LansaVan.Backend.Stub
{
    /// <summary>
    /// Usage: dotnet run --project stubs/Backend -- PORT OUTPUT_FILE
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: LansaVan.Backend.Stub PORT OUTPUT_FILE");
                return 2;
            }

            var outputPath = Path.GetFullPath(args[1]);
            using (var standIn = new BackendStandIn(AppContext.BaseDirectory, outputPath))
            {
                var url = standIn.Start(port);
                Console.WriteLine($"Backend stand-in listening on {url}, writing requests to {outputPath}");

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }

            return 0;
        }
    }
}
