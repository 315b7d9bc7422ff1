/*
 * Holds the user's answers to a customer profile survey and syncs them with the platform: consent
 * to share information, industry, company size and reasons for use. The constructor fills the
 * choice lists from each enum and starts an asynchronous load that selects the saved answers.
 * CompareSetting checks the current choices against the last loaded data, and SavePfData writes
 * them back. An unselected industry or size, and an empty reason list, are mapped to Other both
 * when comparing and when saving.
 */
using Umbrella.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Bralenix.Models;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.CustomerProfileData;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using log = Bralenix.Properties.Resources;
namespace Bralenix.ViewModels
{
    public class SendApplicationLogViewModel : ViewModel
    {
        /// <summary>
        /// Snapshot from the last successful load. It stays null when nothing was loaded, and
        /// CompareSetting then reports a change.
        /// </summary>
        private CustomerProfileData _latestCustomerProfileData;
        public ReactiveProperty<Visibility> IsVisible { get; }
        public ReactiveProperty<bool> IsActivated { get; }
        public ReactiveProperty<SelectionIndustryTypeViewModel> SelectedIndustryType { get; }
        public ReactiveProperty<SelectionCompanySizeViewModel> SelectedCompanySize { get; }
        public ReactiveCommand OpenLicenseDialogCommand { get; } = new ReactiveCommand();
        public ReactiveCollection<SelectionIndustryTypeViewModel> IndustryTypeItems { get; } = new ReactiveCollection<SelectionIndustryTypeViewModel>();
        public ReactiveCollection<SelectionCompanySizeViewModel> CompanySizeItems { get; } = new ReactiveCollection<SelectionCompanySizeViewModel>();
        public ReactiveCollection<SelectionReasonForUsingViewModel> ReasonForUsingItems { get; } = new ReactiveCollection<SelectionReasonForUsingViewModel>();

        public SendApplicationLogViewModel(Action showEulaPpDialog, bool isVisible = true)
        {
            IsActivated = new ReactiveProperty<bool>();
            IsVisible = new ReactiveProperty<Visibility>(isVisible? Visibility.Visible : Visibility.Collapsed);         
            SelectedIndustryType = new ReactiveProperty<SelectionIndustryTypeViewModel>();
            SelectedCompanySize = new ReactiveProperty<SelectionCompanySizeViewModel>();

            // Index 0 is skipped and each index is cast straight to the enum. For an enum with
            // four values, the items are the values 1, 2 and 3.
            for (var i = 1; i < System.Enum.GetValues(typeof(IndustryType)).Length; i++)
            {
                IndustryTypeItems.Add(new SelectionIndustryTypeViewModel((IndustryType)i, false));
            }
            for (var i = 1; i < System.Enum.GetValues(typeof(CompanySize)).Length; i++)
            {
                CompanySizeItems.Add(new SelectionCompanySizeViewModel((CompanySize)i, false));
            }
            for (var i = 1; i < System.Enum.GetValues(typeof(ReasonForUsing)).Length; i++)
            {
                ReasonForUsingItems.Add(new SelectionReasonForUsingViewModel((ReasonForUsing)i, false));
            }

            // The load is not awaited, so the lists exist at once but the saved selections appear
            // later.
            GetPfData();
            OpenLicenseDialogCommand.Subscribe(showEulaPpDialog);
        }

