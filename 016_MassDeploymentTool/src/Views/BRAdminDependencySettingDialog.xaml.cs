/*
 * A settings dialog that removes its title-bar icon and copies the PasswordBox text into the view
 * model by hand on every change.
 */
using UmbrellaUIModules.Views.Helper;
using System.Windows;
using System.Windows.Controls;
using MassDeploymentTool.ViewModels;

namespace MassDeploymentTool.Views
{
    public partial class BRAdminDependencySettingDialog : Window
    {
        public BRAdminDependencySettingDialog()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is BraleNixDependencySettingDialogViewModel vm)
            {
                // The pattern match skips the copy when DataContext is of another type. Each
                // change overwrites Password.Value with the box's full current text.
                vm.BraleNixDependencySettingVM.Password.Value = ((PasswordBox)sender).Password;
            }
        }
    }
}
