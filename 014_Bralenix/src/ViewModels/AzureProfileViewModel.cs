/*
 * Holds the state of the Azure connection settings tab. Unless the Azure connect section's mode is
 * Master, the constructor returns at once and the tab stays collapsed. In Master mode it
 * deep-copies the first Azure profile, or creates a new one when there is none, and loads its
 * values into bindable properties. It also wires ConnectionCheckCommand so it is enabled while
 * IsEnabled is true and checks the entered URIs against the settings supplied by the callback.
 * CheckSetting validates the URIs, GetSetting writes the edits back into the copy, and
 * UpdateClientSettingDisplay refreshes the interval fields from another profile.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Models.Azure;
using Bralenix.Properties;
using ReactiveProperty = Reactive.Bindings.ReactiveProperty;
using ReactiveCommand = Reactive.Bindings.ReactiveCommand;
namespace Bralenix.ViewModels
{
    public class AzureProfileViewModel
    {
        /// <summary>
        /// Collapsed until the constructor finds Master mode.
        /// </summary>
        public ReactiveProperty<Visibility> AzureConnectVisibility { get; } = new(Visibility.Collapsed,Reactive.Bindings.ReactivePropertyMode.Default);
        public ReactiveProperty<bool> IsEnabled { get; } = new();
        public ReactiveProperty<string> BlobUri { get; } = new(string.Empty,Reactive.Bindings.ReactivePropertyMode.Default);
        public ReactiveProperty<string> TableUri { get; } = new(string.Empty,Reactive.Bindings.ReactivePropertyMode.Default);
        public ReactiveProperty<ModeFilter> Mode { get; } = new();
        public ReactiveProperty<string> ClientName { get; } = new(string.Empty,Reactive.Bindings.ReactivePropertyMode.Default);
        public ReactiveProperty<int> ClientPollingInterval { get; } = new();
        public ReactiveProperty<int> LogInterval { get; } = new();
        public ReactiveProperty<int> ClientNetworkInterval { get; } = new();
        public ReactiveProperty<int> ClientUsbInterval { get; } = new();
        public ReactiveCommand ConnectionCheckCommand { get; } = new();

        private readonly ConfigurationSectionAzureProfile _azureProfile;

        public AzureProfileViewModel(
            ConfigurationControl config,
            Func<ConfigurationControl> getCurrentSetting)
        {
            // Created before the mode check but used only by the connection-check handler.
            var checkUri = new CheckUri();
            // On the early return, ConnectionCheckCommand keeps its initial instance with no
            // handler, and _azureProfile is not assigned.
            if (config.SectionAzureConnect.Mode != ModeFilter.Master)
            {
                return;
            }

            AzureConnectVisibility.Value = Visibility.Visible;
            // Only the first profile of the section is edited; later entries are not read by this
            // view model.
            _azureProfile = config.SectionAzureProfile.FirstOrDefault() == null
                                ? new ConfigurationSectionAzureProfile()
                                : DeepCopyHelper.DeepCopy(
                                    config.SectionAzureProfile.FirstOrDefault());


            ClientPollingInterval.Value = _azureProfile.ConnectionPollingInterval;
            ClientName.Value = _azureProfile.ModeClientName;
            IsEnabled.Value = _azureProfile.Active;
            BlobUri.Value = _azureProfile.BlobUri;
            TableUri.Value = _azureProfile.TableUri;
            // Mode comes from the connect section, not the profile, and CheckSetting branches on
            // it.
            Mode.Value = config.SectionAzureConnect.Mode;
            LogInterval.Value = _azureProfile.ConnectionLogInterval;
            ClientNetworkInterval.Value = _azureProfile.ClientNetworkInterval;
            ClientUsbInterval.Value = _azureProfile.ClientUsbInterval;
            //IsEnabled有効化で接続確認できるようにする
            ConnectionCheckCommand = IsEnabled.Select(x => x).ToReactiveCommand();
            // getCurrentSetting is called on each execution, so the check sees the settings as
            // they are at that moment rather than at construction.
            ConnectionCheckCommand.Subscribe(async tag =>
            {
                await checkUri.ConnectionCheck(BlobUri.Value, TableUri.Value, getCurrentSetting());
            });
        }
        public (bool check, string caption, string content, string individualMessage) CheckSetting()
        {
            // URIs are validated only in Master mode with Azure enabled. For example, enabled with
            // an empty TableUri fails, while disabled with both empty passes. IsNullOrEmpty lets a
            // whitespace-only URI pass.
            if (Mode.Value == ModeFilter.Master)
            {
                if (IsEnabled.Value)
                {
                    if (string.IsNullOrEmpty(BlobUri.Value) ||
                        string.IsNullOrEmpty(TableUri.Value))
                    {
                        // Returns the tab caption, the main error message and its detail so the
                        // caller can show the error against the right tab.
                        return (false,
                            Resources.ApplicationSettingsDlg_TabItem_AzureConnect,
                            Resources.Message_Error_EmptyUri,
                            Resources.Message_Error_EmptyUriInfo
                            );
                    }
                }
            }
            return (true, string.Empty, string.Empty, string.Empty);
        }

        public ConfigurationSectionAzureProfile GetSetting()
        {
            // Active is assigned directly, while the other fields go through CheckAndSet; Mode and
            // ProfileName are not written here.
            _azureProfile.Active = IsEnabled.Value;
            ConfigurationPropertySetHelper.CheckAndSet(_azureProfile, x => x.BlobUri, BlobUri.Value);
            ConfigurationPropertySetHelper.CheckAndSet(_azureProfile, x => x.TableUri, TableUri.Value);
            ConfigurationPropertySetHelper.CheckAndSet(_azureProfile, x => x.ConnectionLogInterval, LogInterval.Value);
            ConfigurationPropertySetHelper.CheckAndSet(_azureProfile, x => x.ClientNetworkInterval, ClientNetworkInterval.Value);
            ConfigurationPropertySetHelper.CheckAndSet(_azureProfile, x => x.ClientUsbInterval, ClientUsbInterval.Value);
            ConfigurationPropertySetHelper.CheckAndSet(_azureProfile, x => x.ConnectionPollingInterval, ClientPollingInterval.Value);
            ConfigurationPropertySetHelper.CheckAndSet(_azureProfile, x => x.ModeClientName, ClientName.Value);
            // Every call returns the same instance, updated in place.
            return _azureProfile;
        }
        /// <summary>
        /// Only the four interval fields are refreshed; the name, URIs and enabled flag keep their
        /// edited values.
        /// </summary>
        public void UpdateClientSettingDisplay(ConfigurationSectionAzureProfile profile)
        {
            ClientPollingInterval.Value = profile.ConnectionPollingInterval;
            ClientNetworkInterval.Value = profile.ClientNetworkInterval;
            ClientUsbInterval.Value = profile.ClientUsbInterval;
            LogInterval.Value = profile.ConnectionLogInterval;
        }
    }
}
