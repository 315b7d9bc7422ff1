using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.DataService.DbAccess;
using Xunit;

namespace UmbrellaCommon.Tests
{
    /// <summary>
    /// PlatformAccess against the service's own pipe servers, served the way BackgroundService
    /// serves them: commands on "UmbrellaPipe", the database API behind an "rpc" line.
    /// </summary>
    public class PlatformAccessTests : IDisposable
    {
        /// <summary>
        /// A folder per test instance holds its database, and Dispose deletes it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "patest-" + Guid.NewGuid().ToString("N"));
        private readonly BlockingCollection<UmbrellaCommand> _received = new BlockingCollection<UmbrellaCommand>();
        private readonly NamedPipeServerManager _servers;
        private readonly NamedPipeServerRpcManager _serversRpc;
        /// <summary>
        /// Holds the tail of a command split across reads; the next read is prefixed with it.
        /// </summary>
        private string _buffer = string.Empty;

        public PlatformAccessTests()
        {
            Directory.CreateDirectory(_dir);
            _servers = new NamedPipeServerManager(3, (pipeId, bytes) =>
            {
                // Bytes are decoded as UTF-16. DeserializeAll returns the complete commands and
                // the unparsed remainder.
                var (commands, rest) = UmbrellaCommand.DeserializeAll(_buffer + Encoding.Unicode.GetString(bytes));
                _buffer = rest;
                foreach (var command in commands)
                {
                    _received.Add(command);
                }
            });
            _serversRpc = new NamedPipeServerRpcManager(3, async (line, pipe) =>
            {
                // Only a line containing "rpc" turns the pipe over to the database API; other
                // lines get no answer.
                if (line.IndexOf("rpc", StringComparison.Ordinal) != -1)
                {
                    await pipe.ResponseToRpcRequestsAsync(new DbAccessApi());
                }
            });
        }

        public void Dispose()
        {
            // PlatformAccess.Instance is process-wide and outlives this class, so it is disposed
            // before the servers close.
            PlatformAccess.Instance.Dispose();
            _servers.Close();
            _serversRpc.Close();
            // Pooled SQLite connections keep the database file open; clearing them lets the folder
            // be deleted.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public async Task DiscoverSavesAScenarioThroughJsonRpcAndTellsTheService()
        {
            Assert.True(PlatformAccess.Instance.Connect(Path.Combine(_dir, "umbrella.db"), null, false));

            Assert.NotEqual(-1, await PlatformAccess.Instance.DiscoverAsync());

            // The service side must receive UpdateScenario within 10 seconds.
            Assert.True(_received.TryTake(out var sent, 10000));
            Assert.Equal(CommandType.UpdateScenario, sent.Type);
            // Reading back over the rpc pipe must find exactly one Discover scenario, still
            // waiting.
            var scenario = Assert.Single(await PlatformAccess.Instance.GetDeviceActionScenarioAsync());
            Assert.Equal(DeviceActionScenarioData.ActionType.Discover, scenario.ActionTypeMainId);
            Assert.Equal(DeviceActionScenarioData.TaskStatus.Waiting, scenario.Status);
        }
    }
}
