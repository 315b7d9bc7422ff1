/*
 * Dialogs that the settings window uses. The schedule, email and SNMPv3 editors each return a flag
 * paired with the edited value.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.PF.Protocol.Smtp;

namespace Bralenix.Services
{
    public interface IApplicationSettingWindowService
    {
        (bool Result, ConfigurationSchedule schedule) ShowScheduleSettingWindow(
            ConfigurationSchedule scheduleInfo);

        (bool IsSave, string Email) ShowEmailSettingWindow(string email, Func<string, bool> isValidDataAction = null);

        /// <summary>
        /// editIndex defaults to -1, a value no list index can take.
        /// </summary>
        bool CheckDuplicatedItem<T>(List<T> itemsList, T checkedItem, int editIndex = -1);

        void ShowWaitingDialog(Subject<bool> subject = null);

        void ShowCheckMailServerMessage(bool checkResult, string errorMsg);

        string GetCheckMailServerErrorMessage(SmtpWrapperResult result);

        void ShowEulaPpDialog();

        (bool, ConfigurationSectionSNMP) ShowSnmpv3SettingsWindow(ConfigurationSectionSNMP profile);
    }
}
