using System.Net.NetworkInformation;
using System.Windows;
using Bralenix.Models.Filtering;
using Umbrella.Common.ApplicationCommunication;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Views.Pages;
using Reactive.Bindings;
using Umbrella.Common.Data.Device;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// Holds the proxy and e-mail server settings sections shared between views. Each property
    /// starts with a new empty section, so Value is not null after construction.
    /// </summary>
    public class ApplicationSettingsShareViewModel
    {
        public ReactiveProperty<ConfigurationSectionProxy> SectionProxy { get; } = new ReactiveProperty<ConfigurationSectionProxy>(new ConfigurationSectionProxy());
        public ReactiveProperty<ConfigurationSectionEmailServerSettings> SectionEmailServerSettings { get; } = new ReactiveProperty<ConfigurationSectionEmailServerSettings>(new ConfigurationSectionEmailServerSettings());
    }
}
