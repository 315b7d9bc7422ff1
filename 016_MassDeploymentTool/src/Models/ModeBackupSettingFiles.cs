using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Deploy;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// The backup mode: the setting files of the selected devices are retrieved into
    /// SaveDirectoryPath, either whole or only the selected items.
    /// </summary>
    public class ModeBackupSettingFiles : IMode
    {
        /// <summary>
        /// The items the user may pick, one per retrieve item: message_id is the resource key of
        /// its label, json_path the item's name.
        /// </summary>
        private const string BackupItemsResourceName = "MassDeploymentTool.BackupItems.json";

        private readonly Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted;

        public ModeBackupSettingFiles(Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted)
        {
            this.OnApplySettingCompleted = OnApplySettingCompleted;

            // If the resource name no longer matches, GetManifestResourceStream returns null and
            // the StreamReader throws, so the mode cannot be built.
            using (var stream = typeof(ModeBackupSettingFiles).Assembly.GetManifestResourceStream(BackupItemsResourceName))
            using (var reader = new StreamReader(stream))
            {
                foreach (var item in FilterSettingsManager.CreateFilterSettings(reader.ReadToEnd()).Children)
                {
                    // Every item starts selected, so turning on EnabledSelectSettings keeps all
                    // items until some are cleared.
                    Selections.Add(new IndividualItemSelection(item, true));
                }
            }
        }

        public ReactiveProperty<string> SaveDirectoryPath { get; } = new ReactiveProperty<string>();

        /// <summary>
        /// False backs up all items; true only those selected.
        /// </summary>
        public ReactiveProperty<bool> EnabledSelectSettings { get; } = new ReactiveProperty<bool>(false);

        public ReactiveProperty<bool> ExcludeDeviceSpecificSettings { get; } = new ReactiveProperty<bool>(false);

        public ObservableCollection<IndividualItemSelection> Selections { get; } = new ObservableCollection<IndividualItemSelection>();

        public string ModeName => Resources.MODE_NAME_BACKUP;

        public string CommandName => Resources.MODE_EXECUTE_BUTTON_BACKUP;

        public bool IsTreatSettingFile => false;

        public bool IsTreatSendingFile => false;

        public bool IsTreatDevicePassword => true;

        public string LogFileNamePrefix => "Backup";

        /// <summary>
        /// With selection on, at least one item must be ticked. An empty list would not mean "all",
        /// since only a null list does.
        /// </summary>
        public bool CanExecute => !string.IsNullOrEmpty(SaveDirectoryPath.Value)
            && (!EnabledSelectSettings.Value || Selections.Any(s => s.IsSelected.Value));

        /// <summary>
        /// Every device is offered; one that cannot give its settings reports so in its result.
        /// </summary>
        public bool IsSupport(SettingProfile settingProfile)
        {
            if (settingProfile == null)
            {
                throw new ArgumentNullException(nameof(settingProfile));
            }

            return true;
        }

        /// <summary>
        /// The save folder must exist, or be made here.
        /// </summary>
        public (bool, string) PreExecute(IEnumerable<SettingProfile> profiles)
        {
            try
            {
                // CreateDirectory also makes missing parent folders and does nothing for a folder
                // that exists. An empty or bad path throws and comes back as the input error.
                Directory.CreateDirectory(SaveDirectoryPath.Value);
            }
            catch (Exception e)
            {
                return (false, MassDeploymentTool.Views.Helper.InputErrorMessageHelper.GetMessage(e.Message));
            }

            return (true, null);
        }

        public (bool, string) Execute(IEnumerable<SettingProfile> profiles)
        {
            // Rows without device data and devices failing IsValidForMdt are not backed up, though
            // every row still goes to the progress window.
            var devices = profiles.Where(p => p.Profile != null).Select(p => p.Profile.Device).Where(d => d.IsValidForMdt()).ToList();
            var config = ApplicationService.Instance.ConfigurationControl;
            // Null stands for all items.
            List<DeployData.RetrieveItem> items = EnabledSelectSettings.Value
                ? Selections.Where(s => s.IsSelected.Value)
                    .Select(s => (DeployData.RetrieveItem)Enum.Parse(typeof(DeployData.RetrieveItem), s.FilterSetting.JsonPath)).ToList()
                : null;

            var result = ApplyProgressWindowService.ShowDialog(
                profiles,
                (callbackAction, cancellationToken) => BackupAsync(callbackAction, devices, config, items, cancellationToken).ConfigureAwait(true),
                ModeName,
                ProgressMessages.ForBackup,
                false,
                SaveDirectoryPath.Value);
            if (result.IsSuccess)
            {
                OnApplySettingCompleted(result.Value);
            }

            // The outcome is not passed back: a dialog that does not succeed only skips
            // OnApplySettingCompleted.
            return (true, null);
        }

        /// <summary>
        /// Retrieves each device's setting file into SaveDirectoryPath through 002's deploy,
        /// without its device-specific settings when so chosen.
        /// </summary>
        protected virtual Task BackupAsync(Action<UmbrellaCallbackResult> callbackAction, IEnumerable<DeviceData> devices,
            ConfigurationControl config, List<DeployData.RetrieveItem> items, CancellationToken cancellationToken)
        {
            // The options and folder are read here, on the calling thread, so changing them while
            // the task runs does not affect it.
            var deviceSpecificSettings = ExcludeDeviceSpecificSettings.Value
                ? new Deploy.DeviceSpecificSettings(AppInfo.DeviceSpecificSettingsFilePath)
                : null;
            var outputFolder = SaveDirectoryPath.Value;
            // If the token is cancelled before the task starts, the body never runs and no device
            // gets a result.
            return Task.Run(async () =>
            {
                await new Deploy().RetrieveAsync(
                    r => callbackAction(r.Item1),
                    devices.ToList(),
                    DeviceRetrieveProfile.OutputFileInfo.DestinationType.DirectoryPath,
                    outputFolder,
                    config,
                    cancellationToken,
                    config.SectionDeviceTarget.TargetNetworkDestinationAddressUseNodename,
                    items,
                    null,
                    false,
                    null,
                    deviceSpecificSettings).ConfigureAwait(false);
            }, cancellationToken);
        }
    }
}
