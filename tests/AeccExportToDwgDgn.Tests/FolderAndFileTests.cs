using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Civil.AeccExportToDwgDgn.Source;
using Microsoft.Win32;
using Xunit;

namespace AeccExportToDwgDgn.Tests
{
    public class FolderAndFileTests
    {
        [Fact]
        public void MappingSetupsComeFromTheIniFileAndAreReadAgainOnRequest()
        {
            using (Drawings drawings = new Drawings())
            {
                Environment.SetEnvironmentVariable("DGNMAPPINGPATH", drawings.Folder);
                string ini = Path.Combine(drawings.Folder, "DgnSetups.ini");
                File.WriteAllLines(ini, new[] { "[Standard]", "Book|:Road Yellow=2", "[EXPORTSECTION]", "SeedFileName=x.dgn", "[Roads]" });
                DgnSetupsIniFile.GlobalDgnSetupsIniFile.Reset();

                Assert.Equal(new[] { "Standard", "Roads" }, DgnSetupsIniFile.GlobalDgnSetupsIniFile.ExportMappingSetups);
                DgnMappingSetup standard = DgnSetupsIniFile.GlobalDgnSetupsIniFile._dgnMappingSetups[0];
                Assert.Equal("2", standard.DwgToDgnColors["Book|:Road Yellow"]);

                File.WriteAllLines(ini, new[] { "[Rivers]" });
                List<string> names;
                Utils.GetDgnMappingSetupsFromIniFile(out names, true);
                Assert.Equal(new[] { "Rivers" }, names);
            }
        }

        [Fact]
        public void DrawingsInFolderWithAndWithoutSubfolders()
        {
            using (Drawings drawings = new Drawings())
            {
                string top = drawings.Write("a.dwg");
                drawings.Write("notes.txt");
                string sub = drawings.Write(Path.Combine("sub", "b.dwg"));
                string deeper = drawings.Write(Path.Combine("sub", "deeper", "c.dwg"));
                bool selectAnother = false;

                Assert.Equal(new[] { top }, Utils.GetAllDrawingsInFolder(drawings.Folder, false, ref selectAnother));
                Assert.Equal(new[] { top, sub, deeper }, Utils.GetAllDrawingsInFolder(drawings.Folder, true, ref selectAnother));
                Assert.Empty(Utils.GetAllDrawingsInFolder(Path.Combine(drawings.Folder, "missing"), true, ref selectAnother));
                Assert.False(selectAnother);
            }
        }

        [Fact]
        public void WriteAccessIsTestedWithoutLeavingAFile()
        {
            using (Drawings drawings = new Drawings())
            {
                Assert.True(Utils.HasWriteAccessToFolder(drawings.Folder));
                Assert.Empty(Directory.GetFiles(drawings.Folder));
                Assert.False(Utils.HasWriteAccessToFolder(Path.Combine(drawings.Folder, "missing")));
            }
        }

        [Fact]
        public void TempDrawingIsNamedBesideTheSourceAndDeletedWithItsSideFiles()
        {
            using (Drawings drawings = new Drawings())
            {
                string temp = Utils.GetNotExistingTempDwgFile(drawings.Write("site.dwg"));
                Assert.Equal(drawings.Folder, Path.GetDirectoryName(temp));
                Assert.False(File.Exists(temp));
                // The code lowercases the path, as Windows ignores case: here the files get that name.
                string[] files = new[] { ".dwg", ".bak", ".dwl", ".dwl2" }.Select(ext => Path.ChangeExtension(temp, ext).ToLower()).ToArray();
                Array.ForEach(files, file => File.WriteAllText(file, string.Empty));

                Utils.DeleteTempDwgFiles();

                Assert.All(files, file => Assert.False(File.Exists(file)));
            }
        }

        [Fact]
        public void DgnProgramIsFoundUnderTheInstallLocationOfItsEntry()
        {
            string keyName = @"SOFTWARE\AeccExportToDwgDgnTests";
            using (Drawings drawings = new Drawings())
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(keyName + @"\Entry"))
            {
                try
                {
                    string exe = string.Empty;
                    entry.SetValue("DisplayName", "MicroStation");
                    Assert.False(Utils.FindMicrostationLocation(ref exe, "DisplayName", "MicroStation", "InstallLocation", "ustation.exe", keyName));

                    string program = drawings.Write(Path.Combine("bin", "ustation.exe"));
                    entry.SetValue("InstallLocation", drawings.Folder);
                    Assert.True(Utils.FindMicrostationLocation(ref exe, "DisplayName", "MicroStation", "InstallLocation", "ustation.exe", keyName));
                    Assert.Equal(program, exe);
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(keyName);
                }
            }
        }

        [Fact]
        public void DefaultDwsPathIsReadFromItsLine()
        {
            using (Drawings drawings = new Drawings())
            {
                string ini = Path.Combine(drawings.Folder, "C3DDGNSetups.ini");
                File.WriteAllLines(ini, new[] { "[Paths]", "DwsFilePath = /standards/dws" });

                Assert.Equal("/standards/dws", Utils.ReadDefaultDwsFilePath(ini));
            }
        }
    }
}
