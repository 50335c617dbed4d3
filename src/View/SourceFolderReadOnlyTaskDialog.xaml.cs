using System.Windows;
using Autodesk.Civil.AeccExportToDwgDgn.Properties;
using Autodesk.Windows;

namespace Autodesk.Civil.AeccExportToDwgDgn.View
{
    /// <summary>
    /// Interaction logic for SourceFolderReadOnlyTaskDialog.xaml
    /// </summary>
    public partial class SourceFolderReadOnlyTaskDialog : TaskDialog
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SourceFolderReadOnlyTaskDialog()
        {
            // ContentText stays unset with this constructor.
            this.InitializeComponent();
        }

        /// <summary>
        /// The only constructor that can be used for this task dialog.
        /// </summary>
        /// <param name="folderNames">One or mored semi-colon separated folder names.</param>
        public SourceFolderReadOnlyTaskDialog(string folderNames)
        {
            this.InitializeComponent();
            // The resource format string may use only {0}; any higher index throws
            // FormatException.
            this.ContentText = string.Format(Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.TaskDialogSourceFolderContentText, folderNames);
        }

        /// <summary>
        /// Shows the dialog relative to the Civil application window.
        /// </summary>
        /// <returns>The FolderReadonlyOption indicating what the user has chosen to do.</returns>
        public FolderReadonlyOption ShowDialog()
        {
            // Owning the dialog by the main window's handle keeps it above that window.
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(ExtensionApplication.mainWind);

            int returnValue = this.Show(helper.Handle);
            // Only button id 1001 means skip the affected files; any other result, including
            // dismissal, cancels the export.
            switch (returnValue)
            {
                case 1001:
                    {
                        return FolderReadonlyOption.IgnoreAffectedFiles;
                    }
                default:
                    {
                        return FolderReadonlyOption.CancelExport;
                    }
            }
        }

        public enum FolderReadonlyOption
        {
            IgnoreAffectedFiles,
            CancelExport
        }
    }
}
