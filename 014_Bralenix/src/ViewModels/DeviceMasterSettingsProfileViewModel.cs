/*
 * Edits one device master settings profile in a dialog, or wraps one as a list row, and turns the
 * edited values back into a DeviceMasterSettingsProfile. The constructor copies the profile into
 * reactive properties and wires the commands. On OK, the code either validates at once or, when an
 * existing settings file is chosen, shows a waiting dialog and finishes in the subscription to
 * DbModule's CanReadSubject, which closes that dialog through CloseSubject. IsAccept records a
 * successful OK, and the caller reads it together with the rebuilt profile from GetSettings after
 * the window closes. ScheduleParser converts schedule fields for the view model and task list
 * text, and DmsProfileCompare tests two profiles for equal edited content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Bralenix.Models;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.DeviceActionScenario;
using Umbrella.Common.Util.Deploy;

namespace Bralenix.ViewModels
{
	public class DeviceMasterSettingsProfileViewModel : ViewModel
	{
		/// <summary>
		/// Names already used by other profiles; null skips the duplicate-name check in
		/// CheckSetting.
		/// </summary>
		private readonly List<string> _existProfileNameList;
		/// <summary>
		/// Pushed true when the permission result arrives, which closes the waiting dialog opened
		/// by OkCommand.
		/// </summary>
		private Subject<bool> CloseSubject { get; } = new Subject<bool>();
		/// <summary>
		/// Set only when validation passes, just before the window closes; GetSettings returns it
		/// so the caller can tell OK apart from Cancel or a plain close.
		/// </summary>
		private bool IsAccept { get; set; }
		/// <summary>
		/// Password for an encrypted settings file; cleared whenever a path is entered through
		/// FilePathChangeCommand and set again only after the entered password checks out.
		/// </summary>
		public string EdpkPassword { get; set; }
		public bool IsActive { get; }

		public ReactiveProperty<string> Id { get; set; }
		public ReactiveProperty<string> ProfileName { get; set; }
		public ReactiveProperty<string> Password { get; set; }
		public ReactiveProperty<bool> IsUpdateToLatest { get; set; }
		public ReactiveProperty<string> FilePath { get; set; }
		public ReactiveProperty<FrequencyType> SpecificTime { get; set; }
		public ReactiveProperty<int> Weekday { get; set; }
		public ReactiveProperty<DateTime> TimeStamp { get; set; }

		/// <summary>
		/// Subscription to the permission result; disposed when the window closes or on a
		/// successful OK.
		/// </summary>
		public IDisposable CanRead { get; set; }

		public long? DeviceMasterSettingsId { get; }

		/// <summary>
		/// Ordered Sunday to Saturday, the same order as DayOfWeek values 0 to 6 that
		/// ToDmsProfileWeek casts Weekday into.
		/// </summary>
		public ReactiveCollection<string> WeekdayList { get; } = new ReactiveCollection<string>
		                                                         {
			                                                         Properties.Resources.Common_Text_Weekday_Sun,
			                                                         Properties.Resources.Common_Text_Weekday_Mon,
			                                                         Properties.Resources.Common_Text_Weekday_Tue,
			                                                         Properties.Resources.Common_Text_Weekday_Wed,
			                                                         Properties.Resources.Common_Text_Weekday_Thu,
			                                                         Properties.Resources.Common_Text_Weekday_Fri,
			                                                         Properties.Resources.Common_Text_Weekday_Sat
		                                                         };

		public ReactiveCommand OkCommand { get; } = new ReactiveCommand();
		public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
		public ReactiveCommand SelectFileCommand { get; } = new ReactiveCommand();
		public ReactiveCommand FilePathChangeCommand { get; } = new ReactiveCommand();

		public DeviceMasterSettingsProfileViewModel(
			DeviceMasterSettingsProfile profile,
			List<string> profileNameList = null,
			ApplicationSettingWindowService service = null,
			Action<string> showMessage = null,
			System.Windows.Window window = null)
		{
			this._existProfileNameList = profileNameList;
			
			this.DeviceMasterSettingsId = profile.DeviceMasterSettingsId;
			this.Id = new ReactiveProperty<string>(profile.ProfileId);
			this.ProfileName = new ReactiveProperty<string>(profile.Name);
			this.Password = new ReactiveProperty<string>(profile.DevicePassword);
			this.EdpkPassword = profile.SettingsFile.EdpkPassword;
			this.IsActive = profile.Active;
			this.IsUpdateToLatest = new ReactiveProperty<bool>(profile.UpdateToLatestFirmware);
			this.FilePath = new ReactiveProperty<string>(profile.SettingsFile.SettingFile);

			// ToProfileVmFrequency maps every frequency other than Now to Day, so the dialog
			// starts with one of those two.
			this.SpecificTime = new ReactiveProperty<FrequencyType>(profile.ToProfileVmFrequency());
			this.Weekday = new ReactiveProperty<int>(profile.ToProfileVmWeekday());
			this.TimeStamp = new ReactiveProperty<DateTime>(profile.ToProfileVmTimeStamp());

			if (window != null)
			{
				// Ends the permission-result subscription with the dialog so a closed dialog no
				// longer reacts to later results.
				window.Closed += (s, e) => CanRead?.Dispose();
			}

			this.OkCommand.Subscribe(a =>
			{
				// An existing file needs the asynchronous permission check before validation; an
				// empty or missing path goes straight to CheckSetting, which then reports the
				// settings file as invalid.
				if (!string.IsNullOrEmpty(this.FilePath.Value) &&
				    File.Exists(this.FilePath.Value))
				{
					// If this read check fails, OK goes no further here and the window stays open.
					if (!FileUtils.CheckReadPermissionScenario(this.FilePath.Value, DeviceActionScenarioData.ActionType.AutoProvisionCheckSetting))
					{
						return;
					}

					// The waiting dialog is opened on the UI dispatcher; validation and closing
					// continue in the CanReadSubject subscription below.
					System.Windows.Application.Current.Dispatcher.Invoke(() =>
					{
						var mainWindowService = new MainWindowService();
						// The waiting dialog is closed when the file check result arrives.
						mainWindowService.ShowWaitingDialog(this.CloseSubject, true);
					});
					
					return;
				}

				var (isValid, message) = CheckSetting();
				if (!isValid)
				{
					showMessage?.Invoke(message);
				}
				else
				{
					this.IsAccept = true;
					window?.Close();
				}
			});

			// Cancel closes without setting IsAccept, so GetSettings then reports false.
			this.CancelCommand.Subscribe(a => window?.Close());

			this.SelectFileCommand.Subscribe(a =>
			{
				// With no service the path becomes null; with one, the picker starts from the
				// current path and offers settings file types first and all files second.
				this.FilePath.Value = service?.SelectFile(this.FilePath.Value, Properties.Resources.Common_DlgFilter_SettingsFiles,
				                                          "*.dpk;*.edpk;*.json;*.eldpk;*.ldpk",
				                                          Properties.Resources.Common_DlgFilter_AllFiles, "*.*", window);
			});

			this.FilePathChangeCommand.Subscribe(item =>
			{
				// Process when click Select File button or fill value to TextBox by keyboard

				if (item is System.Windows.Controls.TextBox txt)
				{
					// Clearing first means a file that is not encrypted never keeps the password
					// of a previously chosen one.
					this.EdpkPassword = string.Empty;
					// The extension is compared without its dot and ignoring case, so "Setup.EDPK"
					// and "a.eldpk" both ask for a password.
					var fileExtension = FolderHelper.GetFileExtension(txt.Text).Replace(".", "");
					if (fileExtension.Equals("edpk", StringComparison.OrdinalIgnoreCase) ||
					    fileExtension.Equals("eldpk", StringComparison.OrdinalIgnoreCase))
					{
						if (service != null)
						{
							var (edpkPassResult, edpkPassword) = service.ShowEnterPasswordDialog(PasswordDialogType.EdpkFilePassword);

							// Cancel this action
							if (!edpkPassResult)
							{
								// Cancelling the password prompt clears the path, so an encrypted
								// file cannot stay selected without a password.
								this.FilePath.Value = string.Empty;
								return;
							}

							// A wrong password shows an error and clears the path, leaving
							// EdpkPassword empty.
							if (!FilePackager.CheckEdpkPassword(this.FilePath.Value, edpkPassword))
							{
								MessageUtil.ShowMessage(window, Properties.Resources.Common_Application_Title,
								                        Properties.Resources.Message_Error_IncorrectPassword,
								                        MessageDialogViewModel.MessageType.Error, null, null);
								this.FilePath.Value = string.Empty;
								return;
							}

							this.EdpkPassword = edpkPassword;
						}
					}
				}
			});

			// The permission-result subscription exists only for a dialog, that is when a window is
			// passed, whose closing disposes it. List rows built without a window never run OK.
			if (window != null)
			{
				// ObserveOn moves each result to the UI dispatcher before messages are shown or
				// the window is closed.
				this.CanRead = Models.DbModule.Current.CanReadSubject.ObserveOn(System.Windows.Application.Current.Dispatcher).Subscribe(canRead =>
				{
					// Close the waiting dialog
					this.CloseSubject.OnNext(true);

					// When the first item of the result is false, read permission was refused and
					// the dialog stays open.
					if (!canRead.Item1)
					{
						showMessage?.Invoke(Properties.Resources.Message_Error_FolderPermission);
						return;
					}

					// Size is checked after permission and before the name and path validation.
					if (this.IsFileSizeOver())
					{
						showMessage?.Invoke(Properties.Resources.Message_Error_FileSizeOver);
						return;
					}

					var (isValid, message) = CheckSetting();
					if (!isValid)
					{
						showMessage?.Invoke(message);
					}
					else
					{
						// Disposed before closing so no later result runs this handler again.
						this.CanRead.Dispose();
						this.IsAccept = true;
						window?.Close();
					}
				});
			}
		}

		public override string ToString()
		{
			return this.ProfileName.Value;
		}

		/// <summary>
		/// Collects every failing field rather than stopping at the first, so one message lists
		/// them all.
		/// </summary>
		private (bool, string) CheckSetting()
		{
			var result = true;
			// The heading carries its own newline and the join adds another, leaving a blank line
			// after it; an empty name and a missing file give heading, blank line, profile name
			// label, settings file label.
			var messageSb = new List<string> { Properties.Resources.Message_Error_CheckSetting + Environment.NewLine };

			// The name fails when empty or when it already appears in the existing names;
			// List.Contains matches exactly and case-sensitively.
			if (string.IsNullOrEmpty(this.ProfileName.Value) ||
			    this._existProfileNameList != null &&
			    this._existProfileNameList.Contains(this.ProfileName.Value))
			{
				result = false;
				messageSb.Add(Bralenix.Properties.Resources.Common_TextBlock_ProfileName);
			}

			if (string.IsNullOrEmpty(this.FilePath.Value) ||
			    !File.Exists(this.FilePath.Value))
			{
				result = false;
				messageSb.Add(Bralenix.Properties.Resources.Common_TaskInfo_SettingsFile_Mess);
			}

			return (result, string.Join(Environment.NewLine, messageSb));
		}

		/// <summary>
		/// A path that no longer exists counts as not over, leaving the missing file to
		/// CheckSetting.
		/// </summary>
		private bool IsFileSizeOver()
		{
			if (!File.Exists(this.FilePath.Value))
			{
				return false;
			}

			var fi = new FileInfo(this.FilePath.Value);
			var fiSize = fi.Length;

			// The limit is 209,715,200 bytes (200 × 1024 × 1024); a file of exactly that size
			// already counts as over because the test is strictly less than.
			if (fiSize < 209715200L)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds a new profile from the current values; Active and DeviceMasterSettingsId pass
		/// through unchanged from the constructor, and only Frequency, Week and StartTime of the
		/// schedule are set here.
		/// </summary>
		public (bool, DeviceMasterSettingsProfile profile) GetSettings()
		{
			var settings = new DeviceMasterSettingsProfile
			               {
				               Active = this.IsActive,
				               DeviceMasterSettingsId = this.DeviceMasterSettingsId,
				               ProfileId = this.Id.Value,
				               Name = this.ProfileName.Value,
				               DevicePassword = this.Password.Value,
				               UpdateToLatestFirmware = this.IsUpdateToLatest.Value,
				               SettingsFile =
					               new ApplyDeviceSettingFile
					               {
						               SettingFile = this.FilePath.Value,
						               EdpkPassword = this.EdpkPassword
					               },
				               ScheduleParameter = new ScheduleParameter
				                                   {
					                                   Frequency = ToDmsProfileFrequency(),
					                                   Week = this.ToDmsProfileWeek(),
					                                   StartTime = this.ToDmsProfileStartTime()
				                                   }
			               };

			return (this.IsAccept, settings);
		}

		public FrequencyType ToDmsProfileFrequency()
		{
			return this.SpecificTime.Value;
		}

		public DayOfWeek ToDmsProfileWeek()
		{
			// Weekday holds a DayOfWeek number, so 3 becomes Wednesday.
			return (DayOfWeek)this.Weekday.Value;
		}

		public DateTime ToDmsProfileStartTime()
		{
			return this.TimeStamp.Value;
		}
	}

	public static class ScheduleParser
	{
		public static FrequencyType ToProfileVmFrequency(this DeviceMasterSettingsProfile p)
		{
			if (p.ScheduleParameter.Frequency != FrequencyType.Now)
			{
				return FrequencyType.Day;
			}

			return FrequencyType.Now;
		}

		public static int ToProfileVmWeekday(this DeviceMasterSettingsProfile p)
		{
			return (int)p.ScheduleParameter.Week;
		}

		public static DateTime ToProfileVmTimeStamp(this DeviceMasterSettingsProfile p)
		{
			return p.ScheduleParameter.StartTime;
		}

		/// <summary>
		/// Task list label: for a frequency other than Now, the weekday name looked up by the
		/// DayOfWeek number plus one, so Sunday (0) uses key 1; for Now, the every-day text.
		/// </summary>
		public static string ToTaskVmFrequency(this DeviceMasterSettingsProfile p)
		{
			if (p.ScheduleParameter.Frequency != FrequencyType.Now)
			{
				return ScheduleInfo.WeekdayDictionary[(Weekday)((int)p.ScheduleParameter.Week + 1)];
			}

			return Properties.Resources.Common_Text_EveryDay;
		}

		public static string ToTaskVmTimeStamp(this DeviceMasterSettingsProfile p)
		{
			// Two-digit hour and minute in 24-hour form, so 9:05 becomes "09:05".
			return $"{p.ScheduleParameter.StartTime.Hour.ToString().PadLeft(2, '0')}:{p.ScheduleParameter.StartTime.Minute.ToString().PadLeft(2, '0')}";
		}
	}

	public static class DmsProfileCompare
	{
		/// <summary>
		/// True only when every listed field matches; strings compare ordinally and
		/// case-sensitively, the start time only by hour and minute, and ProfileId, Active and
		/// DeviceMasterSettingsId are not compared.
		/// </summary>
		public static bool CompareTo(this DeviceMasterSettingsProfile p1, DeviceMasterSettingsProfile p2)
		{
			if (string.Compare(p1.Name, p2.Name, StringComparison.Ordinal) == 0 &&
			    string.Compare(p1.DevicePassword, p2.DevicePassword, StringComparison.Ordinal) == 0 &&
			    p1.UpdateToLatestFirmware == p2.UpdateToLatestFirmware &&
			    string.Compare(p1.SettingsFile.SettingFile, p2.SettingsFile.SettingFile, StringComparison.Ordinal) == 0 &&
			    string.Compare(p1.SettingsFile.EdpkPassword, p2.SettingsFile.EdpkPassword, StringComparison.Ordinal) == 0 &&
			    p1.ScheduleParameter.DailyCollection == p2.ScheduleParameter.DailyCollection &&
			    p1.ScheduleParameter.Day == p2.ScheduleParameter.Day &&
			    p1.ScheduleParameter.Frequency == p2.ScheduleParameter.Frequency &&
			    p1.ScheduleParameter.Interval == p2.ScheduleParameter.Interval &&
			    p1.ScheduleParameter.StartTime.Hour == p2.ScheduleParameter.StartTime.Hour &&
			    p1.ScheduleParameter.StartTime.Minute == p2.ScheduleParameter.StartTime.Minute &&
			    p1.ScheduleParameter.Week == p2.ScheduleParameter.Week)
			{
				return true;
			}

			return false;
		}
	}
}
