/*
 * Backs the EULA window. The close command runs the action supplied by the caller.
 * VisibilityByArea is visible only when the default configuration loads and names Japanese as the
 * UI language. It stays visible when loading fails.
 */
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Livet;
using Reactive.Bindings;
using System;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels
{
    public class EulaWindowViewModel : ViewModel
    {
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public ReactiveProperty<System.Windows.Visibility> VisibilityByArea { get; }

        public EulaWindowViewModel(Action closeAction)
        {
            CloseCommand.Subscribe(closeAction);
            // configurationcontrol.xmlの読み込みに失敗したら、すべて英語で表示するために入力した文字列をそのまま表示する
            VisibilityByArea = new ReactiveProperty<System.Windows.Visibility>(System.Windows.Visibility.Visible);
            var (configurationControl, isSucceeed, _) = new ConfigurationFileLoader().LoadDefaultConfigurationControl(null, "", null, null);
            if(!isSucceeed)
            {
                return;
            }
            // Any language other than Japanese collapses the area.
            VisibilityByArea.Value = configurationControl.SectionPreferences.Lang == ConfigurationSectionPreferences.UiLanguage.Japanese ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }
}
