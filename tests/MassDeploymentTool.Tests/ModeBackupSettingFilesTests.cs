using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MassDeploymentTool.Models;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using UmbrellaPF.Tests;
using Xunit;

namespace MassDeploymentTool.Tests
{
    /// <summary>The backup mode: its work against the stand-in printer, and when it may run.</summary>
    [Collection("printer")]
    public class ModeBackupSettingFilesTests
    {
        /// <summary>The mode as the progress window runs it, without the window.</summary>
        private class Mode : ModeBackupSettingFiles
        {
            /// <summary>
            /// Progress reports are dropped. Results arrive through the callback given to Backup.
            /// </summary>
            public Mode() : base(_ => { })
            {
            }

            public Task Backup(Action<UmbrellaCallbackResult> callback, IEnumerable<DeviceData> devices, ConfigurationControl config,
                List<DeployData.RetrieveItem> items) => BackupAsync(callback, devices, config, items, CancellationToken.None);
        }

        [Fact]
        public async Task Backup_WritesEachDevicesSettingsIntoTheFolder()
        {
            // A fresh folder for each run, so the single-file check counts only this run's output.
            var folder = Path.Combine(Path.GetTempPath(), "mdt-backup-" + Guid.NewGuid().ToString("N"));
            var mode = new Mode();
            mode.SaveDirectoryPath.Value = folder;
            // PreExecute has to accept the folder first, as the window requires. Item1 is the pass
            // flag.
            Assert.True(mode.PreExecute(Enumerable.Empty<Umbrella.PF.Control.Deploy.SettingProfile>()).Item1);
            var config = new ConfigurationControl();
            // The device is reached by its address, not by a node name.
            config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename = false;
            var device = new DeviceData
            {
                MachineId = "mdt-backup",
                CommunicationType = CommunicationType.Network,
                Ip = PrinterFixture.Address,
                Serial = "E00000001",
                DevicePassword = "initpass",
            };
            var results = new ConcurrentQueue<UmbrellaCallbackResult>();

            await mode.Backup(results.Enqueue, new[] { device }, config, new List<DeployData.RetrieveItem> { DeployData.RetrieveItem.General });

            // Only the final callback for this machine decides the outcome.
            Assert.Equal(CallbackResult.Success, results.Last(r => r.MachineId == device.MachineId).Result);
            Assert.Single(Directory.GetFiles(folder));
        }

        [Fact]
        public void CanExecute_NeedsAFolderAndOneItemWhenItemsAreChosen()
        {
            var mode = new Mode();
            // There is no folder yet, so the mode cannot run.
            Assert.False(mode.CanExecute);

            mode.SaveDirectoryPath.Value = Path.GetTempPath();
            Assert.True(mode.CanExecute);

            // With item selection switched on, clearing every item blocks the run again, and one
            // selected item is enough to allow it.
            mode.EnabledSelectSettings.Value = true;
            foreach (var selection in mode.Selections)
            {
                selection.IsSelected.Value = false;
            }

            Assert.False(mode.CanExecute);
            mode.Selections.First().IsSelected.Value = true;
            Assert.True(mode.CanExecute);
        }
    }
}
