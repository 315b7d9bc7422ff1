/*
 * View model for a dialog that edits one device-status mail profile: a profile name, a list of
 * recipient addresses, an optional sender address, a report language and a list of status
 * checkboxes. All editing happens on the object returned by DeepCopy. The addresses, language and
 * resolved-mail flag are held in separate reactive properties and written back only when OK passes
 * CheckSetting. The caller must fill ExistProfileNames before OK is run, and afterwards reads the
 * outcome through GetSetting. DisposeIObservable releases the subscription that limits the address
 * count.
 */
using Bralenix.Properties;
using Bralenix.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;

using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Livet;
using System.Reactive.Linq;
using Bralenix.Models;
using UmbrellaUIModules.ApplicationSettings.Models;

namespace Bralenix.ViewModels
{
    public class SendDeviceStatusSettingUserControlViewModel : ViewModel
    {
        /// <summary>
        /// Set to true only by OkCommand after validation passes, so closing with CloseCommand
        /// leaves it false and GetSetting reports the edit as not accepted.
        /// </summary>
        private bool _isAccept = false;
        private IApplicationSettingWindowService WindowService { get; }
        private ConfigurationSectionDeviceStatusProfile Profile { get; }
        public ReactiveProperty<string> ProfileName { get; set; }
        public ReactiveCollection<string> EmailList { get; }
        /// <summary>
        /// Keeps the collection-changed subscription that recomputes IsAddAddressEnable, so
        /// DisposeIObservable can end it.
        /// </summary>
        private IDisposable EmailListSubject { get; }
        public ReactiveProperty<string> SelectedEmail { get; }
        public ReactiveProperty<bool> IsEmailFromEnable { get; }
        public ReactiveProperty<string> EmailFrom { get; }
        public ReactiveProperty<bool> IsSettingSendMailResolved { get; }
        public IReadOnlyList<ISettingCheckItemViewModel> Settings { get; }
        public ReactiveProperty<DeviceStatusLanguage> SelectedLanguage { get; }
        public ReactiveProperty<int> SelectedLanguageIndex { get; }
        public ReactiveCollection<string> Languages { get; }
        public ReactiveProperty<bool> IsAddAddressEnable { get; }


        /// <summary> アドレス追加 </summary>
        public ReactiveCommand AddAddressCommand { get; }
        /// <summary> アドレス編集 </summary>
        public ReactiveCommand EditAddressCommand { get; }
        /// <summary> アドレス削除 </summary>
        public ReactiveCommand<object> DeleteAddressCommand { get; }
        /// <summary> 閉じる </summary>
        public ReactiveCommand CloseCommand { get; }
        /// <summary> Ok </summary>
        public ReactiveCommand OkCommand { get; }

        /// <summary>
        /// Makes any list that shows these view models display the current profile name.
        /// </summary>
        public override string ToString() => ProfileName.Value;

