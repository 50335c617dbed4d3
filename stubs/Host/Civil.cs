// Stand-in for the CAD host's civil add-on API and its converter (AeccUiMgd), and for the layout
// export engine. Not the host's code: the converter works on the stand-in's drawing files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.ApplicationServices
{
    public class CivilDocument
    {
        private CivilDocument()
        {
        }

        /// <summary>The stand-in keeps no civil styles, so the style tree is empty.</summary>
        public Civil.DatabaseServices.Styles.StylesRoot Styles { get; private set; }

        public static CivilDocument GetCivilDocument(Database db)
        {
            return new CivilDocument { Styles = new Civil.DatabaseServices.Styles.StylesRoot() };
        }
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    public class TreeOidWrapper
    {
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    public class StylesRoot : TreeOidWrapper
    {
    }

    public class StyleCollectionBase
    {
        private readonly List<StyleBase> _styles = new List<StyleBase>();

        public int Count
        {
            get { return _styles.Count; }
        }

        public ObjectId this[int index]
        {
            get { return _styles[index].ObjectId; }
        }

        public ObjectId this[string name]
        {
            get { return _styles.First(s => s.Name == name).ObjectId; }
        }
    }

    public class StyleBase : DBObject
    {
        public string Name { get; set; }
    }
}

namespace Autodesk.Civil.AeccUiMgd
{
    /// <summary>The numbers are those of the add-in's DWG version choice, which is stored and cast to this.</summary>
    public enum ExportSaveFormat
    {
        Current = 0,
        R24 = 1,
        R21 = 2,
        R18 = 3,
        R15 = 4,
        R27 = 11
    }

    /// <summary>The converter: civil objects (DXF names AECC_*) become the plain pieces they are made of.</summary>
    public static class ObjectExploder
    {
        private static string _savedUcs = "World";

        /// <summary>
        /// Writes a copy of the drawing, in World UCS, with its xrefs handled as the option names
        /// and its model-space civil objects replaced by their pieces. The source's UCS is kept
        /// for SetUCSToCurDoc.
        /// </summary>
        public static bool ConvertC3DToACAD(string sourceFile, string destFile, Enum xrefOption, ExportSaveFormat format, out string defaultDwgFormat)
        {
            Database db = new Database(false, true);
            db.ReadDwgFile(sourceFile, FileShare.Read, false, null);
            defaultDwgFormat = db.Version.ToString();
            _savedUcs = db.Ucs;
            db.Ucs = "World";
            HandleXrefs(db, xrefOption.ToString());
            BlockTableRecord modelSpace = db.ModelSpace;
            foreach (Entity entity in modelSpace.Live.Where(e => e.DxfName.StartsWith("AECC_")))
            {
                entity.Pieces.ForEach(piece => modelSpace.AppendEntity(piece.Clone()));
                entity.Erase();
            }
            db.SaveAs(destFile, ToDwgVersion(format));
            return true;
        }

        /// <summary>
        /// Ignore leaves the xrefs; Detach removes them; Bind* binds them, and *Explode then
        /// explodes their references in model space.
        /// </summary>
        private static void HandleXrefs(Database db, string option)
        {
            List<BlockTableRecord> xrefs = db.XrefBlocks.ToList();
            if (option == "Detach")
            {
                xrefs.ForEach(xref => db.DetachXref(xref.ObjectId));
            }
            else if (option.StartsWith("Bind"))
            {
                ObjectIdCollection ids = new ObjectIdCollection();
                xrefs.ForEach(xref => ids.Add(xref.ObjectId));
                db.BindXrefs(ids, option.Contains("Insert"));
                if (option.EndsWith("Explode"))
                {
                    foreach (BlockReference reference in db.ModelSpace.Live.OfType<BlockReference>().Where(r => xrefs.Any(x => x.Name == r.BlockName)))
                    {
                        DBObjectCollection pieces = new DBObjectCollection();
                        reference.Explode(pieces);
                        foreach (Entity piece in pieces)
                        {
                            db.ModelSpace.AppendEntity(piece);
                        }
                        reference.Erase();
                    }
                }
            }
        }

        public static void ReadUCSForCurDoc()
        {
            _savedUcs = ActiveDatabase.Ucs;
        }

        public static bool IsSetUCSNeeded()
        {
            return _savedUcs != "World";
        }

        public static void SetUCSToCurDoc()
        {
            ActiveDatabase.Ucs = _savedUcs;
        }

        /// <summary>Writes the DGN file: a header naming the version, seed and mapping files, then the drawing.</summary>
        public static bool ConvertDwgToDgn(string dwgFile, string dgnFile, string seedFile, string mappingFile, int dgnVersion)
        {
            Database db = new Database(false, true);
            db.ReadDwgFile(dwgFile, FileShare.Read, false, null);
            using (StreamWriter writer = new StreamWriter(dgnFile))
            {
                writer.WriteLine("DGN\tV" + (dgnVersion == 0 ? 7 : 8) + "\tseed=" + seedFile + "\tmapping=" + mappingFile);
                DrawingFile.Write(db, writer, db.Version);
            }
            return true;
        }

        private static Database ActiveDatabase
        {
            get { return AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database; }
        }

        private static DwgVersion ToDwgVersion(ExportSaveFormat format)
        {
            switch (format)
            {
                case ExportSaveFormat.R27: return DwgVersion.AC1027;
                case ExportSaveFormat.R24: return DwgVersion.AC1024;
                case ExportSaveFormat.R21: return DwgVersion.AC1021;
                case ExportSaveFormat.R18: return DwgVersion.AC1018;
                case ExportSaveFormat.R15: return DwgVersion.AC1015;
                default: return DwgVersion.Current;
            }
        }
    }
}

namespace Autodesk.AutoCAD.ExportLayout
{
    public class Engine
    {
        private static readonly Engine _instance = new Engine();

        public static Engine Instance()
        {
            return _instance;
        }

        /// <summary>A new drawing whose model space holds the entities of the layout.</summary>
        public Database ExportLayout(ObjectId layoutId)
        {
            Layout layout = (Layout)layoutId.GetObject(OpenMode.ForRead);
            Database source = layout.Owner;
            Database copy = new Database(true, false);
            foreach (Entity entity in ((BlockTableRecord)source.Blocks.Find(layout.BlockName)).Live)
            {
                copy.ModelSpace.AppendEntity(copy.Import(entity, source));
            }
            return copy;
        }
    }
}
