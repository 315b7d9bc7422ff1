/*
 * Edits a deep copy of one Azure profile in a modal dialog. The constructor loads the profile's
 * name and four interval values into bindable properties. UploadCommand is enabled only while the
 * name is not blank; when run, it rejects names already in the supplied group list, otherwise it
 * marks the dialog accepted and closes the owner window with a true result. CloseCommand closes
 * the window with a false result. After the window closes, GetResult writes the edited values into
 * the copy and returns it, but only if the dialog was accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Models;
using Bralenix.Properties;
using ReactiveProperty = Reactive.Bindings.ReactiveProperty;
using ReactiveCommand = Reactive.Bindings.ReactiveCommand;
namespace Bralenix.ViewModels;

public class AzureProfileDialogViewModel : ViewModel
{
    public ReactiveProperty<string> ProfileName { get; set; } = new();
    public ReactiveProperty<int> AzurePollingPeriod { get; set; } = new();
    public ReactiveProperty<int> DeviceLogPeriod { get; set; } = new();
    public ReactiveProperty<int> NetworkPeriod { get; set; } = new();
    public ReactiveProperty<int> UsbPeriod { get; set; } = new();
    public ReactiveCommand CloseCommand { get; } = new();
    public ReactiveCommand UploadCommand { get; }

    private ConfigurationSectionAzureProfile AzureProfile { get; }
    private bool IsAccept { get; set; }
    private readonly Window _ownerWindow;
    private readonly IEnumerable<string> _existGroupList;
    public AzureProfileDialogViewModel(Window ownerWindow,
                                       ConfigurationSectionAzureProfile azureProfile,
                                       IEnumerable<string> groupNames,
                                       Action<string> showMessage)
    {
        _ownerWindow = ownerWindow;
        // Edits go to the copy, so the caller's profile stays untouched when the dialog is
        // cancelled or a duplicate name is rejected.
        AzureProfile = DeepCopyHelper.DeepCopy(azureProfile);
        _existGroupList = groupNames;

        ProfileName.Value = AzureProfile.ProfileName;
        AzurePollingPeriod.Value = AzureProfile.ConnectionPollingInterval;
        DeviceLogPeriod.Value = AzureProfile.ConnectionLogInterval;
        NetworkPeriod.Value = AzureProfile.ClientNetworkInterval;
        UsbPeriod.Value = AzureProfile.ClientUsbInterval;

        // CanExecute follows the name: "  " or null disables Upload, while "Prod" enables it.
        UploadCommand = ProfileName.Select(n => !string.IsNullOrWhiteSpace(n))
                                   .ToReactiveCommand();
        UploadCommand.Subscribe(() =>
        {
            var (isValid,message) = CheckSettingsValid();
            if (!isValid)
            {
                // On a duplicate name the dialog stays open and only the message callback runs;
                // with a null callback nothing is shown.
                showMessage?.Invoke(message);
                return;
            }
            // IsAccept is set before closing because GetResult reads it after the window is gone.
            IsAccept = true;
            _ownerWindow.DialogResult = true;
            _ownerWindow.Close();
        });
        CloseCommand.Subscribe(Cancel);
    }

    private (bool isValid, string message) CheckSettingsValid()
    {
        // Contains uses default string equality, which is case-sensitive: with "Prod" in the list,
        // "Prod" is rejected but "prod" passes.
        return _existGroupList.Contains(ProfileName.Value) ? (false, Resources.Message_Error_DuplicatedProfileName) : (true, string.Empty);
    }

    private void Cancel()
    {
        IsAccept = false;
        _ownerWindow.DialogResult = false;
        _ownerWindow.Close();
    }

    public (bool result, ConfigurationSectionAzureProfile azureProfile) GetResult()
    {
        if (!IsAccept)
        {
            // Nothing is written back on cancel, and the second element is the type's default.
            return (false, default);
        }

        // The values are copied into the deep copy only here, so the returned object reflects the
        // bindings at the moment GetResult is called.
        ConfigurationPropertySetHelper.CheckAndSet(AzureProfile, ap => ap.ProfileName, ProfileName.Value);
        ConfigurationPropertySetHelper.CheckAndSet(AzureProfile, ap => ap.ConnectionPollingInterval, AzurePollingPeriod.Value);
        ConfigurationPropertySetHelper.CheckAndSet(AzureProfile, ap => ap.ConnectionLogInterval, DeviceLogPeriod.Value);
        ConfigurationPropertySetHelper.CheckAndSet(AzureProfile, ap => ap.ClientNetworkInterval, NetworkPeriod.Value);
        ConfigurationPropertySetHelper.CheckAndSet(AzureProfile, ap => ap.ClientUsbInterval, UsbPeriod.Value);
        return (true, AzureProfile);
    }
}
