using System;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;

using System.Windows.Input;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source
{
    /// <summary>
    /// Opens the help topic of the export dialog; the command is always enabled.
    /// </summary>
    public class HelpCommand : ICommand
    {
        /// <summary>
        /// Whether a command may be executed from the UI.
        /// </summary>
        /// <param name="parameter">Parameter to be passed to the command.</param>
        /// <returns>True if command may be executed.</returns>
        public bool CanExecute(object parameter)
        {
            // Raises CanExecuteChanged with a null sender and null args on every query; the answer
            // is always true.
            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(null, null);
            }
            return true;
        }

        /// <summary>
        /// UI event fired to determine whether a command
        /// may be executed from the UI.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Execute a command from the UI.
        /// </summary>
        /// <param name="parameter">Parameter passed to the command.</param>
        public void Execute(object parameter)
        {
            // Opens the help topic by its id, with no help file named.
            Application.InvokeHelp(null, "IDH_AECC_EXPORT_AUTOCAD_CIVIL_3D_DRAWING_DLG");
        }
    }
}
