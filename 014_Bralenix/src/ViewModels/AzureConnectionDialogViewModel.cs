/*
 * Edits a copy of an Azure storage profile in a dialog and hands the edited copy back only if the
 * user confirmed. OK is enabled when the profile is active with both URIs filled in, or when it is
 * inactive and not new. Running OK rejects URIs already used by another active profile, then runs
 * a connection check, and only then closes the window. GetResult writes the bound values into the
 * copy, so it is meant to be read after the window has closed.
 */
using Umbrella.Common.Util;
using Bralenix.Models;
using Bralenix.Models.Azure;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Log;
using log = Bralenix.Properties.Resources;

namespace Bralenix.ViewModels
{

    public class AzureConnectionDialogViewModel : ViewModel
    {
        private readonly Window _ownerWindow;
        private readonly ConfigurationControl _config;
        private ConfigurationSectionAzureProfile AzureProfile { get; }
        private readonly CheckUri _checkUri;

        public ReactiveCommand OkCommand { get; }
        public ReactiveProperty<bool> IsEnabled { get; set; } = new ReactiveProperty<bool>(true);
        private bool IsAccept { get; set; }

        public ReactiveProperty<string> BlobUri { get; set; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> TableUri { get; set; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        /// <summary>コンストラクター</summary>
        /// <param name="ownerWindow">([u]オーナーウィンドウ)</param>
        /// <param name="azureProfile">([u]プロファイル)</param>
        /// <param name="config">([i]現在の設定情報)</param>
        public AzureConnectionDialogViewModel(Window ownerWindow, ConfigurationSectionAzureProfile azureProfile, ConfigurationControl config, Subject<bool> closeSubject, bool isNewProfile)
        {
            _checkUri = new CheckUri(false, closeSubject);
            _ownerWindow = ownerWindow;
            _config = config;
            // Working on a deep copy leaves the caller's profile untouched on cancel; edits reach
            // the caller only through the copy returned by GetResult.
            AzureProfile = DeepCopyHelper.DeepCopy(azureProfile);
            IsEnabled.Value = AzureProfile.Active;
            BlobUri.Value = AzureProfile.BlobUri;
            TableUri.Value = AzureProfile.TableUri;
            // && binds tighter than ||. For example, active with a blob URI but an empty table URI
            // gives false. Inactive on an existing profile gives true even with empty URIs, so a
            // profile can be switched off. Inactive on a new profile gives false.
            OkCommand = IsEnabled.CombineLatest(BlobUri, TableUri, (isEnable, blobUri, tableUri)
                => isEnable && !string.IsNullOrEmpty(blobUri) && !string.IsNullOrEmpty(tableUri) ||
                   !isEnable && !isNewProfile
            ).ToReactiveCommand(true);

            OkCommand.Subscribe(Upload);
            CloseCommand.Subscribe(Cancel);
        }

        /// <summary>アップロード</summary>
        private async void Upload()
        {
            // An inactive profile skips both the duplicate test and the connection check and is
            // accepted as it is.
            if (IsEnabled.Value)
            {
                // ?以降は含めない
                string blob = BlobUri.Value?.Split('?')[0];
                // Everything from the first '?' on is dropped, so URIs that differ only in their
                // query part compare as equal below.
                string table = TableUri.Value?.Split('?')[0];

                bool sameBlob = false;
                bool sameTable = false;
                string overlapString = string.Empty;

                _config.SectionAzureProfile?.Where(p => p.Active).ForEach(azureProfile =>
                {
                    // The profile being edited is skipped by id, case-insensitively, so it never
                    // collides with its own saved entry.
                    if (!string.Equals(azureProfile.ProfileId, AzureProfile.ProfileId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // ?以降は含めない
                        if (string.Equals(azureProfile.BlobUri.Split('?')[0], blob, StringComparison.InvariantCultureIgnoreCase))
                        {
                            sameBlob = true;
                        }

                        if (string.Equals(azureProfile.TableUri.Split('?')[0], table, StringComparison.InvariantCultureIgnoreCase))
                        {
                            sameTable = true;
                        }
                    }
                });

                if (sameBlob)
                {
                    // Each duplicated URI is appended under its kind, so the error names Blob,
                    // Table or both.
                    overlapString += $"\nBlob:\n{blob}";
                }

                if (sameTable)
                {
                    overlapString += $"\nTable:\n{table}";
                }

                if (sameBlob || sameTable)
                {
                    new MainWindowService().ShowErrorDialog(log.Message_Error_SameBlobTable + "\n" + overlapString, _ownerWindow);
                    return;
                }

                // The connection check is reached only when no duplicate was found; a failed check
                // returns without setting IsAccept, so the dialog stays open.
                if (!await this._checkUri.ConnectionCheck(this.BlobUri.Value, this.TableUri.Value, this._config))
                {
                    return;
                }
            }

            IsAccept = true;
            // Unlike Cancel, DialogResult is not set here; callers learn the outcome through
            // GetResult.
            _ownerWindow.Close();
        }

        /// <summary>キャンセル</summary>
        private void Cancel()
        {
            IsAccept = false;
            _ownerWindow.DialogResult = false;
            _ownerWindow.Close();
        }

        /// <summary> 取得</summary>
        /// <returns>(Item1=OKが押された/キャンセルが押された/プロファイル)</returns>
        public (bool, ConfigurationSectionAzureProfile) GetResult()
        {
            if (!IsAccept)
            {
                // A declined dialog yields no profile.
                return (false, null);
            }

            AzureProfile.Active = IsEnabled.Value;
            // Null URIs are passed on as empty strings.
            ConfigurationPropertySetHelper.CheckAndSet(AzureProfile, ap => ap.BlobUri, BlobUri.Value ?? string.Empty);
            ConfigurationPropertySetHelper.CheckAndSet(AzureProfile, ap => ap.TableUri, TableUri.Value ?? string.Empty);

            return (true, AzureProfile);
        }
    }
}
