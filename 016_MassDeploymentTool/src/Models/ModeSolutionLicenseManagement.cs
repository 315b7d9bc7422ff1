/*
 * Implements the solution activation mode, which sends either a license file or a list of license
 * codes to the selected devices and writes results to a folder. The view binds to the reactive
 * properties. PreExecute validates the input and creates the result folder; Execute then opens the
 * progress dialog, which runs SolutionLicenseManagementAsync, and passes the per-profile results
 * to the callback given at construction. License codes flow from LicenseCodes through a blank-free
 * copy into the correctness and filled flags.
 */
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using MassDeploymentTool.Services;
using Umbrella.PF.BusinessLogic.LightSolution;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using System.Threading;
using Umbrella.Common.Deployment;
using Umbrella.Common.Data.ConfigurationControl;
using MassDeploymentTool.Views.Helper;
using System.Threading.Tasks;
using Reactive.Bindings.Extensions;

namespace MassDeploymentTool.Models
{
    public class ModeSolutionLicenseManagement : IMode, IDisposable
    {
        public enum LicenseType
        {
            LicenseFile,
            LicenseCode
        }

        /// <summary>
        /// Property initializers run before this body, so every reactive property wired here
        /// already exists.
        /// </summary>
        public ModeSolutionLicenseManagement(Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted)
        {
            this.OnApplySettingCompleted = OnApplySettingCompleted;

            // Drops null or empty entries. A null list is filtered out entirely, so setting
            // LicenseCodes to null leaves the previous cleaned list in place.
            licenseCodesExceptBlankLine = LicenseCodes
                .Where(codes => codes != null)
                .Select(codes => codes.Where(code => !string.IsNullOrEmpty(code)).ToList())
                .ToReadOnlyReactiveProperty();

            IsLicenseCodeCorrect = _isLicenseCodeCorrect.ToReadOnlyReactiveProperty();

            // Recomputes IsLicenseCodeFilled whenever the cleaned codes or the correctness flag
            // change; it is true only when at least one non-blank code exists and the codes have
            // been judged correct. Because the correctness flag starts true, before any judgement
            // the flag reflects only whether codes are present.
            Observable.Merge(
                licenseCodesExceptBlankLine.Select(_ => true),
                IsLicenseCodeCorrect
            ).Subscribe(_ =>
                IsLicenseCodeFilled.Value =
                licenseCodesExceptBlankLine.Value != null &&
                licenseCodesExceptBlankLine.Value.Any() &&
                IsLicenseCodeCorrect.Value
            );

            JudgeLicenseCodeCommand.Subscribe(_ =>
            {
                if (licenseCodesExceptBlankLine.Value == null)
                {
                    return;
                }

                // All returns true for an empty list, so an empty list counts as correct, while
                // IsLicenseCodeFilled still stays false because it also needs one code.
                _isLicenseCodeCorrect.Value = licenseCodesExceptBlankLine.Value.All(code => AnalyzeCodeData(code));
            });
        }

