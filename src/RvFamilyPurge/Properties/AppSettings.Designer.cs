namespace RvFamilyPurge.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.5.0" +
        ".0")]
    internal sealed class AppSettings : global::System.Configuration.ApplicationSettingsBase {
        
        public static AppSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        private static AppSettings defaultInstance = ((AppSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AppSettings())));
    }
}
