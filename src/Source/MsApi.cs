using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source
{
    /// <summary>
    /// The DGN program's application object, attached to a running instance or started through
    /// COM. pApp stays null when the program can't be had.
    /// </summary>
    internal class MsApi
    {
        /// <summary>The COM class name: the interop library's name, then the class.</summary>
        private static readonly string ProgId = typeof(Bentley.Interop.MicroStationDGN.Application).Namespace.Split('.').Last() + ".Application";

        internal Bentley.Interop.MicroStationDGN.Application pApp;

        internal MsApi()
        {
            try
            {
                pApp = (Bentley.Interop.MicroStationDGN.Application)Marshal.GetActiveObject(ProgId);
            }
            catch (System.Exception)
            {
                try
                {
                    Type type = Type.GetTypeFromProgID(ProgId);
                    if (type != null)
                    {
                        pApp = (Bentley.Interop.MicroStationDGN.Application)Activator.CreateInstance(type);
                    }
                }
                catch (System.Exception ex)
                {
                    Utils.WriteExceptionLog("MsApi", ex);
                }
            }
        }
    }
}
