/*
 * Handles two main-window actions: editing an Azure profile picked from a list view, and opening a
 * task-creation page. The edited profile comes back from a connection dialog, is matched to a list
 * entry by GroupId, may trigger uploads, and is then applied; the waiting window is closed on
 * every path.
 */
using Bralenix.Models.Filtering;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Bralenix.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        /// <summary>
        /// Any argument other than a ListViewItem holding an AzureProfileVm changes nothing, but
        /// the finally block still closes the waiting window.
        /// </summary>
        public async void ChooseAzureHub(object obj)
        {
            try
            {
                // AzureProfileVmがListViewのitemだったとき、azure profileの更新
                if (obj is ListViewItem { Content: AzureProfileVm originalAzureProfileVm })
                {
                    var updatedProfileData =
                        originalAzureProfileVm.GetAzureProfileInfo();

                    var inputResult = _mainWindowService.ShowAzureConnectionDialog(updatedProfileData,
                        Configuration, _closeWaitingWindow, false);

                    if (!inputResult.Item1) return;

                    SetAzureActionEnable(inputResult.Item2.Active);
                    // The entry is matched by GroupId rather than by reference; if none matches,
                    // the edit is dropped.
                    var azureProfile =
                        AzureProfileList.Value.FirstOrDefault((n => n.GroupId.Value == originalAzureProfileVm.GroupId.Value));

                    if (azureProfile == null) return;

                    // Table settings, and the profile's devices with their model images, are
                    // uploaded only for an active profile in master mode whose TableUri changed;
                    // otherwise the profile is updated without an upload.
                    if (inputResult.Item2.Active && IsMasterMode.Value && azureProfile.GetAzureProfileInfo().TableUri !=
                        inputResult.Item2.TableUri)
                    {
                        await UploadTableSetting(inputResult.Item2, Configuration.SectionProxy,
                            _closeWaitingWindow);
                        // Devices are picked when their copied data lists this ProfileId; model
                        // names are deduplicated so each model appears once.
                        var devs = AllAzureDeviceList.Where(d => d.DeviceDataCopy.AzureProfiles.Contains(inputResult.Item2.ProfileId)).ToList();
                        await UpdateAzureDeviceRegistrationAndImageAsync(inputResult.Item2, Configuration.SectionProxy,
                            devs.Select(d => d.MachineId.Value).ToList(), devs.Select(d => d.DeviceDataCopy.ModelName).Distinct().ToList());
                    }

                    // This runs after the TableUri comparison above, which therefore still sees
                    // the old value.
                    azureProfile.UpdateAzureProfileInfo(inputResult.Item2, true);
                    AzureProfileList.ForceNotify();
                }
            }
            finally
            {
                _closeWaitingWindow.OnNext(true);
            }
        }

        private async void ShowCreateTaskPage((CreateTaskType, DeviceFilterList) x)
        {
            // ConfigureAwait(true) resumes on the captured context, so the snack bar is raised
            // there.
            var pageResult = await ShowPage(x.Item1, x.Item2, null).ConfigureAwait(true);
            if (pageResult.Item1)
            {
                ShowSnackBar(null, x.Item1, pageResult.Item2, null);
            }
        }
    }
}
