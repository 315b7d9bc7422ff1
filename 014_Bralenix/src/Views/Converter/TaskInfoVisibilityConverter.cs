/*
 * Decides whether each field in the task information panel is shown for the current tab and task
 * state. Convert receives the tab header key, the task log view model and the field's resource
 * key, and collapses every field when the view model is null. For each tab, a nested switch lists
 * its fields, some always visible and some gated on IsCompleted. Pending-only fields such as the
 * schedule give way to completion fields such as the started time. Any tab or field not listed is
 * collapsed.
 */
namespace Bralenix.Views.Converter
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Bralenix.ViewModels.ContentVMs;

    public class TaskInfoVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Field resource keys, matched with values[2] after ToString.
        /// </summary>
        private const string TargetDevices = "TaskInfoTarget";

        private const string CompletedDevices = "TaskInfoCompleted";

        private const string ErrorDevices = "TaskInfoError";

        private const string DiscoveredDevices = "TaskInfoDiscovered";

        private const string Finished = "TaskInfoFinished";

        private const string Started = "TaskInfoStarted";

        private const string Schedule = "TaskInfoSchedule";

        private const string DmsSchedule = "TaskInfoDmsSchedule";

        private const string Modified = "TaskInfoModified";

        private const string SettingsFile = "TaskInfoSettingsFile";

        private const string Trigger = "TaskInfoTrigger";

        private const string AutomationFlow = "TaskInfoAutomationFlowInfo";

        /// <summary>
        /// Tab header keys, matched with values[0], which must be a string.
        /// </summary>
        private const string InstantTasks = "TabItemInstantTasks";

        private const string SendDeviceLog = "TabItemSendDeviceLog";

        private const string SendDeviceStatus = "TabItemSendDeviceStatus";

        private const string DeviceMasterSettings = "TabItemDeviceMasterSettings";

        private const string ManageCertificate = "TabItemManageCertificate";

        private const string SendDeviceList = "TabItemSendDeviceList";

        private const string Autoconfiguration = "TabItemAutoconfiguration";

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null view model returns Collapsed before the header and key are read.
            var logDataVm = (TaskDataLogViewModel)values[1];

            if (logDataVm == null)
            {
                return Visibility.Collapsed;
            }

            string info = (string)values[0];
            var resourceKey = values[2].ToString();

            switch (info)
            {
                // Instant tasks always show start time and target devices. Completed, error and
                // finished fields appear only once the task is completed.
                case InstantTasks:
                    switch (resourceKey)
                    {
                        case Started:
                        case TargetDevices:
                            return Visibility.Visible;
                        case CompletedDevices:
                        case ErrorDevices:
                        case Finished:
                            if (IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            // A failed completion test breaks out of the inner switch and then the
                            // outer one, ending at Collapsed.
                            break;
                    }

                    break;

                // Send device log shows the schedule while the task is pending and the started
                // time once it is completed, so only one of the two is visible at a time. Target
                // devices always show.
                case SendDeviceLog:
                    switch (resourceKey)
                    {
                        case Schedule:
                            if (!IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;
                        case TargetDevices:
                            return Visibility.Visible;
                        case Started:
                            if (IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;
                    }

                    break;

                // Device master settings always show target devices and the settings file. The DMS
                // schedule shows before completion, and error, started and modified fields show
                // after it.
                case DeviceMasterSettings:
                    switch (resourceKey)
                    {
                        case DmsSchedule:
                            if (!IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;

                        case TargetDevices:
                            return Visibility.Visible;

                        case ErrorDevices:
                        case Started:
                        case Modified:
                            if (IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;

                        case SettingsFile:
                            return Visibility.Visible;
                    }

                    break;

                // Manage certificate shows the DMS schedule only before completion and target
                // devices always. Nothing is added on completion, so a completed task shows just
                // target devices.
                case ManageCertificate:
                    switch (resourceKey)
                    {
                        case DmsSchedule:
                            if (!IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;

                        case TargetDevices:
                            return Visibility.Visible;
                    }

                    break;

                // Here target devices disappear on completion and the started time takes their
                // place. A running task shows only targets; a completed one shows only started.
                case SendDeviceStatus:
                    switch (resourceKey)
                    {
                        case TargetDevices:
                            if (!IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;
                        case Started:
                            if (IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;
                    }

                    break;

                // Send device list has no target devices field. The schedule shows before
                // completion and the started time after it.
                case SendDeviceList:
                    switch (resourceKey)
                    {
                        case Schedule:
                            if (!IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;
                        case Started:
                            if (IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;
                    }

                    break;

                // Autoconfiguration shows target devices and trigger while the task is pending. On
                // completion these give way to started, error and completed fields. The automation
                // flow field always shows.
                case Autoconfiguration:
                    switch (resourceKey)
                    {
                        case TargetDevices:
                            if (!IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;
                        case Started:
                            if (IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;
                        case Trigger:
                            if (!IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;
                        case ErrorDevices:
                        case CompletedDevices:
                            if (IsCompleted(logDataVm))
                            {
                                return Visibility.Visible;
                            }

                            break;
                        case AutomationFlow:
                            return Visibility.Visible;
                    }
                    break;
            }

            // Reached by an unknown tab, a key the tab does not list, or a gated key whose
            // completion condition is not met.
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the current value held in the view model's IsCompleted. The view model must not
        /// be null, and Convert checks this before calling.
        /// </summary>
        public bool IsCompleted(TaskDataLogViewModel vm)
        {
            return vm.IsCompleted.Value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
