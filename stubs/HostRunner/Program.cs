// Stand-in for the CAD host's part at start-up, and no more: it loads the add-in, opens the
// drawing named on the command line as the active document, lets the stand-in start the add-in
// and register its commands, runs _EXPORTC3DDRAWING through the stand-in's command dispatch (the
// path SendCommand takes) and pumps the WPF dispatcher until the export window closes.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace HostRunner
{
    internal static class Program
    {
        private const string AddInFile = "AeccExportToDwgDgn.dll";
        private const string ExportCommand = "_EXPORTC3DDRAWING";

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: HostRunner <drawing>");
                return 2;
            }
            try
            {
                Assembly addIn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AddInFile));
                Application.DocumentManager.Open(Path.GetFullPath(args[0]), false);
                Console.WriteLine("Opened {0}", Application.DocumentManager.MdiActiveDocument.Database.Filename);
                ExtensionLoader.Load(addIn);
                ExtensionLoader.Run(ExportCommand);

                // The add-in clears ExtensionApplication.mainWind when its window closes.
                FieldInfo mainWindow = addIn.GetType("Autodesk.Civil.AeccExportToDwgDgn.ExtensionApplication")
                    .GetField("mainWind", BindingFlags.Static | BindingFlags.NonPublic);
                DispatcherTimer closed = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
                closed.Tick += (sender, e) =>
                {
                    if (mainWindow.GetValue(null) == null)
                    {
                        Dispatcher.CurrentDispatcher.InvokeShutdown();
                    }
                };
                closed.Start();
                Dispatcher.Run();
                return 0;
            }
            catch (System.Exception ex)
            {
                ReflectionTypeLoadException typeLoad = ex as ReflectionTypeLoadException;
                Console.Error.WriteLine("Stopped: {0}", (typeLoad != null ? typeLoad.LoaderExceptions[0] : ex.GetBaseException()).Message);
                return 1;
            }
        }
    }
}
