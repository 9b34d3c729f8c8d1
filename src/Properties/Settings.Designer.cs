namespace CommonMxCommunication.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Read/write time-out of the Modbus exchange in milliseconds, kept as text; callers
        /// accept 1500 to 300000 and treat an empty value as 1500.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1500")]
        public string AutoDetectionProtocolReadWriteTimeout {
            get {
                return ((string)(this["AutoDetectionProtocolReadWriteTimeout"]));
            }
            set {
                this["AutoDetectionProtocolReadWriteTimeout"] = value;
            }
        }
    }
}
