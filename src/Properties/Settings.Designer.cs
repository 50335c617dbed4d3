namespace Autodesk.Civil.AeccExportToDwgDgn.Properties
{
    /// <summary>
    /// The user's export choices, from Settings.settings, in the form the settings generator writes.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int ExportFileTypeEnum
        {
            get { return (int)this["ExportFileTypeEnum"]; }
            set { this["ExportFileTypeEnum"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("2")]
        public int XrefOptionEnum
        {
            get { return (int)this["XrefOptionEnum"]; }
            set { this["XrefOptionEnum"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string SourceFolder
        {
            get { return (string)this["SourceFolder"]; }
            set { this["SourceFolder"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DestinationFolder
        {
            get { return (string)this["DestinationFolder"]; }
            set { this["DestinationFolder"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool UseDrawingsInFolder
        {
            get { return (bool)this["UseDrawingsInFolder"]; }
            set { this["UseDrawingsInFolder"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool IncludeSheets
        {
            get { return (bool)this["IncludeSheets"]; }
            set { this["IncludeSheets"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool IncludeSubFolders
        {
            get { return (bool)this["IncludeSubFolders"]; }
            set { this["IncludeSubFolders"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string FileNamePrefix
        {
            get { return (string)this["FileNamePrefix"]; }
            set { this["FileNamePrefix"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string FileNameSuffix
        {
            get { return (string)this["FileNameSuffix"]; }
            set { this["FileNameSuffix"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("1")]
        public int DgnFileFormat
        {
            get { return (int)this["DgnFileFormat"]; }
            set { this["DgnFileFormat"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int DgnConversionUnit
        {
            get { return (int)this["DgnConversionUnit"]; }
            set { this["DgnConversionUnit"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DgnSeedFile
        {
            get { return (string)this["DgnSeedFile"]; }
            set { this["DgnSeedFile"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Standard")]
        public string DgnMappingSetup
        {
            get { return (string)this["DgnMappingSetup"]; }
            set { this["DgnMappingSetup"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool UseMappingTableFile
        {
            get { return (bool)this["UseMappingTableFile"]; }
            set { this["UseMappingTableFile"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string MappingTableFile
        {
            get { return (string)this["MappingTableFile"]; }
            set { this["MappingTableFile"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DwsFile
        {
            get { return (string)this["DwsFile"]; }
            set { this["DwsFile"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("2")]
        public int AcadColorBookRemapOption
        {
            get { return (int)this["AcadColorBookRemapOption"]; }
            set { this["AcadColorBookRemapOption"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool AssignByLayerProps
        {
            get { return (bool)this["AssignByLayerProps"]; }
            set { this["AssignByLayerProps"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool RemapColorBookToIndexChecked
        {
            get { return (bool)this["RemapColorBookToIndexChecked"]; }
            set { this["RemapColorBookToIndexChecked"] = value; }
        }

        [global::System.Configuration.UserScopedSetting]
        [global::System.Configuration.DefaultSettingValue("11")]
        public int DwgFileFormat
        {
            get { return (int)this["DwgFileFormat"]; }
            set { this["DwgFileFormat"] = value; }
        }
    }
}
