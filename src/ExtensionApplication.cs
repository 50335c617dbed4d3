/*
 * Registers a Civil 3D drawing export command that shows a single export window owned by the
 * AutoCAD main window. When the plugin loads, it also loads a converter module. Running the
 * command while that window is already open does not open a second one. Instead, it carries out a
 * pending one-layout DWG export, if one has been requested.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.AeccExportToDwgDgn.Source;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;
using Autodesk.Windows;
using System.Windows.Interop;

namespace Autodesk.Civil.AeccExportToDwgDgn
{
    /// <summary>
    /// This class implements IExtensionApplication interface and defines the
    /// export drawing command.
    /// </summary>
    public class ExtensionApplication : IExtensionApplication
    {
        /// <summary>
        /// The leading underscore is AutoCAD's marker for a global command name, so it works the
        /// same in localized sessions.
        /// </summary>
        internal const string ExportC3DCmdName = "_EXPORTC3DDRAWING";
        /// <summary>
        /// Holds the one open export window. It is null when no window is open, and the Closed
        /// handler resets it so the next command builds a fresh window.
        /// </summary>
        internal static MainWindow mainWind;

        /// <summary>
        /// Initialize
        /// </summary>
        public void Initialize()
        {
            try
            {
                // Load ISB converter
                DynamicLinker dmLink = SystemObjects.DynamicLinker;
                // Skipping an already loaded module keeps repeated initialization from loading it
                // twice. Any failure here is swallowed, so loading the plugin never stops because
                // of it.
                if (!dmLink.IsModuleLoaded("AeccISDBatchConverter.arx"))
                {
                    dmLink.LoadModule("AeccISDBatchConverter.arx", false, true);
                }
            }
            catch (System.Exception)
            {
            }

        }

        /// <summary>
        /// Terminate
        /// </summary>
        public void Terminate()
        {
            // nothing to terminate
        }

        /// <summary>
        /// Display the export window, or export a single layout to DWG when the
        /// window is already open and such an export is pending.
        /// </summary>
        [CommandMethod(ExportC3DCmdName)]
        public void C3D_ExportCivil3dDwg_Command()
        {
            // The first call builds and shows the window. Later calls while it is open only
            // service the one-layout export flag.
            if (mainWind == null)
            {
                mainWind = new MainWindow();
                mainWind.Closed += (sender, args) =>
                {
                    mainWind.CloseProgressWindow();
                    mainWind = null;
                };

                Autodesk.AutoCAD.Windows.Window wind = Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow;
                WindowInteropHelper helper = new WindowInteropHelper(mainWind);
                helper.Owner = wind.Handle;

                // When the view model is not set to use drawings from a folder, the current
                // drawing must pass the readiness check, or the window is closed before it is ever
                // shown.
                ExportViewModel viewModel = Utils.GetExportViewModel();
                if (!viewModel.UseDrawingsInFolder
                    && !Utils.IsCurrentDwgReadyForExport(true))
                {
                    mainWind.Close();

                    return;
                }

                mainWind.DataContext = viewModel;
                mainWind.Show();

                viewModel.BuildLayouts();
            }
            else
            {
                // The flag is cleared before the export runs, so a pending request is used up
                // once, even if the export throws.
                if (Utils.ExportingOneLayoutToDwg)
                {
                    Utils.ExportingOneLayoutToDwg = false;
                    ExportCommand.ExportOneLayoutToDwg();
                }
            }
        }
    }
}
