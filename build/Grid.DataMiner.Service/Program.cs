using System;
using System.Configuration;
using System.Threading;

namespace Grid.DataMiner.Service
{
    /// <summary>
    /// Starts the data miner on the database that the ConnectionString setting names (or the first
    /// argument) and stops it on Enter, on Ctrl+C or when the input ends.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var connectionString = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ConnectionString"];
            var service = MinerService.Start(connectionString);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            new System.Threading.Thread(() => { Console.In.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();
            stop.Wait();
            service.Stop();
        }
    }
}
