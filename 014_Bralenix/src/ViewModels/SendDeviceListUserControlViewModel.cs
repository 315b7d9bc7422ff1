/*
 * Backs a device-list profile settings page. The constructor takes the first device-list profile
 * from the settings (or a new profile when that yields null) and exposes its fields as reactive
 * properties. It also wires add, edit and delete commands for e-mail addresses and schedules to
 * dialogs opened through the window service. Every added or edited item is checked for duplicates
 * first, and a clash is reported through the message callback instead of being stored.
 * GetSetting_DeviceListProfile writes the edited values back into the held profile and returns it.
 * CheckSetting reports invalid input as (category, name, message) tuples.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Services;
using UmbrellaUIModules.ApplicationSettings.Models;

namespace Bralenix.ViewModels
{
	using Properties = Bralenix.Properties.Resources;
	public class SendDeviceListUserControlViewModel : ViewModel
	{
		public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);
		public ReactiveCollection<string> AllDeviceEmailList { get; } = new ReactiveCollection<string>();
		public ReactiveProperty<string> AllDeviceSelectedEmail { get; } = new ReactiveProperty<string>();
		public ReactiveCommand AllDeviceEditAddressCommand { get; } = new ReactiveCommand();
		public ReactiveCommand<object> AllDeviceDeleteAddressCommand { get; } = new ReactiveCommand<object>();
		public ReactiveCommand AllDeviceSelectFileCommand { get; } = new ReactiveCommand();

		public ReactiveCommand EditScheduleCommand { get; } = new ReactiveCommand();
		public ReactiveCommand<object> DeleteScheduleCommand { get; } = new ReactiveCommand<object>();

		public ReactiveProperty<ScheduleInfo> SelectedSchedule { get; } = new ReactiveProperty<ScheduleInfo>();
		public ReactiveProperty<bool> IsEmailFromEnable { get; } = new ReactiveProperty<bool>(true);

		public ObservableCollection<ScheduleInfo> ScheduleList { get; }
		public ReactiveProperty<string> AllDeviceEmailFrom { get; }
		public ReactiveProperty<string> AllDeviceSubjectName { get; }
		public ReactiveProperty<string> AllDeviceSavePath { get; }
		public ReactiveProperty<string> AllDeviceFileName { get; }
		public ReactiveProperty<bool> AllDeviceOutputEmail { get; }
		public ReactiveProperty<bool> AllDeviceOutputFile { get; }
		public ReactiveProperty<bool> IsAddFrequencyEnable { get; }
		public ReactiveProperty<bool> IsAddAllDeviceAddressEnable { get; }

		public ReactiveCommand AllDeviceAddAddressCommand { get; }
		public ReactiveCommand AddScheduleCommand { get; }
		/// <summary>
		/// Read once from the loaded profile and written back unchanged by
		/// GetSetting_DeviceListProfile, so this page never toggles it.
		/// </summary>
		public bool Active { get; }

		private readonly string _id;

		private readonly string _deviceListName;

		private readonly Action<string, string> _showMessage;

		private IApplicationSettingWindowService WindowService { get; }

		/// <summary>
		/// The profile obtained in the constructor. GetSetting_DeviceListProfile mutates and
		/// returns this same object.
		/// </summary>
		private ConfigurationSectionDeviceListProfile DeviceListProfile { get; }

		public SendDeviceListUserControlViewModel(ConfigurationControl settings, IApplicationSettingWindowService service, Action<string, string> showMessage)
		{
			_showMessage = showMessage;
			WindowService = service;
			DeviceListProfile = DeepCopyHelper.DeepCopy(settings.SectionDeviceListProfile.FirstOrDefault()) ?? new ConfigurationSectionDeviceListProfile();
			Active = DeviceListProfile.Active;
			AllDeviceOutputEmail = new ReactiveProperty<bool>(DeviceListProfile.OutputEmail);
			AllDeviceOutputFile = new ReactiveProperty<bool>(DeviceListProfile.OutputFile);

			DeviceListProfile.EmailTo.ForEach(AllDeviceEmailList.Add);
			AllDeviceEmailFrom = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(DeviceListProfile, p => p.EmailFrom);
			AllDeviceSubjectName = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(DeviceListProfile, p => p.EmailSubject);
			AllDeviceSavePath = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(DeviceListProfile, p => p.Folder);
			AllDeviceFileName = RpForConfigurationSectionBaseHelper.CreateReactiveErrorCheckedProperty(DeviceListProfile, p => p.FileName);

			ScheduleList = new ObservableCollection<ScheduleInfo>(DeviceListProfile.SectionDeviceListSchedule.Select(n => new ScheduleInfo(n)));
			_id = DeviceListProfile.Id;
			_deviceListName = DeviceListProfile.Name;
			// Adding is allowed only while fewer than 255 schedules exist: at 254 the command
			// stays enabled, and after the 255th is added it disables. The subscription below
			// re-evaluates this on every collection change, so a delete re-enables it.
			IsAddFrequencyEnable = new ReactiveProperty<bool>(ScheduleList.Count < 255);
			ScheduleList.ToCollectionChanged().Subscribe(x => IsAddFrequencyEnable.Value = ScheduleList.Count < 255);
			// The command's CanExecute follows IsAddFrequencyEnable, so the view greys out the add
			// button at the limit.
			AddScheduleCommand = IsAddFrequencyEnable.ToReactiveCommand();
			AddScheduleCommand.Subscribe(_ =>
			{
				var result = WindowService.ShowScheduleSettingWindow(GetDefaultSchedule());

				if (result.Item1)
				{
					// Passes -1 as the index, whereas the edit paths pass the index of the item
					// being edited.
					if (!WindowService.CheckDuplicatedItem(ScheduleList.ToList(), new ScheduleInfo(result.Item2), -1))
					{
						ScheduleList.Add(new ScheduleInfo(result.Item2));
					}
					else
					{
						_showMessage(Properties.Common_Application_Title, Properties.Message_Error_DuplicatedItem);
					}
				}
			});
			// Captured before the subscription, so switching From back on restores the address
			// loaded at construction rather than anything typed since.
			var oldEmailFrom = DeviceListProfile.EmailFrom;
			// ReactiveProperty pushes its current value on subscribe, so this runs at once with
			// true and sets the From field to the loaded address.
			IsEmailFromEnable.Subscribe(x => AllDeviceEmailFrom.Value = x ? oldEmailFrom : string.Empty);

			EditScheduleCommand.Subscribe(EditSchedule);
			DeleteScheduleCommand.Subscribe(DeleteSchedule);

			IsAddAllDeviceAddressEnable = new ReactiveProperty<bool>(AllDeviceEmailList.Count < 255);
			AllDeviceEmailList.ToCollectionChanged().Subscribe(x => IsAddAllDeviceAddressEnable.Value = AllDeviceEmailList.Count < 255);

			AllDeviceAddAddressCommand = IsAddAllDeviceAddressEnable.ToReactiveCommand();
			AllDeviceAddAddressCommand.Subscribe(_ =>
			{
				var result = WindowService.ShowEmailSettingWindow(string.Empty, IsValidEmailAddress);
				if (result.Item1)
				{
					if (!WindowService.CheckDuplicatedItem(AllDeviceEmailList.ToList(), result.Item2, -1))
					{
						AllDeviceEmailList.Add(result.Item2);
					}
					else
					{
						_showMessage(Properties.Common_Application_Title, Properties.Message_Error_DuplicatedItem);
					}
				}
			});

			AllDeviceEditAddressCommand.Subscribe(_ =>
			{
				var emailTarget = AllDeviceSelectedEmail.Value;
				// IndexOf returns -1 when nothing is selected or the text is not in the list, and
				// the method then returns without opening a dialog.
				var selectedIndex = AllDeviceEmailList.IndexOf(emailTarget);
				if (selectedIndex < 0)
				{
					return;
				}
				var result = WindowService.ShowEmailSettingWindow(emailTarget, IsValidEmailAddress);

				if (result.Item1)
				{
					if (!WindowService.CheckDuplicatedItem(AllDeviceEmailList.ToList(), result.Item2, selectedIndex))
					{
						// Replaces the entry in place so the edited address keeps its position in
						// the list.
						AllDeviceEmailList[selectedIndex] = result.Item2;
					}
					else
					{
						_showMessage(Properties.Common_Application_Title, Properties.Message_Error_DuplicatedItem);
					}
				}
			});

			AllDeviceDeleteAddressCommand.Subscribe(parameter =>
			{
				// The parameter is expected to be the view's selected items; anything that is not
				// an IList is ignored.
				if (parameter is IList selectedItems)
				{
					DeleteItem(selectedItems, AllDeviceEmailList);
				}
			});

			// Needs WindowService to be the concrete ApplicationSettingWindowService; any other
			// implementation throws InvalidCastException on this cast.
			AllDeviceSelectFileCommand.Subscribe(_ => AllDeviceSavePath.Value = ((ApplicationSettingWindowService)WindowService).SelectFolder(AllDeviceSavePath.Value));
		}

		/// <summary>
		/// Removes each selected item of type T from items. ToList takes a snapshot first, so
		/// removals cannot disturb the enumeration even when selectedItems is the bound selection
		/// that shrinks as items go. Items of other types are skipped, and the Contains check skips
		/// items already removed.
		/// </summary>
		public void DeleteItem<T>(IList selectedItems, ObservableCollection<T> items)
		{
			selectedItems.OfType<T>().ToList().ForEach(n =>
			{
				if (items.Contains(n))
				{
					items.Remove(n);
				}
			});
		}

		/// <summary>
		/// Copies the page's current values into the held profile and returns it. The CheckAndSet
		/// results for Id, Name and EmailTo are not inspected here; CheckSetting is the place where
		/// errors are reported.
		/// </summary>
		public ConfigurationSectionDeviceListProfile GetSetting_DeviceListProfile()
		{
			DeviceListProfile.Active = Active;
			ConfigurationPropertySetHelper.CheckAndSet(DeviceListProfile, p => p.Id, _id);
			ConfigurationPropertySetHelper.CheckAndSet(DeviceListProfile, p => p.Name, _deviceListName);

			DeviceListProfile.SectionDeviceListSchedule = ScheduleList.Select(n => n.Schedule).ToList();
			DeviceListProfile.OutputEmail = AllDeviceOutputEmail.Value;
			ConfigurationPropertySetHelper.CheckAndSet(DeviceListProfile, config => config.EmailTo, AllDeviceEmailList.ToList());
			// From is blanked only when e-mail output is off and the address is invalid. With
			// output off, "abc" is stored as empty; with output on, "abc" is kept, and
			// CheckSetting flags it when From is enabled.
			DeviceListProfile.EmailFrom = !AllDeviceOutputEmail.Value && !IsValidEmailAddress(AllDeviceEmailFrom.Value) ? string.Empty : AllDeviceEmailFrom.Value;
			DeviceListProfile.EmailSubject = AllDeviceSubjectName.Value;
			DeviceListProfile.OutputFile = AllDeviceOutputFile.Value;
			DeviceListProfile.Folder = AllDeviceSavePath.Value;
			DeviceListProfile.FileName = AllDeviceFileName.Value;
			return DeviceListProfile;
		}

		/// <summary>
		/// An empty list means every check passed; one entry is added per failed check.
		/// </summary>
		public List<(string, string, string)> CheckSetting()
		{
			var errList = new List<(string category, string name, string message)>();

			// Compares against the empty string only, so a null file name is not flagged here.
			if (AllDeviceFileName.Value == string.Empty)
			{
				errList.Add((Properties.ApplicationSettingsDlg_TabItem_List, Properties.Common_Label_FileName_Mess, Properties.Message_Error_InvalidFileName));
			}

			if (AllDeviceOutputEmail.Value)
			{
				if (AllDeviceEmailList.Count == 0)
				{
					errList.Add((Properties.ApplicationSettingsDlg_TabItem_List, Properties.Common_Label_To_Mess, Properties.Message_Error_NoAddress));
				}

				// Counts duplicates exactly: for [a, b, a], Distinct gives 2 against a Count of 3,
				// so an error is added.
				if (AllDeviceEmailList.Distinct().Count() != AllDeviceEmailList.Count)
				{
					errList.Add((Properties.ApplicationSettingsDlg_TabItem_List, Properties.Common_Label_To_Mess, Properties.Message_Error_DuplicatedAddress));
				}

				// An invalid From address is an error only when From is enabled; a disabled From
				// holds an empty string by design.
				if (IsEmailFromEnable.Value && !IsValidEmailAddress(AllDeviceEmailFrom.Value))
				{
					errList.Add((Properties.ApplicationSettingsDlg_TabItem_List, Properties.Common_Label_From_Mess, Properties.Message_Error_InvalidAddress));
				}

				if (AllDeviceSubjectName.Value == string.Empty)
				{
					errList.Add((Properties.ApplicationSettingsDlg_TabItem_List, Properties.Common_Label_Subject_Mess, Properties.Message_Error_InvalidSubject));
				}
			}

			if (AllDeviceOutputFile.Value)
			{
				// The save path must be non-empty and no longer than Item2 of the range GetLength
				// returns for the folder setting.
				if (AllDeviceSavePath.Value == string.Empty || AllDeviceSavePath.Value.Length > ConfigurationControlConstants.GetLength<ConfigurationSectionDeviceLogProfile>(DeviceListProfile.Folder).Item2)
				{
					errList.Add((Properties.ApplicationSettingsDlg_TabItem_List, Properties.Common_Label_Save_Mess, Properties.Message_Error_InvalidSaveTo));
				}
			}

			return errList;
		}

		public bool IsValidEmailAddress(string emailAddress)
		{
			// Judges an address by running the library's EmailTo check on a throwaway profile and
			// treating a result of 0 as valid, so no held settings are touched.
			return ConfigurationPropertySetHelper.CheckAndSet(new ConfigurationSectionDeviceStatusProfile(), p => p.EmailTo, new List<string> { emailAddress }) == 0;
		}

		public void EditSchedule()
		{
			var schedule = SelectedSchedule.Value;
			// Computed before the null check; with no selection it is never used because the
			// method returns.
			var selectedIndex = ScheduleList.IndexOf(SelectedSchedule.Value);
			if (schedule == null)
			{
				return;
			}
			var result = WindowService.ShowScheduleSettingWindow(schedule.Schedule);
			if (result.Item1)
			{
				if (!WindowService.CheckDuplicatedItem(ScheduleList.ToList(), new ScheduleInfo(result.Item2), selectedIndex))
				{
					// Replaces the schedule at its original index so the list order is preserved.
					ScheduleList[selectedIndex] = new ScheduleInfo(result.Item2);
				}
				else
				{
					_showMessage(Properties.Common_Application_Title, Properties.Message_Error_DuplicatedItem);
				}
			}
		}

		public void DeleteSchedule(object parameter)
		{
			if (parameter is IList selectedItems)
			{
				DeleteItem(selectedItems, ScheduleList);
			}
		}

		/// <summary>
		/// Builds the starting values shown when adding a schedule: daily at "13:00", a 24-hour
		/// cycle, day 1 for monthly and Monday for weekly.
		/// </summary>
		public ConfigurationSchedule GetDefaultSchedule()
		{
			var schedule = new ConfigurationSchedule();
			ConfigurationPropertySetHelper.CheckAndSet(schedule, s => s.DailyTime, "13:00");
			schedule.CyclicHour = 24;
			ConfigurationPropertySetHelper.CheckAndSet(schedule, s => s.MonthlyDay, 1);
			schedule.Period = SchedulePeriod.Daily;
			schedule.WeeklyWeekday = Weekday.Mon;

			return schedule;
		}
	}
}
