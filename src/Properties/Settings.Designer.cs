namespace Intel.SELVILIN.Bootstrapper.UX.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PCI\\VEN_8086&DEV_093C&SUBSYS_01808086;PCI\\VEN_8086&DEV_093C&SUBSYS_01818086;PCI\\VEN_8086&DEV_093C" +
            "&SUBSYS_01908086;PCI\\VEN_8086&DEV_093C&SUBSYS_01918086;PCI\\VEN_8086&DEV_093C&SUBSYS_0390" +
            "8086;PCI\\VEN_8086&DEV_093C&SUBSYS_03918086;PCI\\VEN_8086&DEV_093C&SUBSYS_21808086;PCI\\V" +
            "EN_8086&DEV_093C&SUBSYS_21908086;PCI\\VEN_8086&DEV_093C&SUBSYS_21A08086;PCI\\VEN_8086&DEV" +
            "_093C&SUBSYS_21B08086;PCI\\VEN_8086&DEV_093C&SUBSYS_21818086;PCI\\VEN_8086&DEV_093C&SUBSYS" +
            "_21918086;PCI\\VEN_8086&DEV_093C&SUBSYS_21A18086;PCI\\VEN_8086&DEV_093C&SUBSYS_21B18086;PC" +
            "I\\VEN_8086&DEV_093C&SUBSYS_30008086;PCI\\VEN_8086&DEV_093C&SUBSYS_30108086;PCI\\VEN_8086" +
            "&DEV_093C&SUBSYS_30208086;PCI\\VEN_8086&DEV_093C&SUBSYS_30308086;PCI\\VEN_8086&DEV_093C&SUB" +
            "SYS_30018086;PCI\\VEN_8086&DEV_093C&SUBSYS_30118086;PCI\\VEN_8086&DEV_093C&SUBSYS_30218086" +
            ";PCI\\VEN_8086&DEV_093C&SUBSYS_30318086;PCI\\VEN_8086&DEV_093C&SUBSYS_51818086;PCI\\VEN_80" +
            "86&DEV_093C&SUBSYS_51918086;PCI\\VEN_8086&DEV_093C&SUBSYS_51A18086;PCI\\VEN_8086&DEV_093C&" +
            "SUBSYS_51B18086;PCI\\VEN_8086&DEV_093C&SUBSYS_10048086;PCI\\VEN_8086&DEV_093C&SUBSYS_10058" +
            "086;PCI\\VEN_8086&DEV_093C&SUBSYS_10148086;PCI\\VEN_8086&DEV_093C&SUBSYS_10158086;PCI\\VEN" +
            "_8086&DEV_0887&SUBSYS_40628086;PCI\\VEN_8086&DEV_088E&SUBSYS_40608086;PCI\\VEN_8086&DEV_008" +
            "2&SUBSYS_13218086;PCI\\VEN_8086&DEV_08B0;PCI\\VEN_8086&DEV_093C;PCI\\VEN_8086&DEV_11CA;PCI" +
            "\\VEN_8086&DEV_097C&SUBSYS_00008086;PCI\\VEN_8086&DEV_097C&SUBSYS_40118086;PCI\\VEN_8086&" +
            "DEV_0087&SUBSYS_13018086;PCI\\VEN_8086&DEV_0087&SUBSYS_13068086;PCI\\VEN;;")]
        public string TARGET_DEVICES_LIST {
            get {
                return ((string)(this["TARGET_DEVICES_LIST"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("$Temp_VALUE_-= .should be deleted << xml >> ::&;")]
        public string TMP_VALUE {
            get {
                return ((string)(this["TMP_VALUE"]));
            }
        }
    }
}
