namespace MassDeploymentTool.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.2.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DeviceSearchSetting {
            get {
                return ((string)(this["DeviceSearchSetting"]));
            }
            set {
                this["DeviceSearchSetting"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DeviceItemVisibilitiesSettings {
            get {
                return ((string)(this["DeviceItemVisibilitiesSettings"]));
            }
            set {
                this["DeviceItemVisibilitiesSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DebugCultureLCID {
            get {
                return ((int)(this["DebugCultureLCID"]));
            }
            set {
                this["DebugCultureLCID"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SaveDirectoryPath {
            get {
                return ((string)(this["SaveDirectoryPath"]));
            }
            set {
                this["SaveDirectoryPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ForUSBDirect {
            get {
                return ((bool)(this["ForUSBDirect"]));
            }
            set {
                this["ForUSBDirect"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnabledSelectSettings {
            get {
                return ((bool)(this["EnabledSelectSettings"]));
            }
            set {
                this["EnabledSelectSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Generic.List<string> JsonDisabledSettingItems {
            get {
                return ((global::System.Collections.Generic.List<string>)(this["JsonDisabledSettingItems"]));
            }
            set {
                this["JsonDisabledSettingItems"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsNowBRAdminDependency {
            get {
                return ((bool)(this["IsNowBRAdminDependency"]));
            }
            set {
                this["IsNowBRAdminDependency"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ConfigurationControl {
            get {
                return ((string)(this["ConfigurationControl"]));
            }
            set {
                this["ConfigurationControl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool? IsNextBRAdminDependency {
            get {
                return ((bool?)(this["IsNextBRAdminDependency"]));
            }
            set {
                this["IsNextBRAdminDependency"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastOpenedOrSavedProfileFolderPath {
            get {
                return ((string)(this["LastOpenedOrSavedProfileFolderPath"]));
            }
            set {
                this["LastOpenedOrSavedProfileFolderPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastOpenedSettingFileFolderPath {
            get {
                return ((string)(this["LastOpenedSettingFileFolderPath"]));
            }
            set {
                this["LastOpenedSettingFileFolderPath"] = value;
            }
        }
    }
}
