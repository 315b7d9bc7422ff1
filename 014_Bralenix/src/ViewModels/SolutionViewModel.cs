/*
 * Holds the editable solution provider id and whether the solution section is shown. CheckSetting
 * decides whether the id can be saved: an empty id passes, and any other id must consist only of
 * printable ASCII characters and whitespace.
 */
using System.Text.RegularExpressions;
using System.Windows;
using static UmbrellaUIModules.ApplicationSettings.Models.RpForConfigurationSectionBaseHelper;

using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels {
  public class SolutionViewModel : ViewModel {
    public SolutionViewModel(ConfigurationSectionSolution setting, bool supportSolution = false) {
      SolutionId = setting.CreateReactiveErrorCheckedProperty(p => p.SolutionProviderId);
      // The section is shown when the setting is enabled or when the caller passes supportSolution
      // as true; otherwise it is collapsed.
      IsVisible = new ReactiveProperty<Visibility>(setting.IsEnable || supportSolution ? Visibility.Visible : Visibility.Collapsed);
    }
    public ReactiveProperty<string> SolutionId { get; }
    public ReactiveProperty<Visibility> IsVisible { get; }
    public (bool canBeSaved, string errorMessage) CheckSetting() {
      if (SolutionId.Value == string.Empty) {
        return (true, string.Empty);
      }
      // For example, "abc-01" passes, while any character outside the range 0x20 to 0x7E that is
      // not whitespace fails the save and returns the resource message.
      if (!Regex.IsMatch(SolutionId.Value, "^[\\x20-\\x7E\\s]+$")) {
        return (false, Properties.Resources.Message_Error_InvalidSolutionId);
      }
      return (true, string.Empty);
    }
  }
}
