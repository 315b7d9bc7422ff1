using System.Diagnostics;
using System.IO;
using System.Windows;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels
{
    public class InformationViewModel : ViewModel
    {
        /// <summary>
        /// Starts visible; nothing in this class changes it.
        /// </summary>
        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);
        public ReactiveCommand OpenApplicationLogCommand { get; } = new ReactiveCommand();
        public ReactiveCommand OpenInformationDialogCommand { get; } = new ReactiveCommand();
        public ReactiveCommand OpenSoftwareUpdateDialogCommand { get; } = new ReactiveCommand();
        public ReactiveCommand OpenLicenseDialogCommand { get; } = new ReactiveCommand();

        public InformationViewModel(IApplicationSettingWindowService service, IProcessingWindowService checkingAppliUpdateWindowService)
        {
            this.OpenApplicationLogCommand.Subscribe(() =>
                                                     {
                                                         // The folder is created when missing so Explorer is
                                                         // given a path that exists.
                                                         var folderPath = AppInfo.UserFolder + @"\applilog\";
                                                         if (!Directory.Exists(folderPath))
                                                         {
                                                             Directory.CreateDirectory(folderPath);
                                                         }

                                                         // Starts Explorer as a separate process on the
                                                         // folder; nothing waits for it.
                                                         Process.Start("explorer.exe", folderPath);
                                                     });

            this.OpenInformationDialogCommand.Subscribe(() =>
                                                        {
                                                            // A new service instance is used here rather than
                                                            // the injected one.
                                                            var serviceInstance = new ApplicationSettingWindowService();
                                                            serviceInstance.ShowInformationDialog(
                                                                                                  AppInfo.GetProductName(AppInfo
                                                                                                       .Pro4RegistryPath),
                                                                                                  AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath),
                                                                                                  AppInfo.GetCopyRight(AppInfo.Pro4RegistryPath));
                                                        });
            
            this.OpenSoftwareUpdateDialogCommand.Subscribe(() =>
                                                  {
                                                      checkingAppliUpdateWindowService.ShowDialog();
                                                  });

            // The handler casts the injected service to ApplicationSettingWindowService, so any
            // other implementation makes the cast throw InvalidCastException when the command
            // runs.
            this.OpenLicenseDialogCommand.Subscribe(() =>
                                                    {
                                                        ((ApplicationSettingWindowService)service).ShowLicenseDialog();
                                                    });
        }
    }
}
