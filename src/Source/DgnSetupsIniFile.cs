using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source
{
    /// <summary>
    /// The DGN mapping setups of the file at Utils.GetDgnMappingFilePath(). Each section is an
    /// export setup named by the section; each of its lines maps a colour-book colour, keyed
    /// "book|:colour", to a colour index:
    ///   [Standard]
    ///   Color book name|:17-1 Road Yellow=2
    /// The [EXPORTSECTION] that the export writes into the same file is no setup. Lines starting
    /// with ';' are comments.
    /// </summary>
    internal class DgnSetupsIniFile
    {
        private const string ExportSectionName = "EXPORTSECTION";
        private static DgnSetupsIniFile _globalDgnSetupsIniFile;

        internal List<DgnMappingSetup> _dgnMappingSetups = new List<DgnMappingSetup>();

        /// <summary>
        /// Read on first use; Reset reads the file again.
        /// </summary>
        internal static DgnSetupsIniFile GlobalDgnSetupsIniFile
        {
            get
            {
                if (_globalDgnSetupsIniFile == null)
                {
                    _globalDgnSetupsIniFile = new DgnSetupsIniFile();
                    _globalDgnSetupsIniFile.Reset();
                }
                return _globalDgnSetupsIniFile;
            }
        }

        internal List<string> ExportMappingSetups
        {
            get { return _dgnMappingSetups.Select(setup => setup.Name).ToList(); }
        }

        /// <summary>
        /// A missing or unreadable file gives no setups.
        /// </summary>
        internal void Reset()
        {
            _dgnMappingSetups = new List<DgnMappingSetup>();
            try
            {
                string iniFile = Utils.GetDgnMappingFilePath();
                if (!File.Exists(iniFile))
                {
                    return;
                }
                DgnMappingSetup setup = null;
                foreach (string rawLine in File.ReadAllLines(iniFile))
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        string name = line.Substring(1, line.Length - 2).Trim();
                        setup = name == ExportSectionName ? null : new DgnMappingSetup(name);
                        if (setup != null)
                        {
                            _dgnMappingSetups.Add(setup);
                        }
                    }
                    else if (setup != null && !line.StartsWith(";") && line.Contains("="))
                    {
                        int separator = line.LastIndexOf('=');
                        setup.DwgToDgnColors[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("DgnSetupsIniFile.Reset", ex);
            }
        }
    }

    /// <summary>
    /// One mapping setup: its name and its colour-book colour to colour-index map.
    /// </summary>
    internal class DgnMappingSetup
    {
        internal DgnMappingSetup(string name)
        {
            Name = name;
            DwgToDgnColors = new Dictionary<string, string>();
        }

        internal string Name { get; private set; }

        internal Dictionary<string, string> DwgToDgnColors { get; private set; }
    }
}
