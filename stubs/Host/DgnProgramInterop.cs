// Stand-in for the DGN program's COM interop: interfaces only. The program is not on this
// machine, so nothing implements them and the add-in finds no running instance.
namespace Bentley.Interop.MicroStationDGN
{
    public enum MsdDesignFileFormat
    {
        msdDesignFileFormatV7 = 1,
        msdDesignFileFormatV8 = 2
    }

    public interface Application
    {
        Workspace ActiveWorkspace { get; }
        DesignFile ActiveDesignFile { get; }
        DesignFile OpenDesignFile(string fileName, bool readOnly);
        void SetCExpressionValue(string expression, object value, string modelName);
        void Quit();
    }

    public interface Workspace
    {
        string ConfigurationVariableValue(string name);
        void AddConfigurationVariable(string name, string value, bool locked);
    }

    public interface DesignFile
    {
        void SaveAs(string fileName, bool overwrite, MsdDesignFileFormat format);
    }
}
