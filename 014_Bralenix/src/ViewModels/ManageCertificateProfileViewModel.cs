/*
 * Lets a user edit one certificate profile and hands it back only after validation passes. Values
 * from the incoming ManageCertificateProfile are copied into reactive properties, and
 * McScheduleParser turns its schedule into a frequency, a weekday index and a start time. Pressing
 * OK may start a read check on a certificate path and show a waiting dialog. The answer comes back
 * on DbModule.Current.CanReadSubject, whose handler validates and then closes the window, shows an
 * error, or starts the check for the second path. CaFilePathCheckResult, OnePathLeftToCheck and
 * IsAccept carry state between the OK handler and that subscription, and callers read the outcome
 * through GetSettings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using Reactive.Bindings;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.DeviceActionScenario;
using static Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// Edit dialog for one certificate profile. Shown in a window, a positive read check shows a
    /// waiting dialog and the result arrives later through the database module's CanReadSubject;
    /// list rows built without a window never run OK.
    /// </summary>
    public class ManageCertificateProfileViewModel : Livet.ViewModel
    {
        /// <summary>
        /// Order runs Sunday to Saturday so a selected index equals the matching System.DayOfWeek
        /// value; for example, index 3 (Wed) becomes DayOfWeek.Wednesday in ToDmsProfileWeek.
        /// </summary>
        private Reactive.Bindings.ReactiveCollection<string> _weekdayList = new ReactiveCollection<string>
        {
            @Properties.Resources.Common_Text_Weekday_Sun,
            @Properties.Resources.Common_Text_Weekday_Mon,
            @Properties.Resources.Common_Text_Weekday_Tue,
            @Properties.Resources.Common_Text_Weekday_Wed,
            @Properties.Resources.Common_Text_Weekday_Thu,
            @Properties.Resources.Common_Text_Weekday_Fri,
            @Properties.Resources.Common_Text_Weekday_Sat,
        };

        /// <summary>
        /// Names the profile name must not equal; null turns off the duplicate test in
        /// CheckSetting.
        /// </summary>
        private readonly List<string> _existProfileNameList;
        /// <summary>
        /// False while a CA read check started by OK is pending, which keeps that same press from
        /// also checking the device file; each OK press and each passing read result set it back to
        /// true.
        /// </summary>
        public bool CaFilePathCheckResult = true;
        /// <summary>
        /// True when the next passing read result may accept and close; false when both paths are
        /// set and the device file still has to be checked after the CA result.
        /// </summary>
        public bool OnePathLeftToCheck = true;

        public Reactive.Bindings.ReactiveProperty<string> Id { get; set; }
        public Reactive.Bindings.ReactiveProperty<string> ProfileName { get; set; }
        public Reactive.Bindings.ReactiveProperty<string> DevicePassword { get; set; }
        public Reactive.Bindings.ReactiveProperty<string> CaCertificateFilePath { get; set; }
        public Reactive.Bindings.ReactiveProperty<string> DeviceCertificateFilePath { get; set; }
        public Reactive.Bindings.ReactiveProperty<string> DeviceCertificatePassword { get; set; }
        public Reactive.Bindings.ReactiveProperty<int> DaysRemaining { get; set; }
        public Reactive.Bindings.ReactiveProperty<Umbrella.Common.Data.DeviceActionScenario.FrequencyType> SpecificTime { get; set; }
        /// <summary>
        /// Index into WeekdayList, 0 for Sunday to 6 for Saturday, loaded from
        /// ScheduleParameter.Week.
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<int> Weekday { get; set; }
        public Reactive.Bindings.ReactiveProperty<DateTime> TimeStamp { get; set; }
        /// <summary>
        /// Subscription to CanReadSubject; stays null when no window is passed, and is disposed on
        /// window close or on accept.
        /// </summary>
        public IDisposable CanRead { get; set; } = null;
        /// <summary>
        /// Handed to each waiting dialog; the CanReadSubject handler pushes true on it first for
        /// every result.
        /// </summary>
        private Subject<bool> CloseSubject { get; } = new Subject<bool>();
        public long? ManageCertificateId { get; }

        public Reactive.Bindings.ReactiveCollection<string> WeekdayList => _weekdayList;

        public Reactive.Bindings.ReactiveCommand OkCommand { get; } = new ReactiveCommand();
        public Reactive.Bindings.ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public Reactive.Bindings.ReactiveCommand SelectCaCertificateFileCommand { get; } = new ReactiveCommand();
        public Reactive.Bindings.ReactiveCommand SelectDeviceCertificateFileCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// Set true only after validation passes; GetSettings returns it as its flag, so Cancel or
        /// closing the window reports false.
        /// </summary>
        private bool IsAccept { get; set; }
        /// <summary>
        /// Copied from the profile, never edited here, and written back unchanged by GetSettings.
        /// </summary>
        public bool IsActive { get; }
   
        /// <summary>
        /// The profile must be non-null because its members are read at once; the other arguments
        /// are optional and each use of them is null-guarded.
        /// </summary>
        public ManageCertificateProfileViewModel(ManageCertificateProfile profile, List<string> profileNameList = null, Action<string> showMessage = null, Window window = null)
        {
            _existProfileNameList = profileNameList;
            this.ManageCertificateId = profile.ManageCertificateId;
            Id = new Reactive.Bindings.ReactiveProperty<string>(profile.ProfileId);
            ProfileName = new Reactive.Bindings.ReactiveProperty<string>(profile.Name);
            DevicePassword =
                new Reactive.Bindings.ReactiveProperty<string>(profile.DevicePassword);
                IsActive = profile.Active;
            CaCertificateFilePath =
                new Reactive.Bindings.ReactiveProperty<string>(profile.CaCertificateFile);
            DeviceCertificateFilePath =
                new Reactive.Bindings.ReactiveProperty<string>(profile.DeviceCertificateFile);

            DeviceCertificatePassword =
                new Reactive.Bindings.ReactiveProperty<string>(profile.DeviceCertificatePassword);

            DaysRemaining =
                new Reactive.Bindings.ReactiveProperty<int>(profile.DaysRemaining);

            // SpecificTime
            SpecificTime = new Reactive.Bindings.ReactiveProperty<Umbrella.Common.Data.DeviceActionScenario.FrequencyType>(
                profile.ToProfileVmFrequency());

            Weekday = new Reactive.Bindings.ReactiveProperty<int>(
               profile.ToProfileVmWeekday());

            TimeStamp = new Reactive.Bindings.ReactiveProperty<DateTime>(
                profile.ToProfileVmTimeStamp());

            if (window != null)
            {
                // Disposing here means CanReadSubject results that arrive after the window is gone
                // are not handled.
                window.Closed += (s, e) =>
                {
                    CanRead?.Dispose();
                };
            }

            // At most one read check runs per press: the CA file first, otherwise the device file.
            // A check that returns false ends the press silently. With both paths set,
            // OnePathLeftToCheck is false, so the handler checks the device file before closing.
            this.OkCommand.Subscribe(a =>
            {
                CaFilePathCheckResult = true;
                OnePathLeftToCheck = true;

                if (!string.IsNullOrEmpty(CaCertificateFilePath.Value) && !string.IsNullOrEmpty(DeviceCertificateFilePath.Value))
                {
                    OnePathLeftToCheck = false;
                }

                if (!string.IsNullOrEmpty(CaCertificateFilePath.Value))
                {
                    if (Models.FileUtils.CheckReadPermissionScenario(CaCertificateFilePath.Value, DeviceActionScenarioData.ActionType.AutoProvisioning_ConfigurationFilesImport_Bradas))
                    {
                        CaFilePathCheckResult = false;
                        // Invoke runs the dialog call on the UI thread and waits for it before the
                        // handler goes on.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            new Services.MainWindowService().ShowWaitingDialog(CloseSubject, true);
                        });
                    }
                    else return;
                }

                if (!string.IsNullOrEmpty(DeviceCertificateFilePath.Value) && CaFilePathCheckResult)
                {
                    if (Models.FileUtils.CheckReadPermissionScenario(DeviceCertificateFilePath.Value, DeviceActionScenarioData.ActionType.AutoProvisioning_ConfigurationFilesImport_Bradas))
                    {
                        // Keeps OnePathLeftToCheck true so the single result for the device file
                        // can accept and close.
                        OnePathLeftToCheck = true;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            new Services.MainWindowService().ShowWaitingDialog(CloseSubject, true);
                        });
                    }
                    else return;
                }

                // Validation runs synchronously here only when neither path is set; otherwise it
                // happens in the CanReadSubject handler once a read result arrives.
                if (string.IsNullOrEmpty(CaCertificateFilePath.Value) && string.IsNullOrEmpty(DeviceCertificateFilePath.Value))
                {
                    var checkResult = CheckSetting();
                    if (!checkResult.Result)
                    {
                        showMessage?.Invoke(checkResult.message);
                        return;
                    }

                    IsAccept = true;
                    window?.Close();
                }
            });

            // Closing without setting IsAccept leaves GetSettings reporting false.
            this.CancelCommand.Subscribe(_ =>
            {
                window?.Close();
            });

            // The current path is passed in as the starting point and is replaced by whatever
            // SelectFileDialog returns.
            this.SelectCaCertificateFileCommand.Subscribe(_ =>
            {
                CaCertificateFilePath.Value = SelectFileDialog(CaCertificateFilePath.Value, window);
            });

            this.SelectDeviceCertificateFileCommand.Subscribe(_ =>
            {
                DeviceCertificateFilePath.Value = SelectFileDialog(DeviceCertificateFilePath.Value, window);
            });


            // source check
            if (window != null)
            {
                // Runs only when a window is given. ObserveOn puts the handler on the UI thread
                // so it can close the window and show messages.
                this.CanRead = Models.DbModule.Current.CanReadSubject
                    .ObserveOn(System.Windows.Application.Current.Dispatcher)
                    .Subscribe(canRead =>
                    {
                        // Runs for every result, passing or failing, so the waiting dialog is
                        // signalled before any message appears.
                        this.CloseSubject.OnNext(true);

                        // folder not available
                        if (!canRead.Item1)
                        {
                            showMessage?.Invoke(Properties.Resources.Message_Error_FolderPermission);
                            return;
                        }


                        // Size and CheckSetting run again on every read result, including the
                        // second one when both paths are set.
                        if (IsFileSizeOver())
                        {
                            // file size error
                            showMessage?.Invoke(Properties.Resources.Message_Error_FileSizeOver);
                            return;
                        }

                        var checkResult = CheckSetting();
                        if (!checkResult.Result)
                        {
                            showMessage?.Invoke(checkResult.message);
                            return;
                        }

                        CaFilePathCheckResult = true;
                        // closing
                        if (OnePathLeftToCheck)
                        {
                            IsAccept = true;
                            CanRead?.Dispose();
                            window?.Close();
                        }
                        else if (Models.FileUtils.CheckReadPermissionScenario(DeviceCertificateFilePath.Value, DeviceActionScenarioData.ActionType.AutoProvisioning_ConfigurationFilesImport_Bradas))
                        {
                            OnePathLeftToCheck = true;
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                new Services.MainWindowService().ShowWaitingDialog(CloseSubject, true);
                            });
                        }
                    });
            }
        }

        /// <summary>
        /// Text form is the current profile name, which may be null or empty.
        /// </summary>
        public override string ToString()
        {
            return this.ProfileName.Value;
        }

        /// <summary>
        /// Collects every failing item instead of stopping at the first. The heading already ends
        /// in a newline and Join adds another, so a duplicate name gives the heading, a blank line,
        /// then the profile name label. The name fails when it is empty or the list holds the same
        /// string; the certificate rule fails only when both paths are empty.
        /// </summary>
        private (bool Result, string message) CheckSetting()
        {
            bool result = true;
            List<String> checkMessage = new List<string>() { Properties.Resources.Message_Error_CheckSetting + Environment.NewLine };

            // profile name
            if (string.IsNullOrEmpty(this.ProfileName.Value) ||
                (this._existProfileNameList != null && this._existProfileNameList.Contains(this.ProfileName.Value)))
            {
                result = false;
                checkMessage.Add(Properties.Resources.Common_TextBlock_ProfileName);
            }

            // certificate file path
            if (string.IsNullOrEmpty(this.CaCertificateFilePath.Value) && string.IsNullOrEmpty(this.DeviceCertificateFilePath.Value))
            {
                result = false;
                checkMessage.Add(Properties.Resources.Common_TaskInfo_CaCertificate_Mess);
                checkMessage.Add(Properties.Resources.Common_TaskInfo_DeviceCertificate_Mess);
            }

            return (result, string.Join(Environment.NewLine, checkMessage));
        }

        /// <summary>
        /// Passes the current path and owner window to FolderHelper and returns its result
        /// unchanged.
        /// </summary>
        private string SelectFileDialog(string filePath, Window window)
        {
            return Models.FolderHelper.ShowSelectFolderDialog(filePath, window);
        }

        /// <summary>
        /// The limit is 209715200 bytes (200 × 1024 × 1024), and &gt;= counts a file of exactly
        /// that size as over. An empty or missing path passes because File.Exists returns false,
        /// and either file alone is enough.
        /// </summary>
        private bool IsFileSizeOver()
        {
            // ca file path
            if (File.Exists(this.CaCertificateFilePath.Value) && new FileInfo(this.CaCertificateFilePath.Value).Length >= 209715200L)
            {
                return true;
            }

            if (File.Exists(this.DeviceCertificateFilePath.Value) && new FileInfo(this.DeviceCertificateFilePath.Value).Length >= 209715200L)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the setting profile.
        /// </summary>
        /// <returns>(result, profile)</returns>
        public (bool result, ManageCertificateProfile Profile) GetSettings()
        {
            // Builds a new profile from the current values on each call; of ScheduleParameter only
            // Frequency, Week and StartTime are set, and the rest keep their defaults.
            return (this.IsAccept, new ManageCertificateProfile()
            {
                Active = IsActive,
                ManageCertificateId = ManageCertificateId,
                ProfileId = Id.Value,
                Name = this.ProfileName.Value,
                DevicePassword =this.DevicePassword.Value,
                CaCertificateFile = this.CaCertificateFilePath.Value,
                DeviceCertificateFile = this.DeviceCertificateFilePath.Value,
                DeviceCertificatePassword = this.DeviceCertificatePassword.Value,              
                DaysRemaining =this.DaysRemaining.Value,
                ScheduleParameter = new ScheduleParameter()
                {
                    Frequency = this.ToDmsProfileFrequency(),
                    Week = this.ToDmsProfileWeek(),
                    StartTime = this.ToDmsProfileStartTime()
                }
            });
        }

        /// <summary>
        /// Holds None or Specific when loaded through ToProfileVmFrequency, and is returned as is.
        /// </summary>
        public Umbrella.Common.Data.DeviceActionScenario.FrequencyType ToDmsProfileFrequency()
        {
            return this.SpecificTime.Value;
        }

        public System.DayOfWeek ToDmsProfileWeek()
        {
            // Plain cast: 0 becomes DayOfWeek.Sunday and 6 becomes DayOfWeek.Saturday.
            return (System.DayOfWeek)this.Weekday.Value;
        }

        public DateTime ToDmsProfileStartTime()
        {
            // Returns the full DateTime, though McProfileCompare looks only at its hour and
            // minute.
            return this.TimeStamp.Value;
        }
    }
}