        /// <summary>
        /// Edits a copy of the profile: the check list, the name and the sender are bound to it,
        /// the addresses, language and resolved-mail flag are written to it by OK.
        /// </summary>
        public SendDeviceStatusSettingUserControlViewModel(ConfigurationSectionDeviceStatusProfile profile, IApplicationSettingWindowService service,
            bool isEmailFromEnable, Action closeAction = null, Action<string> showMessage = null)
        {
            this.WindowService = service;
            // The caller's profile object is not edited by this dialog; the copy is what
            // GetSetting hands back.
            this.Profile = profile.DeepCopy();
            this.ProfileName = this.Profile.CreateReactiveErrorCheckedProperty(p => p.Name);
            this.EmailList = new ReactiveCollection<string>();
            // Addresses are copied into the bindable list; edits to EmailList reach the profile
            // only when OkCommand writes the list back.
            this.Profile.EmailTo.ForEach(this.EmailList.Add);
            this.SelectedEmail = new ReactiveProperty<string>();
            this.IsEmailFromEnable = new ReactiveProperty<bool>(isEmailFromEnable);
            this.EmailFrom = this.Profile.CreateReactiveErrorCheckedProperty(p => p.EmailFrom);
            // The sender loaded at construction is captured once, so switching the sender option
            // off and on again restores this value, not whatever was typed in between.
            var oldEmailFrom = this.Profile.EmailFrom;
            // ReactiveProperty emits its current value on subscribe, so this runs at once and
            // clears EmailFrom when the dialog is opened with the sender option off.
            this.IsEmailFromEnable.Subscribe(x => this.EmailFrom.Value = x ? oldEmailFrom : string.Empty);
            // Kept outside the profile until OK, so Close discards a change to this flag.
            this.IsSettingSendMailResolved = new ReactiveProperty<bool>(this.Profile.SettingSendMailResolved);
            this.Settings = this.CreateSettings(this.Profile);

            // Same order as DeviceStatusLanguage, so the index is cast to and from it.
            this.Languages = new ReactiveCollection<string>
            {
                Resources.Common_Language_Dan, Resources.Common_Language_Dut, Resources.Common_Language_Eng, Resources.Common_Language_Fin,
                Resources.Common_Language_Fre, Resources.Common_Language_Ger, Resources.Common_Language_Ita, Resources.Common_Language_Jpn,
                Resources.Common_Language_Nor, Resources.Common_Language_Pol, Resources.Common_Language_Por, Resources.Common_Language_Bra,
                Resources.Common_Language_Rus, Resources.Common_Language_Chn, Resources.Common_Language_Spa, Resources.Common_Language_Swe
            };
            this.SelectedLanguage = new ReactiveProperty<DeviceStatusLanguage>(this.Profile.Lang);
            this.SelectedLanguageIndex = new ReactiveProperty<int>((int)this.Profile.Lang);
            // A selector reports -1 when nothing is selected; filtering it out keeps the last
            // valid language instead of casting -1 to the enum.
            this.SelectedLanguageIndex.Where(i => i >= 0).Subscribe(i => this.SelectedLanguage.Value = (DeviceStatusLanguage)i);

            // Up to 255 addresses are allowed: with 254 in the list, one more add makes the count
            // 255, this turns false and AddAddressCommand is disabled until an address is deleted.
            this.IsAddAddressEnable = new ReactiveProperty<bool>(this.EmailList.Count < 255);
            this.EmailListSubject = this.EmailList.ToCollectionChanged().Subscribe(_ => this.IsAddAddressEnable.Value = this.EmailList.Count < 255);

            // CanExecute of the command follows IsAddAddressEnable, so the cap also disables the
            // bound button.
            this.AddAddressCommand = this.IsAddAddressEnable.ToReactiveCommand();
            this.AddAddressCommand.Subscribe(_ =>
            {
                // The dialog opens with an empty address and is given IsValidEmailAddress to check
                // its input; a cancelled dialog changes nothing.
                var result = this.WindowService.ShowEmailSettingWindow(string.Empty, this.IsValidEmailAddress);
                if (!result.IsSave)
                {
                    return;
                }

                // If CheckDuplicatedItem reports a duplicate, the new address is dropped and only
                // the message is shown.
                if (this.WindowService.CheckDuplicatedItem(this.EmailList.ToList(), result.Email))
                {
                    showMessage?.Invoke(Resources.Message_Error_DuplicatedItem);
                    return;
                }

                this.EmailList.Add(result.Email);
            });

            // The command can execute only while an address is selected.
            this.EditAddressCommand = this.SelectedEmail.Select(x => x != null).ToReactiveCommand();
            this.EditAddressCommand.Subscribe(_ =>
            {
                // The position is found before the dialog opens, so the replacement lands where
                // the selected address was.
                var index = this.EmailList.IndexOf(this.SelectedEmail.Value);
                var result = this.WindowService.ShowEmailSettingWindow(this.SelectedEmail.Value, this.IsValidEmailAddress);
                // A save is ignored when the selected text is no longer in the list.
                if (!result.IsSave || index < 0)
                {
                    return;
                }

                // The edited item's index is passed to the duplicate check along with the new
                // address.
                if (this.WindowService.CheckDuplicatedItem(this.EmailList.ToList(), result.Email, index))
                {
                    showMessage?.Invoke(Resources.Message_Error_DuplicatedItem);
                    return;
                }

                // Assigning by index keeps the address order and raises a collection change, which
                // re-evaluates the 255 cap.
                this.EmailList[index] = result.Email;
            });

            this.DeleteAddressCommand = new ReactiveCommand<object>();
            this.DeleteAddressCommand.Subscribe(parameter =>
            {
                // The parameter is expected to be the selected items as a list; any other value
                // deletes nothing.
                if (parameter is System.Collections.IList items)
                {
                    // Non-string entries are skipped, and the loop runs over the ToList snapshot,
                    // so changes to the passed list while addresses are removed do not affect it;
                    // Remove drops the first matching address for each name.
                    items.OfType<string>().ToList().ForEach(n => this.EmailList.Remove(n));
                }
            });

            this.CloseCommand = new ReactiveCommand();
            // Closing only runs the callback; nothing is written to the profile and _isAccept
            // stays false.
            this.CloseCommand.Subscribe(() => closeAction?.Invoke());

            this.OkCommand = new ReactiveCommand();
            this.OkCommand.Subscribe(() =>
            {
                // Validation runs before anything is written, so a failed OK leaves the profile
                // copy's addresses, language and flag untouched.
                var (isValid, message) = this.CheckSetting();
                if (!isValid)
                {
                    showMessage?.Invoke(message);
                    return;
                }

                // The address list goes through the same CheckAndSet helper that
                // IsValidEmailAddress uses.
                this.Profile.CheckAndSet(p => p.EmailTo, this.EmailList.ToList());
                this.Profile.Lang = this.SelectedLanguage.Value;
                this.Profile.SettingSendMailResolved = this.IsSettingSendMailResolved.Value;
                // The profile is fully updated before the accept flag is set and the dialog is
                // closed, so a caller reading GetSetting after close sees the final values.
                this._isAccept = true;
                closeAction?.Invoke();
            });
        }