        public ReactiveProperty<LicenseType> LicenseSelection { get; } = new ReactiveProperty<LicenseType>(LicenseType.LicenseFile);
        public ReactiveProperty<string> LicenseFilePath { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<List<string>> LicenseCodes { get; } = new ReactiveProperty<List<string>>();
        public ReactiveProperty<bool> IsLicenseCodeFilled { get; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// Written only by JudgeLicenseCodeCommand and exposed read-only as IsLicenseCodeCorrect.
        /// </summary>
        private ReactiveProperty<bool> _isLicenseCodeCorrect = new ReactiveProperty<bool>(true);

        private ReactiveProperty<string> _ResultFolderPath = new ReactiveProperty<string>();
        public ReactiveProperty<string> ResultFolderPath => _ResultFolderPath;

        public ReactiveCommand JudgeLicenseCodeCommand { get; } = new ReactiveCommand();

        private ReadOnlyReactiveProperty<List<string>> licenseCodesExceptBlankLine;

        #region IMode Member

        public string ModeName => Properties.Resources.MODE_NAME_ACTIVATE_SOLUTIONS;

        public string CommandName => Properties.Resources.MODE_EXECUTE_BUTTON_ACTIVATE;

        public bool IsTreatSettingFile => false;

        public bool IsTreatSendingFile => false;

        public bool IsTreatDevicePassword => true;

        private Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted;
        public ReadOnlyReactiveProperty<bool> IsLicenseCodeCorrect { get; }
        public string LogFileNamePrefix => "SLM";

        public bool IsSupport(SettingProfile settingProfile)
        {
            if (settingProfile is null)
            {
                throw new ArgumentNullException(nameof(settingProfile));
            }
            // A profile without device data counts as supported; otherwise the device's own
            // solution support flag decides.
            return settingProfile.Profile == null ? true : settingProfile.Profile.Device.LightSolutionSupport;
        }

        /// <summary>
        /// Only the result folder path is needed to enable the command; license input is checked
        /// later in PreExecute.
        /// </summary>
        public bool CanExecute => !string.IsNullOrEmpty(ResultFolderPath.Value);

        public (bool, string) PreExecute(IEnumerable<SettingProfile> profiles)
        {
            var messages = new List<string>();
            switch (LicenseSelection.Value)
            {
                case LicenseType.LicenseFile:
                    if (string.IsNullOrEmpty(LicenseFilePath.Value))
                    {
                        messages.Add(Properties.Resources.FILE_TYPE_LICENSE_FILE);
                    }
                    break;
                case LicenseType.LicenseCode:

                    // Executing the command runs its subscriber synchronously, so the flag read
                    // below reflects the current codes.
                    JudgeLicenseCodeCommand.Execute();

                    if (!IsLicenseCodeFilled.Value)
                    {
                        messages.Add(Properties.Resources.ACTIVATE_SOLUTIONS_LICENSE_CODE);
                    }
                    break;
                default:
                    break;
            }

            // Creating the folder here turns a bad path into a message: a null or empty path makes
            // CreateDirectory throw, and the exception text is added to the list.
            var resultPath = ResultFolderPath.Value;
            try
            {
                if (!System.IO.Directory.Exists(resultPath))
                {
                    System.IO.Directory.CreateDirectory(resultPath);
                }
            } catch (Exception e)
            {
                messages.Add(e.Message);
            }

            // Any collected message fails the check and returns all messages combined by the
            // helper; otherwise the result carries no message.
            if (messages.Count > 0)
            {
                return (false, MassDeploymentTool.Views.Helper.InputErrorMessageHelper.GetMessage(messages));
            }

            return (true, null);
        }

        public (bool, string) Execute(IEnumerable<SettingProfile> profiles)
        {
            // Only profiles with device data that passes IsValidForMdt are sent to the devices,
            // while the dialog still receives every profile.
            var deviceData = profiles.Where(p => p.Profile != null).Select(p => p.Profile.Device).Where(d => d.IsValidForMdt()).ToList();
            var config = ApplicationService.Instance.ConfigurationControl;

            var applyResult = ApplyProgressWindowService.ShowDialog(
                profiles,
                (callbackAction, cancellationToken) => SolutionLicenseManagementAsync(callbackAction, deviceData, config, cancellationToken).ConfigureAwait(true),
                ModeName,
                ProgressMessages.ForActivate,
                isVisibleSettingFileRow: false);

            if (applyResult.IsSuccess)
            {
                OnApplySettingCompleted(applyResult.Value);
            }

            // Returns success whether or not the dialog run succeeded; the results reach the
            // caller only through the callback.
            return (true, null);
        }

        /// <summary>
        /// Reads the product name and version from the attributes of the assembly running this code
        /// to build the solution service, then starts the branch matching LicenseSelection on the
        /// thread pool. With an already cancelled token, Task.Run returns a cancelled task without
        /// running the body. Any other selection returns a completed task and does nothing.
        /// </summary>
        protected virtual Task SolutionLicenseManagementAsync(Action<UmbrellaCallbackResult> callbackAction, List<DeviceData> deviceData, ConfigurationControl config, CancellationToken cancellationToken)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            var applicationName = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyProductAttribute))).Product;
            var applicationVersion = asm.GetName().Version.ToString();
            var lightSolution = new LightSolutionMain(applicationName, applicationVersion);

            switch (LicenseSelection.Value)
            {
                case LicenseType.LicenseFile:
                    return Task.Run(async () =>
                    {
                        await lightSolution.DoLightSolutionActivateWithCodePathAsync(callbackAction, deviceData, LicenseFilePath.Value, config, ResultFolderPath.Value, cancellationToken, true).ConfigureAwait(false);
                    }, cancellationToken);
                case LicenseType.LicenseCode:
                    return Task.Run(async () =>
                    {
                        await lightSolution.DoLightSolutionActivateWithCodeListAsync(callbackAction, deviceData, licenseCodesExceptBlankLine.Value, config, ResultFolderPath.Value, cancellationToken, true).ConfigureAwait(false);
                    }, cancellationToken);
                default:
                    return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Validation of license code
        /// </summary>
        private static bool AnalyzeCodeData(string strCode)
        {
            // Accepts exactly 20 digits, or five groups of four digits joined by hyphens:
            // 12345678901234567890 and 1234-5678-9012-3456-7890 pass, while 1234-5678 fails.
            return Regex.Match(strCode, @"^[0-9]{20}$|^[0-9]{4}-[0-9]{4}-[0-9]{4}-[0-9]{4}-[0-9]{4}$").Success;
        }

        #endregion

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Disposes the reactive properties and the command on the first call only; later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    LicenseSelection.Dispose();
                    LicenseFilePath.Dispose();
                    LicenseCodes.Dispose();
                    IsLicenseCodeFilled.Dispose();
                    _isLicenseCodeCorrect.Dispose();
                    JudgeLicenseCodeCommand.Dispose();
                    licenseCodesExceptBlankLine?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
