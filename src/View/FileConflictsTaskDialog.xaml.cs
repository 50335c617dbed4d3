/*
 * Asks the user what to do when an export target file already exists, using an Autodesk.Windows
 * TaskDialog whose buttons come from markup plus one added in code. The constructor fills in the
 * file details, drops the first button when replacing is not possible, and adds the keep-both
 * button. ShowDialog shows the dialog owned by the main window and turns the clicked button ID
 * into a FileConflictsOption.
 */
using System.Windows;
using System.Windows.Interop;

using Autodesk.AutoCAD.ApplicationServices; //Document

using Autodesk.Windows; //TaskDialog  
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.Civil.AeccExportToDwgDgn.Properties;

namespace Autodesk.Civil.AeccExportToDwgDgn.View
{
    public partial class FileConflictsTaskDialog : TaskDialog
    {
        /// <summary>
        /// Any result other than the three button IDs becomes CancelExport.
        /// </summary>
        public enum FileConflictsOption
        {
            ExportAndReplace,
            DonotExport,
            ExportKeepBoth,
            CancelExport
        }

        /// <summary>
        /// ShowDialog compares the returned button ID against these values; 1003 is the ID given to
        /// the button added in the constructor.
        /// </summary>
        private const int ButtonIdExportAndReplace = 1001;
        private const int ButtonIdDonotExport = 1002;
        private const int ButtonIdExportKeepBoth = 1003;
  
        //######################################################################
        public FileConflictsTaskDialog()
        //######################################################################
        {
            InitializeComponent();
        }

        //######################################################################
        public FileConflictsTaskDialog(
            string fileName,
            string fileSize,
            string modifiedDate,
            string renamedFileName, 
            bool canReplaceTargetFile)
        //######################################################################
        {
            InitializeComponent();

            //File has been moved, the "Export and replace" will make no sense  
            if (canReplaceTargetFile == false)
            {
                ((System.Collections.ObjectModel.Collection<TaskDialogButton>)Buttons).RemoveAt(0);
            }

            // The resource format receives the name, size and modified date as arguments 0, 1 and
            // 2.
            this.ContentText = string.Format(Properties.Resources.TaskDialogFCContentText, fileName, fileSize, modifiedDate);

            // The keep-both caption is formatted with the renamed file name, and the button is
            // appended after any buttons from markup.
            TaskDialogButton button3 = new TaskDialogButton(
                                                    ButtonIdExportKeepBoth, 
                                                    string.Format(Properties.Resources.TaskDialogFCButton3Text, renamedFileName));
            ((System.Collections.ObjectModel.Collection<TaskDialogButton>)Buttons).Add(button3);

        }

        //######################################################################
        public FileConflictsOption ShowDialog(out bool doThisForAllLeft)
        //######################################################################
        {
            int rdoresult;

            // The main window's handle is passed to Show as the owner of the dialog.
            WindowInteropHelper helper = new WindowInteropHelper(ExtensionApplication.mainWind);
            // doThisForAllLeft is filled by Show and handed straight back to the caller.
            int tdr = this.Show(helper.Handle, out doThisForAllLeft, out rdoresult);

            switch (tdr)
            {                
                case ButtonIdExportAndReplace:
                    return FileConflictsOption.ExportAndReplace;
                    
                case ButtonIdDonotExport:
                    return FileConflictsOption.DonotExport;
                    
                case ButtonIdExportKeepBoth:
                    return FileConflictsOption.ExportKeepBoth;
                    
                default:
                    return FileConflictsOption.CancelExport;
                    
            }
        }

    }
}
