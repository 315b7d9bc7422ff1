using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Result;
using Umbrella.PF.BusinessLogic.Password;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>The administrator password through PasswordManage, as 010 and 016 call it, against the stand-in printer.</summary>
    [Collection("printer")]
    public class PasswordTests
    {
        /// <summary>
        /// Returns a new device each call, so no call sees changes one check made to another's
        /// device.
        /// </summary>
        private static List<DeviceData> Printer()
        {
            var device = new DeviceData
            {
                MachineId = "password-test",
                Ip = PrinterFixture.Address,
                Serial = "E00000001",
                DeviceMaker = DeviceMaker.Brother,
                CommunicationType = CommunicationType.Net,
            };
            device.PhoenixCapability.MibSet = PhoenixCapability.CapabilityStatus.Supported;
            device.PhoenixCapability.Pjl = PhoenixCapability.CapabilityStatus.Supported;
            return new List<DeviceData> { device };
        }

        [Fact]
        public async Task ChangedPassword_IsThenRequired_AndTheOldOneRefused()
        {
            var config = new ConfigurationControl();
            var called = new List<CallbackResult>();
            var changed = await PasswordManage.ChangePasswordAsync(r => called.Add(r.Result), Printer(), "initpass", "N3w-pass", config, CancellationToken.None, false);
            try
            {
                Assert.Equal(CallbackResult.Success, changed[0].Result);
                // The callback sees exactly Proceeding and then Success, in that order, and
                // nothing else.
                Assert.Equal(new[] { CallbackResult.Proceeding, CallbackResult.Success }, called.ToArray());
                Assert.Equal(CallbackResult.PasswordNotMatched, (await PasswordManage.CheckPasswordAsync(Printer(), config, "initpass", false))[0].Result);
                Assert.Equal(CallbackResult.Success, (await PasswordManage.CheckPasswordAsync(Printer(), config, "N3w-pass", false))[0].Result);
            }
            finally
            {
                // Sets "initpass" back, because the other tests in the "printer" collection log in
                // with it; no callback is needed here.
                await PasswordManage.ChangePasswordAsync(null, Printer(), "N3w-pass", "initpass", config, CancellationToken.None, false);
            }
        }

        [Fact]
        public async Task WrongCurrentPassword_LeavesThePasswordUnchanged()
        {
            var config = new ConfigurationControl();

            var changed = await PasswordManage.ChangePasswordAsync(null, Printer(), "wrong", "N3w-pass", config, CancellationToken.None, false);

            Assert.NotEqual(CallbackResult.Success, changed[0].Result);
            // The old password still passes, so the failed change left the printer's password as
            // it was.
            Assert.Equal(CallbackResult.Success, (await PasswordManage.CheckPasswordAsync(Printer(), config, "initpass", false))[0].Result);
        }
    }
}
