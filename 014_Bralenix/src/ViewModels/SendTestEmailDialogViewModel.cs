/*
 * Backs a dialog that asks for an email address to send a test message to. Accept is enabled only
 * while the typed address passes validation. Accept and cancel both run the supplied close action,
 * but only accept sets the flag that GetResult returns with the address.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;

#endregion

namespace Bralenix.ViewModels;

internal class SendTestEmailDialogViewModel : ViewModel
{
    public ReactiveCommand                    AcceptCommand      { get; }
    private bool                              IsAccept           { get; set; } = false;
    public  ReactiveProperty<string>          EmailAddress       { get; } = new(string.Empty);
    public ReactiveCommand                    CancelCommand      { get; } = new ReactiveCommand();

    public SendTestEmailDialogViewModel(Action closeAction)
    {
        // The true argument sets the command's initial executable state, and each address the
        // property emits then re-enables or disables it.
        AcceptCommand = EmailAddress.Select(IsValidEmailAddress).ToReactiveCommand(true);
        AcceptCommand.Subscribe(_ =>
                                {
                                    // The flag is set before closing, so a caller that reads
                                    // GetResult after the dialog closes sees the acceptance.
                                    IsAccept = true;
                                    closeAction();
                                });
        CancelCommand.Subscribe(_ => closeAction());
    }

    public bool IsValidEmailAddress(string emailAddress)
    {

        // A fresh profile's CheckAndSet is given a one-item list for EmailTo, and a result of zero
        // counts as valid.
        return new ConfigurationSectionDeviceStatusProfile().CheckAndSet(p => p.EmailTo, new List<string>() { emailAddress }) == 0;
    }

    /// <summary>
    /// After cancel the flag stays false, but the typed address is still returned.
    /// </summary>
    public (bool isAccept, string emailAddress) GetResult()
    {
        return (IsAccept, EmailAddress.Value);
    }
}