        private async void GetPfData()
        {
            try
            {
                // 初回起動時などお客様プロファイルデータが存在しない場合は処理を抜けます。
                bool? existsData = await PlatformAccess.Instance.CompareCustomerRegistryUuid().ConfigureAwait(true);
                // A null result means no customer data exists yet, so the defaults stay and the
                // snapshot remains null.
                if (!existsData.HasValue)
                {
                    return;
                }

                var customerProfileData = await PlatformAccess.Instance.GetCustomerProfileDataAsync().ConfigureAwait(true);
                if (customerProfileData == null)
                {
                    Logger.Trace(LogCategory.Exception, log.Message_Error_ImportApplicationData_RecoveryFailed);
                    MessageUtil.ShowMessage(System.Windows.Application.Current.MainWindow, log.Common_Application_Title, log.Message_Error_ImportApplicationData_RecoveryFailed, MessageDialogViewModel.MessageType.Error, null, null);
                    return;
                }

                _latestCustomerProfileData = customerProfileData;

                IsActivated.Value = customerProfileData.IsAcceptShareInformation;
                // FirstOrDefault leaves the selection null when the saved value has no matching
                // item, for example the skipped value 0.
                SelectedIndustryType.Value = IndustryTypeItems.FirstOrDefault(x => x.Selection == customerProfileData.SelectedIndustryType);
                SelectedCompanySize.Value = CompanySizeItems.FirstOrDefault(x => x.Selection == customerProfileData.SelectedCompanySize);
                // A reason is ticked if it appears anywhere in the saved list; saved values with
                // no item are ignored.
                ReasonForUsingItems.ForEach(x => x.IsSelected.Value = customerProfileData.SelectedReasonForUsing.Any(y => y == x.Selection));
            }
            catch (Exception ex)
            {
                // Any failure is logged and shown, and whatever was set before the failure stays
                // as it is.
                Logger.Trace(LogCategory.Exception, ex.Message);
                new MainWindowService().ShowErrorDialog(ex.Message, System.Windows.Application.Current.MainWindow);
            }
        }

        public bool CompareSetting()
        {
            // Returns true only when nothing differs from the snapshot.
            if (this._latestCustomerProfileData == null)
            {
                return false;
            }

            // 設定変更がないか比較判定します 共有情報への同意
            if (IsActivated.Value != this._latestCustomerProfileData.IsAcceptShareInformation)
            {
                return false;
            }
            // 設定変更がないか比較判定します 「業種」
            if (this.GetSelectedIndustryType() != this._latestCustomerProfileData.SelectedIndustryType)
            {
                return false;
            }

            // 設定変更がないか比較判定します 「会社の規模」
            if (this.GetSelectedCompanySize() != this._latestCustomerProfileData.SelectedCompanySize)
            {
                return false;
            }

            // 設定変更がないか比較判定します 「主な使用用途」
            if (!this.GetSelectedReasonForUsing().SequenceEqual(this._latestCustomerProfileData.SelectedReasonForUsing))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The save is started without callers being able to await it.
        /// </summary>
        public async void SavePfData()
        {
            await PlatformAccess.Instance.SetCustomerInputData(
                IsActivated.Value,
                this.GetSelectedIndustryType(),
                this.GetSelectedCompanySize(),
                this.GetSelectedReasonForUsing()).ConfigureAwait(true);
        }

        // 適用ボタン以外から呼び出されているため、「UUIDだけリセットする」用のメソッドを作成しました。
        public async void OnlyResetUuid()
        {
            await PlatformAccess.Instance.ResetCustomerRegistryUuid().ConfigureAwait(true);
        }

        private IndustryType GetSelectedIndustryType()
        {
            // No selection counts as Other.
            return SelectedIndustryType.Value != null ? SelectedIndustryType.Value.Selection : IndustryType.Other;
        }

        private CompanySize GetSelectedCompanySize()
        {
            return SelectedCompanySize.Value != null ? SelectedCompanySize.Value.Selection : CompanySize.Other;
        }

        private List<ReasonForUsing> GetSelectedReasonForUsing()
        {
            var reasonForUsing = ReasonForUsingItems.Where(x => x.IsSelected.Value).Select(x => x.Selection).ToList();
            // An empty selection becomes a single Other, so the list saved or compared is never
            // empty.
            return reasonForUsing.Count == 0 ? new List<ReasonForUsing> { ReasonForUsing.Other } :  reasonForUsing;
        }
    }
}
