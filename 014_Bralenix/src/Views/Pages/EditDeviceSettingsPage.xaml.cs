using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// EditDeviceSettingsPage.xaml の相互作用ロジック
    /// </summary>
    public partial class EditDeviceSettingsPage : Page
    {
        #region Properties

        // ページ表示制御
        private IPageNavigationService Service { get; }


        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="vm"></param>
        public EditDeviceSettingsPage(EditDeviceSettingsPageViewModel vm)
        {
            // The view model is assigned before the XAML loads so the settings bindings resolve at
            // creation.
            DataContext = vm;
            InitializeComponent();
        }

        /// <summary>
        /// Runs the slide-in from the right whenever the root Grid is loaded.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            PageStyleAnimationHelper.BeginTransitAnimation(
                this,
                PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromRight
            );
        }

        /// <summary>
        /// The address boxes show the view model's addresses; what is typed is parsed back through
        /// the view model (text that is no address becomes 0.0.0.0).
        /// </summary>
        private void IpTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var vm = (EditDeviceSettingsPageViewModel)DataContext;
            var address = vm.StringToIpAddress(((TextBox)sender).Text);
            if (sender == IpTextBox) vm.IpAddress.Value = address;
            else if (sender == SubnetMaskTextBox) vm.SubnetMask.Value = address;
            else vm.Gateway.Value = address;
        }
    }
}