        /// <summary>
        /// Names that count as duplicates of this profile's name; CheckSetting calls Contains on it
        /// without a null check, so it must be set before OkCommand runs.
        /// </summary>
        public List<String> ExistProfileNames { get; set; }

        /// <summary> IObserverを解放 </summary>
        public void DisposeIObservable()
        {
            this.EmailListSubject?.Dispose();
        }
        /// <summary>
        /// Email形式チェック true : チェック正常.  false : チェック異常
        /// </summary>
        /// <param name="emailAddress">Emailアドレス</param>
        /// <returns></returns>
        public bool IsValidEmailAddress(string emailAddress)
        {
            // Validates by writing a one-address list into a fresh, throwaway profile and treating
            // a helper result of 0 as valid, so the edited copy is never touched by the check.
            return ConfigurationPropertySetHelper.CheckAndSet(new ConfigurationSectionDeviceStatusProfile(), p => p.EmailTo, new List<string> { emailAddress }) == 0;
        }
        /// <summary>
        /// 設定値取得
        /// </summary>
        /// <returns></returns>
        public (bool isAccept, ConfigurationSectionDeviceStatusProfile profile) GetSetting()
        {
            // The profile is returned even when isAccept is false, so callers should check the
            // flag before using it.
            return (this._isAccept, this.Profile);
        }

        private (bool IsValid, string Message) CheckSetting()
        {
            // Each error keeps a title and a description, but only the titles go into the message.
            var errors = new List<(string title, string Description)>();

            // Only an empty name is caught here, not a null one.
            if (this.ProfileName.Value == string.Empty)
            {
                errors.Add((Resources.Common_TextBlock_ProfileName_Mess, Resources.Message_Error_NoProfileName));
            }
            // Contains uses default string equality, so a name that differs only in case from an
            // existing one passes.
            if (this.ExistProfileNames.Contains(this.ProfileName.Value))
            {
                errors.Add((Resources.Common_TextBlock_ProfileName_Mess, Resources.Message_Error_DuplicatedProfileName));
            }
            if (this.EmailList.Count == 0)
            {
                errors.Add((Resources.Common_Label_To_Mess, Resources.Message_Error_NoAddress));
            }
            // The sender is checked only when the sender option is on.
            if (this.IsEmailFromEnable.Value && !IsValidEmailAddress(this.EmailFrom.Value))
            {
                errors.Add((Resources.Common_Label_From_Mess, Resources.Message_Error_InvalidAddress));
            }

            if (errors.Count != 0)
            {
                // Example: with no name and no addresses the message is the check-setting header,
                // a blank line, then the profile-name title and the To title on separate lines.
                var message = Resources.Message_Error_CheckSetting + Environment.NewLine + Environment.NewLine
                              + string.Join(Environment.NewLine, errors.Select(e => e.title ?? ""));

                return (false, message);
            }

            return (true, string.Empty);
        }

