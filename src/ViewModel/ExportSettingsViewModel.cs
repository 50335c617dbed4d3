/*
 * Holds the export options as bindable properties and moves them to and from the application's
 * stored settings. The constructor fills one item source per option list and picks a default for
 * each selection. It then calls LoadSettings, so stored values replace most of those defaults.
 * SaveSettings writes the same fields back in the same form and persists them, so the two methods
 * must be changed together whenever an option is added. Each property setter raises a change
 * notification through ViewModelBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Documents;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;
using Autodesk.Civil.AeccExportToDwgDgn.Properties;
using Autodesk.Civil.AeccExportToDwgDgn.Source;

namespace Autodesk.Civil.AeccExportToDwgDgn.ViewModel
{
    /// <summary>
    /// View model for the export options; its state is filled from Settings.Default while it is
    /// being constructed.
    /// </summary>
    public class ExportSettingsViewModel : ViewModelBase
    {
        private ViewModelEnum.ExportFileType _selectedExportFileType;
        /// <summary>
        /// These initial values are overwritten first by the constructor and then by LoadSettings,
        /// so they only matter before construction finishes.
        /// </summary>
        private ViewModelEnum.DwgVersion _selectedDwgVersion = ViewModelEnum.DwgVersion.AutoCAD2013;
        private ViewModelEnum.DgnVersion _selectedDgnVersion = ViewModelEnum.DgnVersion.V8;
        private string _selectedDgnMappingSetup = Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DGNMappingSetupStandard;
        /// <summary>
        /// Holds the enum's zero value until the constructor assigns Master.
        /// </summary>
        private ViewModelEnum.DgnConversionUnits _selectedDgnConversionUnits;
        private string _seedFile = string.Empty;
        private string _remappingFilePath = string.Empty;
        private string _DWSFile = string.Empty;
        /// <summary>
        /// Uses a backing field because ItemsDgnMappingSetup, unlike the other item sources, raises
        /// a change notification when it is replaced.
        /// </summary>
        private ItemsSourceDgnMappingSetup _itemsDgnMappingSetup;
        private ViewModelEnum.AcadColorBookRemapOption _selectedDgnAutoCADColorBook;
        private bool _useRemappingFile;
        private bool _replaceByLayerPropertiesWithLayerProperties;
        private bool _remapColorBookToIndexChecked;

        public ExportSettingsViewModel()
        {
            // ExportFileType
            ItemsSourceExportFileType exportFileTypeItems = new ItemsSourceExportFileType();
            // Each Append pairs a resource string with the enum value that the matching selection
            // property holds.
            exportFileTypeItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.ExportFileTypeDWG, ViewModelEnum.ExportFileType.ExAutoCAD);
            exportFileTypeItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.ExportFileTypeDGN, ViewModelEnum.ExportFileType.ExDgn);
            ItemsExportFileType = exportFileTypeItems;
            // The export file type is not read by LoadSettings or written by SaveSettings, so
            // every new instance starts with this default.
            SelectedExportFileType = ViewModelEnum.ExportFileType.ExAutoCAD;

            // Version
            ItemsSourceDgnVersion dgnVersionTypeItems = new ItemsSourceDgnVersion();
            dgnVersionTypeItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DGNVersionV7, ViewModelEnum.DgnVersion.V7);
            dgnVersionTypeItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DGNVersionV8, ViewModelEnum.DgnVersion.V8);
            ItemsDgnVersion = dgnVersionTypeItems;
            SelectedDgnVersion = ViewModelEnum.DgnVersion.V8;

            // ConversionUnits
            ItemsSourceDgnConversionUnits dgnConversionUnitsItems = new Autodesk.Civil.AeccExportToDwgDgn.ViewModel.ItemsSourceDgnConversionUnits();
            dgnConversionUnitsItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DGNConversionUnitsMaster, ViewModelEnum.DgnConversionUnits.Master);
            dgnConversionUnitsItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DGNConversionUnitsSub, ViewModelEnum.DgnConversionUnits.Sub);
            ItemsDgnConversionUnits = dgnConversionUnitsItems;
            SelectedDgnConversionUnits = ViewModelEnum.DgnConversionUnits.Master;

            // MappingSetup
            List<string> explicitSetups;
            ItemsSourceDgnMappingSetup dgnMappingSetupItems = new ItemsSourceDgnMappingSetup();
            // Fills explicitSetups with setup names; each name is appended as a plain string
            // entry, so SelectedDgnMappingSetup is matched by name rather than by an enum value.
            Source.Utils.GetDgnMappingSetupsFromIniFile(out explicitSetups, false);
            explicitSetups.ForEach(n => dgnMappingSetupItems.Append(n));

            ItemsDgnMappingSetup = dgnMappingSetupItems;
            // Standard is only the starting name; LoadSettings later replaces it with the stored
            // name, whether or not that name was among the entries read above.
            SelectedDgnMappingSetup = Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DGNMappingSetupStandard;

            // AutoCADColorBook
            ItemsSourceDgnAutoCADColorBook dgnAcadColorBook = new ItemsSourceDgnAutoCADColorBook();
            dgnAcadColorBook.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_USE_ACAD_COLOR_INDEX, ViewModelEnum.AcadColorBookRemapOption.UseAcadColorIndex);
            dgnAcadColorBook.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_USE_ACAD_COLOR_BOOK_COLOR, ViewModelEnum.AcadColorBookRemapOption.UseAcadColorBookColor);
            dgnAcadColorBook.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_USE_RGB_COLOR, ViewModelEnum.AcadColorBookRemapOption.UseRgbColor);
            ItemsDgnAutoCADColorBook = dgnAcadColorBook;
            SelectedDgnAutoCADColorBook = ViewModelEnum.AcadColorBookRemapOption.UseAcadColorIndex;

            // Version
            ItemsSourceDwgVersion dwgVersionTypeItems = new ItemsSourceDwgVersion();
            dwgVersionTypeItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DWGVersion2000, ViewModelEnum.DwgVersion.AutoCAD2000);
            dwgVersionTypeItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DWGVersion2004, ViewModelEnum.DwgVersion.AutoCAD2004);
            dwgVersionTypeItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DWGVersion2007, ViewModelEnum.DwgVersion.AutoCAD2007);
            dwgVersionTypeItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DWGVersion2010, ViewModelEnum.DwgVersion.AutoCAD2010);
            dwgVersionTypeItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DWGVersion2013, ViewModelEnum.DwgVersion.AutoCAD2013);
            dwgVersionTypeItems.Append(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.DWGVersionCurrent, ViewModelEnum.DwgVersion.Current);
            ItemsDwgVersion = dwgVersionTypeItems;
            SelectedDwgVersion = ViewModelEnum.DwgVersion.AutoCAD2013;


            // Runs last so that stored values override the defaults chosen above; every selection
            // except SelectedExportFileType is overwritten here.
            LoadSettings(Autodesk.Civil.AeccExportToDwgDgn.Properties.Settings.Default);
        }

        /// <summary>
        /// Copies each stored value into its property, raising a change notification for each one.
        /// Integer settings are cast straight to the enums, and a C# cast does not check the range:
        /// a stored DgnFileFormat of 9, for example, becomes DgnVersion 9 even if no member has
        /// that value.
        /// </summary>
        internal void LoadSettings(Autodesk.Civil.AeccExportToDwgDgn.Properties.Settings settings)
        {
            SelectedDgnVersion = (ViewModelEnum.DgnVersion)settings.DgnFileFormat;
            SelectedDgnConversionUnits = (ViewModelEnum.DgnConversionUnits)settings.DgnConversionUnit;
            SeedFile = settings.DgnSeedFile;
            SelectedDgnMappingSetup = settings.DgnMappingSetup;
            UseRemappingFile = settings.UseMappingTableFile;
            RemappingFile = settings.MappingTableFile;
            DwsFile = settings.DwsFile;
            SelectedDgnAutoCADColorBook = (ViewModelEnum.AcadColorBookRemapOption)settings.AcadColorBookRemapOption;
            ReplaceByLayerPropertiesWithLayerProperties = settings.AssignByLayerProps;
            RemapColorBookToIndexChecked = settings.RemapColorBookToIndexChecked;
            SelectedDwgVersion = (ViewModelEnum.DwgVersion)settings.DwgFileFormat;
        }

        /// <summary>
        /// Mirrors LoadSettings: enums are stored as their integer values, and Save persists the
        /// whole settings object, so saving and then loading gives back the same selections. The
        /// export file type is not stored.
        /// </summary>
        internal void SaveSettings(Autodesk.Civil.AeccExportToDwgDgn.Properties.Settings settings)
        {
            settings.DgnFileFormat = (int)SelectedDgnVersion;
            settings.DgnConversionUnit = (int)SelectedDgnConversionUnits;
            settings.DgnSeedFile = SeedFile;
            settings.DgnMappingSetup = SelectedDgnMappingSetup;
            settings.UseMappingTableFile = UseRemappingFile;
            settings.MappingTableFile = RemappingFile;
            settings.DwsFile = DwsFile;
            settings.AcadColorBookRemapOption = (int)SelectedDgnAutoCADColorBook;
            settings.AssignByLayerProps = ReplaceByLayerPropertiesWithLayerProperties;
            settings.RemapColorBookToIndexChecked = RemapColorBookToIndexChecked;
            settings.DwgFileFormat = (int)SelectedDwgVersion;
            settings.Save();
        }

        #region ExportFileType
        public ViewModelEnum.ExportFileType SelectedExportFileType
        {
            get { return _selectedExportFileType; }
            // Unlike the other setters, this one raises no notification when the value is
            // unchanged.
            set { if (value != _selectedExportFileType) { _selectedExportFileType = value; this.NotifyPropertyChanged("SelectedExportFileType"); } }
        }

        /// <summary>
        /// Auto-property with no change notification, so a list assigned after bindings are set up
        /// will not reach them; the same holds for every other Items property except
        /// ItemsDgnMappingSetup.
        /// </summary>
        public ItemsSourceExportFileType ItemsExportFileType { get; set; }
        #endregion

        #region DwgVersion
        public ViewModelEnum.DwgVersion SelectedDwgVersion
        {
            get { return _selectedDwgVersion; }
            // Raises a notification even when the value is unchanged, so each assignment in
            // LoadSettings refreshes bound views.
            set { _selectedDwgVersion = value; NotifyPropertyChanged("SelectedDwgVersion"); }
        }
        public ItemsSourceDwgVersion ItemsDwgVersion { get; set; }
        #endregion
        #region DgnVersion
        public ViewModelEnum.DgnVersion SelectedDgnVersion
        {
            get { return _selectedDgnVersion; }
            set { _selectedDgnVersion = value; NotifyPropertyChanged("SelectedDgnVersion"); }
        }
        public ItemsSourceDgnVersion ItemsDgnVersion { get; set; }
        #endregion

        #region DgnConversionUnits
        public ViewModelEnum.DgnConversionUnits SelectedDgnConversionUnits
        {
            get { return _selectedDgnConversionUnits; }
            set { _selectedDgnConversionUnits = value; NotifyPropertyChanged("SelectedDgnConversionUnits"); }
        }
        public ItemsSourceDgnConversionUnits ItemsDgnConversionUnits { get; set; }
        #endregion


        #region DgnMappingSetup
        /// <summary>
        /// A free-form string rather than an enum; nothing here checks it against
        /// ItemsDgnMappingSetup, so it can hold a name that is not in that list.
        /// </summary>
        public string SelectedDgnMappingSetup
        {
            get { return _selectedDgnMappingSetup; }
            set { _selectedDgnMappingSetup = value; this.NotifyPropertyChanged("SelectedDgnMappingSetup"); }
        }

        public ItemsSourceDgnMappingSetup ItemsDgnMappingSetup
        {
            get { return _itemsDgnMappingSetup; }
            set { _itemsDgnMappingSetup = value; this.NotifyPropertyChanged("ItemsDgnMappingSetup"); }
        }

        /// <summary>
        /// Persisted as an integer in AcadColorBookRemapOption; the constructor's default is
        /// UseAcadColorIndex.
        /// </summary>
        public ViewModelEnum.AcadColorBookRemapOption SelectedDgnAutoCADColorBook
        {
            get { return _selectedDgnAutoCADColorBook; }
            set { _selectedDgnAutoCADColorBook = value; this.NotifyPropertyChanged("SelectedDgnAutoCADColorBook"); }
        }

        public ItemsSourceDgnAutoCADColorBook ItemsDgnAutoCADColorBook { get; set; }

        #endregion

        #region FileLocations
        // Seed file location
        public string SeedFile
        {
            get { return _seedFile; }
            // Starts as an empty string until LoadSettings copies in DgnSeedFile; no check is made
            // on the path.
            set { _seedFile = value; NotifyPropertyChanged("SeedFile"); }

        }

        // Mapping table file
        public bool UseRemappingFile
        {
            get { return _useRemappingFile; }
            set { _useRemappingFile = value; NotifyPropertyChanged("UseRemappingFile"); }
        }

        /// <summary>
        /// Kept alongside UseRemappingFile, but the two are stored separately, so the path is kept
        /// even while the flag is off.
        /// </summary>
        public string RemappingFile
        {
            get { return _remappingFilePath; }
            set { _remappingFilePath = value; NotifyPropertyChanged("RemappingFile"); }
        }

        public string DwsFile
        {
            get { return _DWSFile; }
            // Stored and restored as DwsFile; like the other paths, it is passed through without
            // any check.
            set { _DWSFile = value; NotifyPropertyChanged("DwsFile"); }
        }

        #endregion

        #region ReplaceOptions

        // If ByLayer properties are to be remapped
        // with ByLayer properties in the DGN file
        public bool ReplaceByLayerPropertiesWithLayerProperties
        {
            get { return _replaceByLayerPropertiesWithLayerProperties; }
            set { _replaceByLayerPropertiesWithLayerProperties = value; NotifyPropertyChanged("ReplaceByLayerPropertiesWithLayerProperties"); }
        }
        #endregion

        #region RemapColorBookToIndexChecked
        public bool RemapColorBookToIndexChecked
        {
            get { return _remapColorBookToIndexChecked; }
            // Saved as its own flag, separate from the SelectedDgnAutoCADColorBook choice.
            set { _remapColorBookToIndexChecked = value; this.NotifyPropertyChanged("RemapColorBookToIndexChecked"); }
        }
        #endregion
    }
}
