using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LocalService.Tests
{
    /// <summary>
    /// Starts the stand-ins once for all tests, at the 127.0.0.1 addresses in Config.
    /// </summary>
    public static class StandIns
    {
        private static readonly object _gate = new object();
        private static bool _started;

        /// <summary>Log file the POS client stand-in appends to.</summary>
        public static string PosClientLog { get; } = Path.Combine(Path.GetTempPath(), $"posclient-{Guid.NewGuid():N}.log");

        public static void EnsureStarted()
        {
            lock (_gate)
            {
                if (_started)
                {
                    return;
                }
                PosClient.Program.Start(Config.PosClientAddress, PosClientLog);
                CloudServer.Program.StartAsync(Config.CloudBaseAddress, Config.MqttPort).GetAwaiter().GetResult();
                _started = true;
            }
        }

        /// <summary>
        /// Bodies of POS client log lines of this kind that match, waiting up to 5 s for count of them.
        /// </summary>
        public static async Task<List<string>> PosLogAsync(string kind, Func<string, bool> match, int count)
        {
            var bodies = new List<string>();
            for (var i = 0; i < 50 && bodies.Count < count; i++)
            {
                await Task.Delay(100);
                bodies = (File.Exists(PosClientLog) ? File.ReadAllLines(PosClientLog) : new string[0])
                    .Where(x => x.StartsWith(kind + "\t")).Select(x => x.Substring(kind.Length + 1)).Where(match).ToList();
            }
            return bodies;
        }
    }
}
