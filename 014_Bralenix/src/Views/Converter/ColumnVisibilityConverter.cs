/*
 * Holds three WPF converters for task views. A multi-value converter decides a column's visibility
 * from the pair of tab name and column name, with Collapsed for any pair it does not list. Two
 * single-value converters turn a TaskStatus into a label Style and into a localized message.
 * Unknown or null statuses fall back to the error style or text. None supports converting back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Bralenix.Properties;
using Bralenix.ViewModels.ContentVMs;


namespace Bralenix.Views.Converter
{
    /// <summary>
    /// Decides one column's Visibility from values[0], the tab name, and values[1], whose
    /// ToString() is compared with the column x:Name constants below.
    /// </summary>
    public class WorkingDataColumnVisibilityConverter : IMultiValueConverter
    {
        //カラムのx:Name
        private const string CheckBoxColumn = "DataCol_CheckBox";
        private const string NameColumn = "DataCol_Name";
        private const string TypeColumn = "DataCol_Type";
        private const string TargetColumn = "DataCol_Target";
        private const string StartTimeColumn = "DataCol_Started";
        private const string ScheduleColumn = "DataCol_Schedule";
        private const string TotalAppliedDeviceNumColumn = "DataCol_TotalAppliedDeviceNum";

        //TabControlのx:Name
        private const string InstantTasks = "TabItemInstantTasks";
        private const string SendDeviceLog = "TabItemSendDeviceLog";
        private const string SendDeviceStatus = "TabItemSendDeviceStatus";
        private const string DeviceMasterSettings = "TabItemDeviceMasterSettings";
        private const string ManageCertificate = "TabItemManageCertificate";
        private const string SendDeviceList = "TabItemSendDeviceList";
        private const string Autoconfiguration = "TabItemAutoconfiguration";

        //この関数でカラムの表示非表示を制御
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            //TabItemとColumnの組み合わせで表示非表示を決める
            var tabName = (string)values[0];
            // values[0] is cast, so a tab name that is not a string throws InvalidCastException; a
            // null values[1] throws on ToString.
            var columnName = values[1].ToString();


            //JobManageVMの時
            if (tabName == InstantTasks)
            {
                // Each tab group returns only for the columns it lists. Any other column breaks
                // out of the switch and, since no later group matches this tab, ends as Collapsed;
                // for example, InstantTasks with DataCol_Name gives Collapsed.
                switch (columnName)
                {
                    //チェックボックスは表示
                    case CheckBoxColumn:
                        return Visibility.Visible;
                    //TypeColumn列は表示
                    case TypeColumn:
                        return Visibility.Visible;
                    //Target列は表示
                    case TargetColumn:
                        return Visibility.Visible;
                    //Started列は表示
                    case StartTimeColumn:
                        return Visibility.Visible;
                    default:
                        break;
                }
            }

            //JobManageVMの時
            if (tabName == SendDeviceLog || 
                tabName == SendDeviceStatus || 
                tabName == DeviceMasterSettings|| 
                tabName == ManageCertificate||
                tabName == Autoconfiguration)
            {
                // Name and Target are visible on all five tabs. CheckBox and TotalAppliedDeviceNum
                // show only on Autoconfiguration, and Schedule only on SendDeviceLog; for example,
                // ManageCertificate shows just Name and Target.
                switch (columnName)
                {
                    //チェックボックスはAutoconfigurationのみ表示
                    case CheckBoxColumn:
                        if (tabName == Autoconfiguration)
                            return Visibility.Visible;
                        return Visibility.Collapsed;
                    //TaskName列は表示
                    case NameColumn:
                        return Visibility.Visible;
                    //Target列は表示
                    case TargetColumn:
                        return Visibility.Visible;
                    //Schedule列は非表示
                    case ScheduleColumn:
                        if (tabName == SendDeviceLog)
                            return Visibility.Visible;
                        return Visibility.Collapsed;
                    case TotalAppliedDeviceNumColumn:
                        if(tabName == Autoconfiguration)
                            return Visibility.Visible;
                        return Visibility.Collapsed;

                    default:
                        break;
                }
            }

            //JobScheduleVMの時
            if (tabName == SendDeviceList)
            {
                // SendDeviceList shows only Name and Schedule.
                switch (columnName)
                {
                    //TaskName列は表示
                    case NameColumn:
                        return Visibility.Visible;
                    //Schedule列は表示
                    case ScheduleColumn:
                        return Visibility.Visible;
                    default:
                        break;
                }
            }
            //上記のいずれにも当てはまらない場合は非表示
            return Visibility.Collapsed;
        }

        /// <summary>
        /// This throws when called, so bindings that use this converter must be one-way; the same
        /// holds for both converters below.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Chooses a status label Style for a TaskStatus by key lookup in a shared resource dictionary.
    /// </summary>
    public class TaskStatusTemplateConverter : IValueConverter
    {
        /// <summary>
        /// Being static, the dictionary is loaded from the UIModules assembly once, when the type
        /// is first used, and is shared by all instances.
        /// </summary>
        private static readonly System.Windows.ResourceDictionary Dictionary = new System.Windows.ResourceDictionary() { Source = new Uri("/UIModules;component/Common/Styles/StatusLabelStyle.xaml", UriKind.RelativeOrAbsolute) };
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or a boxed TaskStatus converts to the nullable; a value of any other
            // type throws InvalidCastException.
            var val = (TaskStatus?)value;
            if (val != null)
            {
                // Inactive, Waiting and Stop share the waiting style, and Active and Working share
                // the working style; Completed and Attention each have their own style.
                switch (val)
                {
                    case TaskStatus.Inactive:
                        {
                            return Dictionary["TaskWaitingStatusLabelStyle"] as System.Windows.Style;
                        }
                    case TaskStatus.Active:
                        {
                            return Dictionary["TaskWorkingStatusLabelStyle"] as System.Windows.Style;
                        }
                    case TaskStatus.Waiting:
                        {
                            return Dictionary["TaskWaitingStatusLabelStyle"] as System.Windows.Style;
                        }

                    case TaskStatus.Working:
                        {
                            return Dictionary["TaskWorkingStatusLabelStyle"] as System.Windows.Style;
                        }

                    case TaskStatus.Stop:
                        {
                            return Dictionary["TaskWaitingStatusLabelStyle"] as System.Windows.Style;
                        }

                    case TaskStatus.Completed:
                        {
                            return Dictionary["TaskCompleteStatusLabelStyle"] as System.Windows.Style;
                        }

                    case TaskStatus.Attention:
                        {
                            return Dictionary["TaskAttentionStatusLabelStyle"] as System.Windows.Style;
                        }
                }
            }
            // This is reached for null and for any TaskStatus not listed above; a key missing from
            // the dictionary yields null.
            return Dictionary["TaskErrorStatusLabelStyle"] as System.Windows.Style;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
    }
    
    /// <summary>
    /// Turns a TaskStatus into its localized label text from the project's Resources strings, with
    /// the same cases and the same null handling as the style converter.
    /// </summary>
    public class TaskStatusMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = (TaskStatus?)value;
            if (val != null)
            {
                switch (val)
                {
                    // Inactive shows the Deactivate text and Stop shows the Canceled text, so
                    // these resource names differ from the enum names.
                    case TaskStatus.Inactive:
                        {
                            return Resources.Common_TaskStatus_Deactivate;
                        }
                    case TaskStatus.Active:
                        {
                            return Resources.Common_TaskStatus_Active;
                        }
                    case TaskStatus.Waiting:
                        {
                            return Resources.Common_TaskStatus_Waiting;
                        }
                   
                    case TaskStatus.Working:
                        {
                            return Resources.Common_TaskStatus_Working;
                        }

                    case TaskStatus.Stop:
                        {
                            return Resources.Common_TaskStatus_Canceled;
                        }

                    case TaskStatus.Completed:
                        {
                            return Resources.Common_TaskStatus_Completed;
                        }

                    case TaskStatus.Attention:
                        {
                            return Resources.Common_TaskStatus_Attention;
                        }
                }
            }
            // Null or an unlisted status falls back to the error text.
            return Resources.Common_TaskStatus_Error;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { throw new NotImplementedException(); }
    }
    
}
