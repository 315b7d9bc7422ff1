/*
 * Contract for moving the main window between the task creation, task detail and task settings
 * pages, and back to the main page. Each page receives the services, device lists, configuration
 * and callbacks it needs as parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Models.Filtering;
using Bralenix.ViewModels;
using Bralenix.ViewModels.ContentVMs;

namespace Bralenix.Services
{
    public interface IMainWindowPageNavigator
    {
        /// <summary>
        /// Opens the page for a task of createTaskType and returns its view model. The callbacks
        /// take the configuration and the two profile lists; clientList may be left null.
        /// </summary>
        CreateTaskCommonViewModel ShowTaskPageObservable(
            MainWindowService service,
            DeviceFilterList checkedDeviceList,
            ObservableCollection<DeviceDataVm> allDeviceList,
            CreateTaskType createTaskType,
            Func<ConfigurationControl, Task> settingChangedAction,
            Action<List<DeviceMasterSettingsProfile>> dmsSettingChangedAction,
            Action<List<ManageCertificateProfile>> mcSettingChangedAction,
            ConfigurationControl config,
            List<ClientItemViewModel> clientList = null);

        /// <summary>
        /// Reports back through an IObservable&lt;bool&gt;. addTask takes a task type, a device
        /// filter list and a client list.
        /// </summary>
        IObservable<bool> ShowDetailPageObservable(
            TaskViewModel taskVm,
            CreateTaskCommonViewModel subVm,
            TaskDataLogViewModel selectedTaskVm,
            Action<CreateTaskType, DeviceFilterList, List<ClientItemViewModel>> addTask,
            bool isClientMode);

        /// <summary>
        /// Returns a Task of the observable, so the caller must await it before subscribing.
        /// </summary>
        Task<IObservable<bool>> ShowTaskSettingsPageObservable(
            MainWindowService service,
            ObservableCollection<DeviceDataVm> allDeviceList,
            Func<ConfigurationControl, Task> settingChangedAction,
            Action<List<DeviceMasterSettingsProfile>> dmsSettingChangedAction,
            Action<List<ManageCertificateProfile>> mcSettingChangedAction,
            ConfigurationControl config,
            TaskViewModel taskVm,
            ActionTypeTaskTab actionType);

        void BackToMainPage();
    }
}
