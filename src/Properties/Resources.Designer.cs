namespace Autodesk.Civil.AeccExportToDwgDgn.Properties
{
    /// <summary>
    /// The add-in's strings, from Resources.resx, in the form the resource generator writes.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string DGNConversionUnitsMaster
        {
            get { return ResourceManager.GetString("DGNConversionUnitsMaster", Culture); }
        }

        internal static string DGNConversionUnitsSub
        {
            get { return ResourceManager.GetString("DGNConversionUnitsSub", Culture); }
        }

        internal static string DGNMappingSetupStandard
        {
            get { return ResourceManager.GetString("DGNMappingSetupStandard", Culture); }
        }

        internal static string DGNVersionV7
        {
            get { return ResourceManager.GetString("DGNVersionV7", Culture); }
        }

        internal static string DGNVersionV8
        {
            get { return ResourceManager.GetString("DGNVersionV8", Culture); }
        }

        internal static string DWGVersion2000
        {
            get { return ResourceManager.GetString("DWGVersion2000", Culture); }
        }

        internal static string DWGVersion2004
        {
            get { return ResourceManager.GetString("DWGVersion2004", Culture); }
        }

        internal static string DWGVersion2007
        {
            get { return ResourceManager.GetString("DWGVersion2007", Culture); }
        }

        internal static string DWGVersion2010
        {
            get { return ResourceManager.GetString("DWGVersion2010", Culture); }
        }

        internal static string DWGVersion2013
        {
            get { return ResourceManager.GetString("DWGVersion2013", Culture); }
        }

        internal static string DWGVersionCurrent
        {
            get { return ResourceManager.GetString("DWGVersionCurrent", Culture); }
        }

        internal static string ExportFailInfo
        {
            get { return ResourceManager.GetString("ExportFailInfo", Culture); }
        }

        internal static string ExportFileTypeDGN
        {
            get { return ResourceManager.GetString("ExportFileTypeDGN", Culture); }
        }

        internal static string ExportFileTypeDWG
        {
            get { return ResourceManager.GetString("ExportFileTypeDWG", Culture); }
        }

        internal static string ExportedFilesInfo
        {
            get { return ResourceManager.GetString("ExportedFilesInfo", Culture); }
        }

        internal static string ProgressingFileInfo
        {
            get { return ResourceManager.GetString("ProgressingFileInfo", Culture); }
        }

        internal static string STRING_ALL_FILES_FILTER
        {
            get { return ResourceManager.GetString("STRING_ALL_FILES_FILTER", Culture); }
        }

        internal static string STRING_CSV_FILTER
        {
            get { return ResourceManager.GetString("STRING_CSV_FILTER", Culture); }
        }

        internal static string STRING_DGN_FILTER
        {
            get { return ResourceManager.GetString("STRING_DGN_FILTER", Culture); }
        }

        internal static string STRING_DWG_NOT_NAMED
        {
            get { return ResourceManager.GetString("STRING_DWG_NOT_NAMED", Culture); }
        }

        internal static string STRING_DWS_FILTER
        {
            get { return ResourceManager.GetString("STRING_DWS_FILTER", Culture); }
        }

        internal static string STRING_EXPORT_CIVIL_3D_DRAWING
        {
            get { return ResourceManager.GetString("STRING_EXPORT_CIVIL_3D_DRAWING", Culture); }
        }

        internal static string STRING_MICROSTATION_IS_RUNNING
        {
            get { return ResourceManager.GetString("STRING_MICROSTATION_IS_RUNNING", Culture); }
        }

        internal static string STRING_MSG_INVALID_DWS_FILE
        {
            get { return ResourceManager.GetString("STRING_MSG_INVALID_DWS_FILE", Culture); }
        }

        internal static string STRING_MSG_INVALID_MAPPING_TABLE_FILE
        {
            get { return ResourceManager.GetString("STRING_MSG_INVALID_MAPPING_TABLE_FILE", Culture); }
        }

        internal static string STRING_MSG_INVALID_SEED_FILE
        {
            get { return ResourceManager.GetString("STRING_MSG_INVALID_SEED_FILE", Culture); }
        }

        internal static string STRING_USE_ACAD_COLOR_BOOK_COLOR
        {
            get { return ResourceManager.GetString("STRING_USE_ACAD_COLOR_BOOK_COLOR", Culture); }
        }

        internal static string STRING_USE_ACAD_COLOR_INDEX
        {
            get { return ResourceManager.GetString("STRING_USE_ACAD_COLOR_INDEX", Culture); }
        }

        internal static string STRING_USE_RGB_COLOR
        {
            get { return ResourceManager.GetString("STRING_USE_RGB_COLOR", Culture); }
        }

        internal static string SelectDestinationFolderDialogDesc
        {
            get { return ResourceManager.GetString("SelectDestinationFolderDialogDesc", Culture); }
        }

        internal static string SelectSouceFolderDialogDesc
        {
            get { return ResourceManager.GetString("SelectSouceFolderDialogDesc", Culture); }
        }

        internal static string TaskDialogDestinationFolderCaption
        {
            get { return ResourceManager.GetString("TaskDialogDestinationFolderCaption", Culture); }
        }

        internal static string TaskDialogDestinationFolderContentText
        {
            get { return ResourceManager.GetString("TaskDialogDestinationFolderContentText", Culture); }
        }

        internal static string TaskDialogFCButton3Text
        {
            get { return ResourceManager.GetString("TaskDialogFCButton3Text", Culture); }
        }

        internal static string TaskDialogFCContentText
        {
            get { return ResourceManager.GetString("TaskDialogFCContentText", Culture); }
        }

        internal static string TaskDialogSourceFolderContentText
        {
            get { return ResourceManager.GetString("TaskDialogSourceFolderContentText", Culture); }
        }

        internal static string XrefOptionBind
        {
            get { return ResourceManager.GetString("XrefOptionBind", Culture); }
        }

        internal static string XrefOptionBindAndExplode
        {
            get { return ResourceManager.GetString("XrefOptionBindAndExplode", Culture); }
        }

        internal static string XrefOptionBindAndInsert
        {
            get { return ResourceManager.GetString("XrefOptionBindAndInsert", Culture); }
        }

        internal static string XrefOptionBindInsertAndExplode
        {
            get { return ResourceManager.GetString("XrefOptionBindInsertAndExplode", Culture); }
        }

        internal static string XrefOptionDetach
        {
            get { return ResourceManager.GetString("XrefOptionDetach", Culture); }
        }

        internal static string XrefOptionIgnore
        {
            get { return ResourceManager.GetString("XrefOptionIgnore", Culture); }
        }
    }
}
