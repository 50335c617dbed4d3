using ExportSaveFormat = Autodesk.Civil.AeccUiMgd.ExportSaveFormat;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source
{
    /// <summary>
    /// The arguments of one layout export, handed to ExportCommand.ExportOneLayoutToDwg, which may
    /// run later as a command.
    /// </summary>
    internal class ExportOneLayoutInfo
    {
        internal readonly string _originalFileName;
        internal readonly bool _isModelSpace;
        internal readonly bool _isExportedToDgn;
        internal readonly string _destDwgFile;
        internal readonly string _handlingDocFileName;
        internal readonly ExportSaveFormat _savedDwgFormat;

        internal ExportOneLayoutInfo(string originalFileName, bool isModelSpace, bool isExportedToDgn, string destDwgFile,
            string handlingDocFileName, ExportSaveFormat savedDwgFormat)
        {
            _originalFileName = originalFileName;
            _isModelSpace = isModelSpace;
            _isExportedToDgn = isExportedToDgn;
            _destDwgFile = destDwgFile;
            _handlingDocFileName = handlingDocFileName;
            _savedDwgFormat = savedDwgFormat;
        }
    }
}
