/*
 * Holds the main app's read-only settings: four file names, a web address, and two string
 * collections that by default list five level images and five point values. One shared instance,
 * reached through Default, returns each value from the application configuration. When the
 * configuration gives no value, it falls back to the default attribute on that property.
 */
namespace DRAVEVIO.MainApp.Properties {
    
    
    /// <summary>
    /// The main app's settings. The file names are looked up beside the assemblies: the connection
    /// file and the contest cache in the Configuration folder, the log4net file next to them; the
    /// statistics repository lives in the log folder.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once when the class is first used and wrapped by
        /// ApplicationSettingsBase.Synchronized, so reads from several threads go through
        /// synchronized access.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// Every call returns the same instance, so all readers see the same values.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Application scoped: the property has no setter, and the value comes from the
        /// application's configuration rather than from per-user settings.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("blazeDBConnection.xml")]
        public string DBConnectionConfig {
            get {
                // The indexer returns object, so each getter casts to the declared type; the key
                // must match the property name.
                return ((string)(this["DBConnectionConfig"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ContestList.xml")]
        public string ContestListPersistentFile {
            get {
                return ((string)(this["ContestListPersistentFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LogStatisticsRepository.xml")]
        public string logStatisticsRepository {
            get {
                return ((string)(this["logStatisticsRepository"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("log4net.config")]
        public string logConfigFile {
            get {
                return ((string)(this["logConfigFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://learn.microsoft.com/visualstudio/ide/")]
        public string trainingWebSite {
            get {
                return ((string)(this["trainingWebSite"]));
            }
        }
        
        /// <summary>
        /// The default is a serialized string array, read into a StringCollection of five resource
        /// paths.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>component/Resources/Level0.png</string>\r\n  <string>component/Resources/Level1.png</string>\r\n  <string>component/Resources/Level2.png</string>\r\n  <string>component/Resources/Level3.png</string>\r\n  <string>component/Resources/Level4.png</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection ImageLevels {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ImageLevels"]));
            }
        }
        
        /// <summary>
        /// The values are strings, so callers must parse them before comparing points; by default
        /// there are five, rising from 0 to 10000.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <string>0</string>\r\n  <string>100</string>\r\n  <string>500</string>\r\n  <string>2000</string>\r\n  <string>10000</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection PointsLevels {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["PointsLevels"]));
            }
        }
    }
}
