/*
 * Code-behind for the instant task detail page: it binds the view model and plays an entry
 * animation. Once the page has loaded, it copies the device password of the task's instant task
 * into each sub view model that exists, so every sub page starts with the same password.
 */
using System.Windows;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    public partial class InstantTaskDetailPage
    {
        public InstantTaskDetailPage(IPageNavigationService pageNavigationService, InstantTaskDetailViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            this.BeginTransitAnimation(PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromRight);
        }

        // ページ読み込み完了時に入力したパスワードを各サブページに自動入力
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // This reads back the view model that the constructor set as DataContext.
            var vm = (InstantTaskDetailViewModel) DataContext;
            // When there is no instant task the password is null, and that null is still written
            // to each sub view model that exists, replacing what it held.
            var password = vm.TaskVm.Value.ActionParameter.Value.InstantTask?.DevicePassword;
            // Each sub view model is optional: only the ones that exist get the password, and the
            // missing ones are skipped.
            if (vm.SendFileSubVm.Value != null)
                vm.SendFileSubVm.Value.DevicePassword.Value = password;
            if (vm.FirmUpdateSubVm.Value != null)
                vm.FirmUpdateSubVm.Value.DevicePassword.Value = password;
            if (vm.ManageSolutionSubVm.Value != null)
                vm.ManageSolutionSubVm.Value.DevicePassword.Value = password;
            if (vm.RebootDeviceSubVm.Value != null)
                vm.RebootDeviceSubVm.Value.DevicePassword.Value = password;
            if (vm.RemotePanelSubVm.Value != null)
                vm.RemotePanelSubVm.Value.DevicePassword.Value = password;
            if (vm.ResetNetworkSettingsSubVm.Value != null)
                vm.ResetNetworkSettingsSubVm.Value.DevicePassword.Value = password;
            if (vm.EditDeviceSettingsSubVm.Value != null)
                vm.EditDeviceSettingsSubVm.Value.DevicePassword.Value = password;
            if (vm.BackupDeviceSettingsSubVm.Value != null)
                vm.BackupDeviceSettingsSubVm.Value.DevicePassword.Value = password;
            if (vm.PasswordSettingsSubVm.Value != null)
                vm.PasswordSettingsSubVm.Value.DevicePassword.Value = password;
            if (vm.EditSettingsWithEditorSubVm.Value != null)
                vm.EditSettingsWithEditorSubVm.Value.DevicePassword.Value = password;
        }
    }
}
