/*
 * Edits the settings for reporting devices whose connection failed, either by e-mail or by an
 * output file. The constructor deep-copies the configuration section and exposes its fields as
 * reactive properties. It also wires the address-list commands, which open dialogs through the
 * window service. GetSetting_ConnectionErrorDevice writes the edited values back into that copy
 * and returns it. CheckSetting returns validation errors, but only while the section is shown, and
 * the section is shown only when the INI lines contain its header exactly once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using System.Reactive.Disposables;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using System.Windows;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Services;
using UmbrellaUIModules.ApplicationSettings.Models;
using System.Runtime.ExceptionServices;
using Livet;

namespace Bralenix.ViewModels
{
    public class SendDeviceListErrorConnectionViewModel : ViewModel
    {
        /// <summary>
        /// Supplies the address dialogs and the duplicate check. SelectFileCommand also casts it to
        /// ApplicationSettingWindowService.
        /// </summary>
        private IApplicationSettingWindowService WindowService { get; }
        // OutputEmail
        public ReactiveProperty<bool> OutputEmail { get; }

        // 宛先e-mailアドレス（To）
        public ReactiveCollection<string> EmailList { get; } = new ReactiveCollection<string>();

        // 宛先選択項目
        public ReactiveProperty<string> SelectedEmail { get; } = new ReactiveProperty<string>();

        // 差出人（From）
        public ReactiveProperty<string> EmailFrom { get; }

        // 件名
        public ReactiveProperty<string> SubjectName { get; }

        // OutputFile
        public ReactiveProperty<bool> OutputFile { get; }

        // 保存先
        public ReactiveProperty<string> SavePath { get; }

        // ファイル名
        public ReactiveProperty<string> FileName { get; }

        // 接続失敗期間（日)
        public ReactiveProperty<int> ConnectionErrorPeriod { get; }

        /// <summary>
        /// True while the list holds fewer than 255 addresses; AddAddressCommand's can-execute
        /// state follows this value.
        /// </summary>
        public ReactiveProperty<bool> IsAddAddressEnable { get; }
        public ReactiveCommand AddAddressCommand { get; }
        public ReactiveCommand EditAddressCommand { get; } = new ReactiveCommand();
        public ReactiveCommand<object> DeleteAddressCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand SelectFileCommand { get; } = new ReactiveCommand();

        public ReactiveProperty<bool> IsEmailFromEnable { get; } = new ReactiveProperty<bool>(true);

        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Collapsed);

        // 接続失敗デバイスのメール送信先・設定が保持されているモデル
        private ConfigurationSectionConnectionErrorDevice ConnectionErrorDevice { get; }
        public SendDeviceListErrorConnectionViewModel(ConfigurationControl settings, IApplicationSettingWindowService service, Action<string, string> showMessage)
        {
            WindowService = service;
            // Working on a copy keeps settings.SectionConnectionErrorDevice unchanged while the
            // user edits, until a caller takes the returned section.
            ConnectionErrorDevice = DeepCopyHelper.DeepCopy(settings.SectionConnectionErrorDevice);
            OutputEmail = new ReactiveProperty<bool>(ConnectionErrorDevice.OutputEmail);
            OutputFile = new ReactiveProperty<bool>(ConnectionErrorDevice.OutputFile);
            ConnectionErrorDevice.EmailTo.ForEach(EmailList.Add);
            EmailFrom = ConnectionErrorDevice.CreateReactiveErrorCheckedProperty(p => p.EmailFrom);
            SubjectName = ConnectionErrorDevice.CreateReactiveErrorCheckedProperty(p => p.EmailSubject);
            ConnectionErrorPeriod = new ReactiveProperty<int>(ConnectionErrorDevice.ConnectionErrorDurationDay);
            SavePath = ConnectionErrorDevice.CreateReactiveErrorCheckedProperty(p => p.Folder);
            FileName = ConnectionErrorDevice.CreateReactiveErrorCheckedProperty(p => p.FileName);
            // Recomputed on every add, replace or remove. With 255 addresses, adding is disabled,
            // and deleting one enables it again.
            IsAddAddressEnable = new ReactiveProperty<bool>(EmailList.Count < 255);
            EmailList.ToCollectionChanged().Subscribe(x =>
            {
                IsAddAddressEnable.Value = EmailList.Count < 255;
            });
            AddAddressCommand = IsAddAddressEnable.ToReactiveCommand();
            AddAddressCommand.Subscribe(_ =>
            {
                // Opens an empty address dialog that uses IsValidEmailAddress as its validator.
                // Nothing changes unless the dialog reports IsSave.
                var addAddress = WindowService.ShowEmailSettingWindow(string.Empty, IsValidEmailAddress);
                if (addAddress.IsSave)
                {
                    // A duplicate is not added; the user gets the duplicated-item message instead.
                    var isDuplicates = WindowService.CheckDuplicatedItem(EmailList.ToList(), addAddress.Email);
                    if (isDuplicates == false)
                    {
                        EmailList.Add(addAddress.Email);
                    }
                    else
                    {
                        showMessage(Properties.Resources.Common_Application_Title, Properties.Resources.Message_Error_DuplicatedItem);
                    }
                }
            });
            // The From address as it was loaded. Unchecking the option clears the field, and
            // checking it again restores this loaded value, not any text typed in between.
            var oldEmailFrom = ConnectionErrorDevice.EmailFrom;
            // The subscription fires at once with the initial true, so EmailFrom is reset to the
            // loaded value during construction.
            IsEmailFromEnable.Subscribe(x =>
            {
                EmailFrom.Value = x ? oldEmailFrom : string.Empty;
            });
            // The selected address is located by value; with no selection or an address that is
            // not in the list, IndexOf returns -1 and nothing happens.
            EditAddressCommand.Subscribe(_ =>
            {
                var emailAddress = SelectedEmail.Value;
                var index = EmailList.IndexOf(emailAddress);
                if (index < 0)
                {
                    return;
                }
                var editAddress = WindowService.ShowEmailSettingWindow(emailAddress, IsValidEmailAddress);
                if (editAddress.IsSave)
                {
                    // Unlike the add path, the index of the address being edited is passed to the
                    // duplicate check. On success the address is replaced at the same position.
                    var isDuplicates = WindowService.CheckDuplicatedItem(EmailList.ToList(), editAddress.Email, index);
                    if (isDuplicates == false)
                    {
                        EmailList[index] = editAddress.Email;
                    }
                    else
                    {
                        showMessage(Properties.Resources.Common_Application_Title, Properties.Resources.Message_Error_DuplicatedItem);
                    }
                }
            });
            DeleteAddressCommand.Subscribe(parameter =>
            {
                // The parameter must be an IList, such as a multi-select's selected items; any
                // other value, or null, is ignored.
                var selectedItems = parameter as IList;
                if (selectedItems != null)
                {
                    DeleteItem(selectedItems, EmailList);
                }
            });
            SelectFileCommand.Subscribe(_ =>
            {
                // Requires the injected service to be the concrete
                // ApplicationSettingWindowService, because the cast throws for any other
                // implementation.
                SavePath.Value = ((ApplicationSettingWindowService)WindowService).SelectFolder(SavePath.Value);
            });
            // The section becomes visible only when exactly one line equals
            // "[ConnectionErrorDevice]"; zero matches or two matches leave it collapsed.
            if (settings.IniFileLines.Count(str => { return (str == "[ConnectionErrorDevice]"); }) == 1)
            {
                IsVisible.Value = Visibility.Visible;
            }
        }

        /// <summary>
        /// Items of any type other than T are skipped. ToList takes a snapshot first, so removals
        /// cannot disturb the enumeration when selectedItems is a view bound to the same
        /// collection. Remove deletes only the first equal entry.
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
        /// 接続失敗デバイスのメール送信先の設定を返す
        /// </summary>
        /// <returns></returns>
        public ConfigurationSectionConnectionErrorDevice GetSetting_ConnectionErrorDevice()
        {
            ConnectionErrorDevice.OutputEmail = OutputEmail.Value;
            // The address list goes through CheckAndSet, the same routine IsValidEmailAddress uses
            // for its check, rather than being assigned directly.
            ConnectionErrorDevice.CheckAndSet(config => config.EmailTo, EmailList.ToList());
            // From is cleared only when e-mail output is off and the address is invalid. For
            // example, OutputEmail false with "abc" stores an empty string, while OutputEmail true
            // keeps "abc" as typed.
            ConnectionErrorDevice.EmailFrom = !OutputEmail.Value && !IsValidEmailAddress(EmailFrom.Value) ? string.Empty : EmailFrom.Value;
            ConnectionErrorDevice.EmailSubject = SubjectName.Value;
            ConnectionErrorDevice.ConnectionErrorDurationDay = ConnectionErrorPeriod.Value;
            ConnectionErrorDevice.OutputFile = OutputFile.Value;
            ConnectionErrorDevice.Folder = SavePath.Value;
            ConnectionErrorDevice.FileName = FileName.Value;
            return ConnectionErrorDevice;
        }

        /// <summary>
        /// Each tuple holds the tab name, the field label and the error text; an empty list means
        /// valid. Every check is skipped while the section is collapsed.
        /// </summary>
        public List<(string name, string element, string message)> CheckSetting()
        {
            var message = new List<(string name, string element, string message)>();

            if (IsVisible.Value == Visibility.Visible)
            {
                if (FileName.Value == string.Empty)
                {
                    message.Add((Properties.Resources.ApplicationSettingsDlg_TabItem_ListError, Properties.Resources.Common_Label_FileName_Mess, Properties.Resources.Message_Error_InvalidFileName));
                }

                if (OutputEmail.Value)
                {
                    if (EmailList.Count == 0)
                    {
                        message.Add((Properties.Resources.ApplicationSettingsDlg_TabItem_ListError, Properties.Resources.Common_Label_To_Mess, Properties.Resources.Message_Error_NoAddress));
                    }

                    // Distinct uses the default case-sensitive string equality, so "A@x" and "a@x"
                    // are not counted as duplicates.
                    if (EmailList.Distinct().Count() != EmailList.Count)
                    {
                        message.Add((Properties.Resources.ApplicationSettingsDlg_TabItem_ListError, Properties.Resources.Common_Label_To_Mess, Properties.Resources.Message_Error_DuplicatedAddress));
                    }

                    // From is validated only while its option is enabled; a disabled From has been
                    // cleared by the IsEmailFromEnable subscription.
                    if (IsEmailFromEnable.Value && !IsValidEmailAddress(EmailFrom.Value))
                    {
                        message.Add((Properties.Resources.ApplicationSettingsDlg_TabItem_ListError, Properties.Resources.Common_Label_From_Mess, Properties.Resources.Message_Error_InvalidAddress));
                    }

                    if (SubjectName.Value == string.Empty)
                    {
                        message.Add((Properties.Resources.ApplicationSettingsDlg_TabItem_ListError, Properties.Resources.Common_Label_Subject_Mess, Properties.Resources.Message_Error_InvalidSubject));
                    }
                }

                if (OutputFile.Value)
                {
                    // The maximum length is Item2 of the length pair that
                    // ConfigurationControlConstants reports for the device-log profile's folder
                    // setting.
                    if (SavePath.Value == string.Empty || SavePath.Value.Length > ConfigurationControlConstants.GetLength<ConfigurationSectionDeviceLogProfile>(ConnectionErrorDevice.Folder).Item2)
                    {
                        message.Add((Properties.Resources.ApplicationSettingsDlg_TabItem_ListError, Properties.Resources.Common_Label_Save_Mess, Properties.Resources.Message_Error_InvalidSaveTo));
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// Validates by setting the single address on a throwaway device-status profile; a
        /// CheckAndSet result of 0 means it was accepted, and the real settings are not touched.
        /// </summary>
        public bool IsValidEmailAddress(string emailAddress)
        {
            var config = new ConfigurationSectionDeviceStatusProfile();
            return config.CheckAndSet(p => p.EmailTo, new List<string>() { emailAddress }) == 0;
        }
    }
}