        /// <summary>
        /// Builds the flat checkbox list: plain items bound to profile properties, two groups
        /// (belt, waste box) with a root and two depth-2 children, three more plain items, and an
        /// "All" item inserted at the top. Roots are found by IndentDepth 1; First throws if a
        /// group has no such item.
        /// </summary>
        private IReadOnlyList<ISettingCheckItemViewModel> CreateSettings(ConfigurationSectionDeviceStatusProfile profile)
        {
            var settings = new List<ISettingCheckItemViewModel>
            {
                //トナー関連
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_TonerInkLow, profile, nameof(profile.StatusTonerInkLow)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceTonerInk, profile, nameof(profile.StatusReplaceTonerInk)),
                //ドラム関連
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceDrum, profile, nameof(profile.StatusReplaceDrum)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_UserWarning, profile, nameof(profile.StatusConsumableWarningsUserRepairable)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_UserError, profile, nameof(profile.StatusConsumableErrorsUserRepairable)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_EngineerWarning, profile, nameof(profile.StatusConsumableWarningsRequiresServiceEngineer)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_EngineerError, profile, nameof(profile.StatusConsumableErrorsRequiresServiceEngineer)),

                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_CoverOpen, profile, nameof(profile.StatusCoverOpen)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_Jam, profile, nameof(profile.StatusPaperJam)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_MemoryError, profile, nameof(profile.StatusMemoryErrors)),

                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_InputError, profile, nameof(profile.StatusPaperInputErrors)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_OutputError, profile, nameof(profile.StatusPaperOutputErrors)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_InstallError, profile, nameof(profile.StatusInstallationErrors)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_HardwareError, profile, nameof(profile.StatusHardwareErrors)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_MiscellError, profile, nameof(profile.StatusMiscErrors)),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_DrumStop, profile, nameof(profile.StatusStopDrum)),
            };

            var beltSettings = new List<ISettingCheckItemViewModel>
            {
                //ベルト関連
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_Belt, profile.StatusBeltNearEnd && profile.StatusReplaceBelt),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_BeltEnd, profile, nameof(profile.StatusBeltNearEnd), 2),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceBelt, profile, nameof(profile.StatusReplaceBelt), 2),
            };
            var beltRoot = beltSettings.First(n => n.IndentDepth == 1);
            var beltChild = beltSettings.Where(n => n.IndentDepth == 2).ToList();

            var wasteBoxSettings = new List<ISettingCheckItemViewModel>
            {
                //廃トナー関連
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_WasteBoxTank, profile.StatusreplaceWastebox && profile.StatusWasteboxNearEnd),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_WasteTonerTank, profile, nameof(profile.StatusWasteboxNearEnd), 2),
                new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceWaste, profile, nameof(profile.StatusreplaceWastebox), 2),
            };
            var wasteBoxRoot = wasteBoxSettings.First(n => n.IndentDepth == 1);
            var wasteBoxChild = wasteBoxSettings.Where(n => n.IndentDepth == 2).ToList();

            settings.AddRange(beltSettings);
            settings.AddRange(wasteBoxSettings);
            settings.Add(new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceFuser, profile, nameof(profile.StatusReplaceFuser)));
            settings.Add(new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_ReplaceLaser, profile, nameof(profile.StatusReplaceLaser)));
            settings.Add(new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_ReplacePf, profile, nameof(profile.StatusReplacePfkit)));

            // Null counts as unchecked here, so "All" starts checked only when every item in the
            // list is checked.
            var all = settings.All(p => p.IsChecked.Value ?? false);
            var allEvent = new SettingCheckItemViewModel(Resources.SendDeviceStatusSettingDlg_CheckBox_All, all, 0);
            // Every item except depth 0 is a target, including group roots and their children;
            // "All" is not yet in the list, so it is not its own target.
            var allTargets = settings.Where(n => n.IndentDepth != 0).ToList();

            // "All" is wired before the groups, so the immediate re-evaluation triggered by the
            // group subscriptions below already feeds changes of the roots into "All".
            this.Subscribe(allEvent, allTargets);

            // Inserting after wiring only affects display order.
            settings.Insert(0, allEvent); // 一番最初に追加

            this.Subscribe(wasteBoxRoot, wasteBoxChild);
            this.Subscribe(beltRoot, beltChild);

            return settings;
        }

        /// <summary>
        /// Links a parent checkbox to its children. The child handler sets the parent to true when
        /// all children are checked, null (indeterminate) when some are, and false when none are.
        /// The parent handler pushes true or false down to every child and leaves them alone on
        /// null. ReactiveProperty ignores assigning the value it already holds, which stops the two
        /// handlers from feeding each other endlessly.
        /// </summary>
        private void Subscribe<T>(T setting, List<T> childSettings) where T : ISettingCheckItemViewModel
        {
            childSettings.ForEach(n =>
            {
                n.IsChecked.Subscribe(x =>
                {
                    if (childSettings.Any())
                    {
                        if (childSettings.All(child => child.IsChecked.Value ?? false))
                        {
                            setting.IsChecked.Value = true;
                            return;
                        }
                    }

                    // Example: belt near-end checked and replace-belt unchecked gives the belt
                    // root null, which in turn makes "All" null, since not all of its targets are
                    // true.
                    setting.IsChecked.Value = childSettings.Any(child => child.IsChecked.Value ?? false) ? null : new bool?(false);
                });
            });

            setting.IsChecked.Subscribe(x =>
            {
                // Null is treated as not true and also fails the false test below, so an
                // indeterminate parent never overwrites its children.
                if (x ?? false)
                {
                    childSettings.ForEach(n => { n.IsChecked.Value = true; });
                }
                else if (x == false)
                {
                    childSettings.ForEach(n => { n.IsChecked.Value = false; });
                }
            });
        }

        /// <summary>
        /// Applies the same validation as IsValidEmailAddress to the sender, without regard to
        /// IsEmailFromEnable, unlike CheckSetting.
        /// </summary>
        public bool CheckEmailFrom()
        {
            if (!this.IsValidEmailAddress(this.EmailFrom.Value))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
