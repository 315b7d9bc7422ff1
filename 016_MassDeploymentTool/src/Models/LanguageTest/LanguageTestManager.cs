using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MassDeploymentTool.Models.LanguageTest.Modes;
using MassDeploymentTool.Properties;
using MassDeploymentTool.Services;
using MassDeploymentTool.ViewModels;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;

namespace MassDeploymentTool.Models.LanguageTest
{
    /// <summary>
    /// The language test run with the /LangTest switch: every mode reports made-up results, the
    /// device list is filled with sample rows and the dialogs are shown once, so that each text
    /// can be checked on screen without printers.
    /// </summary>
    internal class LanguageTestManager
    {
        private static readonly IModeLanguageTestHelper[] Helpers =
        {
            new ModeSendFilesLanguageTestHelper(),
            new ModeBackupSettingFilesLanguageTestHelper(),
            new ModeSolutionLicenseManagementLanguageTestHelper(),
            new ModePasswordSettingsLanguageTestHelper(),
            new ModeCryptPjlActivationLanguageTestHelper(),
            new ModeCustomUiDeploymentLanguageTestHelper(),
            new ModeCustomUiLockUnlockLanguageTestHelper(),
        };

        public static bool IsTestMode() => CommandLineInterface.Get().Contains(CommandLineOperationType.LanguageTest);

        /// <summary>
        /// Null outside the language test, so the mode does its real work.
        /// </summary>
        public Func<Action<UmbrellaCallbackResult>, IEnumerable<DeviceData>, Task> GetTestFuncForPerModeIfNeed(string modeName)
            => IsTestMode() ? Helpers.FirstOrDefault(h => h.ModeName == modeName)?.CreateTestFunc() : null;

        public static void DoDialogTest()
        {
            new AboutWindowService().ShowDialog();
            new LicenseWindowService().ShowDialog();
            ErrorWindowManager.ShowError(Resources.ERROR_UNEXPECTED);
        }

        public static IEnumerable<SettingProfileDispObj> CreateSettingProfileDispObjs(IEnumerable<IMode> modeList)
            => SettingProfileDispObjForTestCreator.CreateObjects(modeList);
    }
}
