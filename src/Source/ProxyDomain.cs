using System.Reflection;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source
{
    /// <summary>
    /// Loads an assembly from a path outside the application's folder, such as the DGN program's
    /// interop assembly. A failed load is logged and gives null.
    /// </summary>
    internal class ProxyDomain
    {
        internal Assembly LoadAssembly(string assemblyPath)
        {
            try
            {
                return Assembly.LoadFrom(assemblyPath);
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog(string.Format("ProxyDomain.LoadAssembly file is {0}", assemblyPath), ex);
                return null;
            }
        }
    }
}
