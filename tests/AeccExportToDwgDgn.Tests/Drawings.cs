using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

// The host stand-in keeps one document manager and the settings are shared: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AeccExportToDwgDgn.Tests
{
    /// <summary>
    /// A temporary folder for a test's drawings, written in the host stand-in's file format; it
    /// closes every document and deletes itself at the end.
    /// </summary>
    public sealed class Drawings : IDisposable
    {
        public Drawings()
        {
            Folder = Path.Combine(Path.GetTempPath(), "export-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; private set; }

        /// <summary>Writes a drawing; each record is one line whose fields are separated by '|'.</summary>
        public string Write(string name, params string[] records)
        {
            string path = Path.Combine(Folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            List<string> lines = new List<string> { "CADHOST-DRAWING" };
            foreach (string record in records)
            {
                lines.Add(record.Replace('|', '\t'));
            }
            File.WriteAllLines(path, lines);
            return path;
        }

        public static Database Read(string path)
        {
            Database db = new Database(false, true);
            db.ReadDwgFile(path, FileShare.Read, false, null);
            return db;
        }

        /// <summary>The DXF names of the entities in a block, in draw order.</summary>
        public static List<string> Classes(Database db, string blockName = "*Model_Space")
        {
            List<string> names = new List<string>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(bt[blockName], OpenMode.ForRead))
                {
                    names.Add(id.ObjectClass.DxfName);
                }
            }
            return names;
        }

        public void Dispose()
        {
            foreach (Document doc in Application.DocumentManager)
            {
                doc.CloseAndDiscard();
            }
            Directory.Delete(Folder, true);
        }
    }
}
