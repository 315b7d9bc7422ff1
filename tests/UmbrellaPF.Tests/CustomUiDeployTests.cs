using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.PF.Control.Snmp;
using Xunit;
using CustomUi = Umbrella.PF.BusinessLogic.CustomUiDeploy.CustomUiDeploy;

namespace UmbrellaPF.Tests
{
    /// <summary>Custom UI data deployed to the stand-in printer and its write lock, as 010 and 016 call them.</summary>
    [Collection("printer")]
    public class CustomUiDeployTests
    {
        /// <summary>
        /// The lock state is read at this OID: 1 while locked, 0 once unlocked.
        /// </summary>
        private const string LockState = "1.3.6.1.4.1.2435.2.4.3.2435.5.55.3.0";

        /// <summary>
        /// A short timeout and one retransmit keep a failing read from stalling the test.
        /// </summary>
        private static SnmpConfig Config() => new SnmpConfig { ReadCommunity = "public", SnmpPort = 161, Timeout = 500, Retransmits = 1 };

        private static DeviceData Printer() => new DeviceData
        {
            Ip = PrinterFixture.Address,
            Serial = "E00000001",
            DevicePassword = "initpass",
            DeviceMaker = DeviceMaker.Brother,
            CommunicationType = CommunicationType.Network,
            CustomUiSupport = true,
        };

        private static async Task<int> ReadLock()
        {
            using (var client = new SnmpManagerWrapper(Config()))
            {
                var (code, data) = await client.Get(PrinterFixture.Address, LockState);
                // A code of 0 means the Get succeeded, so data holds the lock value.
                Assert.Equal(0, code);
                return (int)data.IntValue;
            }
        }

        [Fact]
        public async Task Deploy_SendsTheDataAndLocksIt_ThenOnlyTheLockPasswordUnlocks()
        {
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 0x52, 0x45, 0x4d, 0x49, 0x58, 0x00, 0x01 });
            try
            {
                var deployed = await CustomUi.SetCustomUiData(null, new[] { Printer() }, file, "lockpass1", false, 5, Config(), CancellationToken.None, bUseNodeName: false);
                Assert.Equal(CallbackResult.Success, deployed[0].Result);
                Assert.Equal(1, await ReadLock());

                // A locked device takes no new data.
                var again = await CustomUi.SetCustomUiData(null, new[] { Printer() }, file, "lockpass1", false, 5, Config(), CancellationToken.None, bUseNodeName: false);
                // While the lock is held, deploying again is refused with WriteLock.
                Assert.Equal(CallbackResult.WriteLock, again[0].Result);

                var wrong = await CustomUi.SetCustomUiDataWriteLock(null, new[] { Printer() }, false, "otherpass", false, Config(), CancellationToken.None, bUseNodeName: false);
                // A password other than the lock password fails, and the lock stays at 1.
                Assert.Equal(CallbackResult.WriteLockFailure, wrong[0].Result);
                Assert.Equal(1, await ReadLock());
            }
            finally
            {
                // This runs in finally so the printer is unlocked even when an assert fails, since
                // other tests in the "printer" collection share it.
                var unlocked = await CustomUi.SetCustomUiDataWriteLock(null, new[] { Printer() }, false, "lockpass1", false, Config(), CancellationToken.None, bUseNodeName: false);
                File.Delete(file);
                Assert.Equal(CallbackResult.Success, unlocked[0].Result);
            }
            Assert.Equal(0, await ReadLock());
        }

        [Fact]
        public async Task Deploy_OfAMissingFileReportsFileNotFound()
        {
            // A path that does not exist is reported per device as FileNotFound, not thrown.
            var results = await CustomUi.SetCustomUiData(null, new[] { Printer() }, Path.Combine(Path.GetTempPath(), "no-such-remix.bin"), "lockpass1", false, 5, Config(), CancellationToken.None, bUseNodeName: false);

            Assert.Equal(CallbackResult.FileNotFound, results[0].Result);
        }
    }
}
