/*
 * Backs the application settings window. It deep-copies the current configuration and hands that
 * copy's sections to the device-search, network and BRAdmin-dependency child view models. The
 * solution provider ID is also bound to the copy. OK checks every child for errors, checks and
 * stores the ID, records the next BRAdmin dependency, saves the user settings and the rebuilt
 * configuration, then swaps the copy in as the live configuration and may restart the application.
 * Cancel only calls the service, so the live configuration keeps its old values because every edit
 * went to the copy.
 */
using Livet;
using MassDeploymentTool.Models;
using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using MassDeploymentTool.ViewModels.AddDevice.DeviceSearchSetting;
using MassDeploymentTool.Views.Helper;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using UmbrellaUIModules.ApplicationSettings.Models;
using UmbrellaUIModules.ApplicationSettings.ViewModels;
using UmbrellaUIModules.Common.Services;
using UmbrellaUIModules.ViewModels;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Util;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// アプリケーション設定ウィンドウのViewModel。
	/// </summary>
	public class ApplicationSettingsWindowViewModel : ViewModel
	{
		public bool IsNowBRAdminDependency { get; }
		public bool IsNowBRAdminServiceActive { get; }
		public ReactiveCommand OKCommand { get; } = new ReactiveCommand();
		public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
		public bool IsSolutionProviderIDSettingEnabled { get; }
		public DeviceSearchSettingWindowViewModel DeviceSearchSettingVM { get;  }
		public NetworkSettingsViewModel NetworkSettingsVM { get; }
		public BraleNixDependencySettingViewModel BRAdminDependencySettingVM { get; }
		public ReactiveProperty<string> SolutionProviderId { get; }
		public InformationUserControlViewModel InformationVM { get; }
		public ReactiveProperty<bool> IsFocusSolutionProviderIdSetting { get; }


		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public ApplicationSettingsWindowViewModel(ApplicationSettingsWindowService service, bool isFocusSolutionProviderIdSetting)
		{
			if (service == null) { throw new ArgumentNullException(nameof(service)); }

			IsFocusSolutionProviderIdSetting = new ReactiveProperty<bool>(isFocusSolutionProviderIdSetting);

			// The child view models edit this copy, not
			// ApplicationService.Instance.ConfigurationControl. The live object is replaced only
			// when OK succeeds.
			var settings = Umbrella.Common.Util.DeepCopyUtil.DeepCopyTo(ApplicationService.Instance.ConfigurationControl);
			new DeviceSearchSettingsSaveAndLoader();

			IsNowBRAdminDependency = Settings.Default.IsNowBRAdminDependency;

			IsNowBRAdminServiceActive = ApplicationService.Instance.IsBrAdminServiceActive;

			// This reads the live configuration, not the copy, so the ID field's enabled state
			// follows the mode in force when the window opens.
			ConfigurationSectionOperationMode sectionOperationMode = ApplicationService.Instance.ConfigurationControl.SectionOperationMode;
			IsSolutionProviderIDSettingEnabled = sectionOperationMode.AdvancedModeEnable;

			// 「機器検索」タブ内の設定画面VMを作成する。
			DeviceSearchSettingVM = new DeviceSearchSettingWindowViewModel(
				settings.SectionDeviceTarget,
				settings.SectionDeviceTargetIpRanges,
				!IsNowBRAdminDependency,
				settings.SectionSnmp.Timeout);

			// 「通信」タブ内の設定画面VMを作成する。
			NetworkSettingsVM = new NetworkSettingsViewModel(
				service.CreateSnmpV3SettingsWindowService(),
				settings.SectionSnmp,
				settings.SectionProxy,
				!IsNowBRAdminDependency,
				true);

			// 「BRAdmin依存設定」タブ内の設定画面VMを作成する。
			BRAdminDependencySettingVM = new BraleNixDependencySettingViewModel(Settings.Default.IsNextBRAdminDependency.GetValueOrDefault(), false);

			SolutionProviderId = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(
				settings?.SectionSolution,
				p => p.SolutionProviderId);

			InformationVM = new InformationUserControlViewModel();

			OKCommand.Subscribe(_ =>
			{
				if (!CheckValidSettings(service)) { return; }

				// res is null when advanced mode is off. The check below stops only on false, so
				// the save then goes on. For example, with advanced mode off, whatever text is in
				// the ID box never blocks OK.
				var (res, errMessage) = CheckAndSetSolutionID(ref settings, SolutionProviderId.Value);

				if (res == false)
				{
					service.ShowMessageBox(errMessage);
					return;
				}

				var isChangingBRAdminDependency = false;

				// The next dependency is recorded only while the BRAdmin service is active. The
				// stored value is nullable, so a stored null compared with a chosen false counts
				// as a change and leads to a restart.
				if (IsNowBRAdminServiceActive)
				{
					var next = BRAdminDependencySettingVM.IsBraleNixDependency.Value;
					if (Settings.Default.IsNextBRAdminDependency != next) { isChangingBRAdminDependency = true; }
					Settings.Default.IsNextBRAdminDependency = next;
				}

				// User settings are saved first. Then the children's sections are written back
				// into the copy before it is persisted, so the file holds the values shown in the
				// tabs.
				SaveProperties();

				(settings.SectionDeviceTarget, settings.SectionDeviceTargetIpRanges)
					= DeviceSearchSettingVM.GetSettings();
				(settings.SectionSnmp, settings.SectionProxy) = NetworkSettingsVM.GetSettings();

				new ConfigurationControlSaveAndLoader().Save(settings);

				// The copy is published only after it has been written, so the in-memory
				// configuration matches what was just saved.
				ApplicationService.Instance.ConfigurationControl = settings;

				// 設定を確定する。
				service.OKExecute();

				// BRAdmin依存設定が変更された場合、アプリケーションを再起動する。
				if (isChangingBRAdminDependency) { App.Restart(); }
			});

			CancelCommand.Subscribe(_ => service.CancelExecute());
		}

        /// <summary>
        /// OKのボタンを押して、IDが検証なしのIDだった場合、エラーメッセージが表示されて、保存はできません。
        /// </summary>
        private static (bool? isValid, string errorMessage) CheckAndSetSolutionID(ref ConfigurationControl configurationControl, string solutionID)
        {
            // Returns null, not false, when the operation mode section is missing or advanced mode
            // is off. The caller then treats the ID as not applicable rather than invalid.
            if (configurationControl?.SectionOperationMode?.AdvancedModeEnable != true)
            {
                return (null, string.Empty);
            }

            // A missing solution section is created on the copy so that CheckAndSet has an object
            // to write into.
            if (configurationControl.SectionSolution == null)
            {
                configurationControl.SectionSolution = new ConfigurationSectionSolution();
            }

            var result = ConfigurationPropertySetHelper.CheckAndSet(
                configurationControl.SectionSolution,
                s => s.SolutionProviderId,
                solutionID);

            var warningSolutionID = Resources.PROPERTY_SOLUTION_PROVIDER_ID;
            // A CheckAndSet result of 0 means the ID was accepted. Any other value yields false
            // and an input error message built for the solution provider ID property.
            return result == 0 ? (true, string.Empty) : (false, InputErrorMessageHelper.GetMessage(warningSolutionID));
        }

        private bool CheckValidSettings(ApplicationSettingsWindowService service)
		{
			// Only entries of type Error block the save; other error types pass. The message
			// starts with the generic text plus a line break, and each entry adds another break.
			// So errors A and B produce the header, a blank line, then "A: message" and "B:
			// message" on their own lines.
			var errorTypes = SettingErrorCheckHelpr.GetChildErrorTypes(this);

			if (errorTypes.Any(e => e.ErrorType == SettingErrorErrorType.Error))
			{
				var summaryMessages
					= errorTypes
						.Where(e => e.ErrorType == SettingErrorErrorType.Error)
						.Aggregate(
							Resources.GENERIC_ERROR_MESSAGE + Environment.NewLine,
							(p, q) => p + Environment.NewLine + q.SettingName + ": " + q.ErrorMessage);

				service.ShowMessageBox(
					message: summaryMessages,
					messageType: MessageType.Error);

				return false;
			}

			return true;
		}

		/// <summary>
		/// アプリケーション設定を保存する。
		/// </summary>
		private static void SaveProperties()
		{
			Settings.Default.Save();
		}
	}
}
