namespace Bralenix.Properties {
    // Strings the code names that the designer files do not hold; the texts are plain English from the keys.
    public partial class Resources {
        public static string TaskActionDetailUserControl_ListViewItem_ExportLogToFile => ResourceManager.GetString("TaskActionDetailUserControl_ListViewItem_ExportLogToFile", resourceCulture);
        public static string SmartFilterDlg_Title_New => ResourceManager.GetString("SmartFilterDlg_Title_New", resourceCulture);
        public static string SmartFilterDlg_Title_Edit => ResourceManager.GetString("SmartFilterDlg_Title_Edit", resourceCulture);
    }
}
