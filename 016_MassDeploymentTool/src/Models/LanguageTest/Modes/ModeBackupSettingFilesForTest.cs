/*
 * Replaces the backup step of the backup-settings mode with an injected function, so the mode's
 * result handling can run against canned per-device results; the completion handler goes to the
 * base unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal class ModeBackupSettingFilesForTest : ModeBackupSettingFiles
    {
        public ModeBackupSettingFilesForTest(
            Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted,
            Func<Action<UmbrellaCallbackResult>, IEnumerable<DeviceData>, Task> languageTestFunction)
            : base(OnApplySettingCompleted)
        {
            LanguageTestFunction = languageTestFunction;
        }

        /// <summary>
        /// Set only in the constructor, typically from CreateTestFunc.
        /// </summary>
        private Func<Action<UmbrellaCallbackResult>, IEnumerable<DeviceData>, Task> LanguageTestFunction { get; }

        /// <summary>
        /// Config, retrieve items and cancellation token are ignored; the returned task is the
        /// injected function's task, so completion and exceptions come from it.
        /// </summary>
        protected override Task BackupAsync(Action<UmbrellaCallbackResult> callbackAction, IEnumerable<DeviceData> devices,
            ConfigurationControl config, List<Umbrella.Common.Data.Deploy.DeployData.RetrieveItem> items, CancellationToken cancellationToken)
        {
            return LanguageTestFunction(r => callbackAction(r), devices);
        }
    }
}
