using Common;
using System;
using System.IO;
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
    }
}
