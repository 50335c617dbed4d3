// Stand-in for the CAD host's drawing file: a small text format of the stand-in's own, one
// record a line, fields separated by tabs. Not the host's format.
//
//   CADHOST-DRAWING
//   version    AC1027               the version the file was saved in
//   current    Model                the current layout
//   ucs        World
//   ltscale    1                    msltscale 0|1 likewise
//   scale      1:1   1   1          annotation scale: name, paper units, drawing units
//   cannoscale 1:1
//   textstyle  Standard  font=txt
//   layer      0   [frozen] [off] [hidden]  color=7  linetype=Continuous
//   block      *Model_Space  [xref=relative or full path]
//   entity     LINE  layer=0  color=bylayer  ...  (belongs to the block above)
//   +entity    LINE  ...        a piece of the entity above, one + a level
//   layout     Layout1  *Paper_Space
//
// Entity fields: layer, color (see Color), linetype, lineweight, plotstyle, transparency,
// visible=0, block and pos for an INSERT or POINT.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class DrawingFile
    {
        internal const string Magic = "CADHOST-DRAWING";

        internal static void Read(Database db, string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);
            if (lines.Length == 0 || lines[0] != Magic)
            {
                throw new InvalidDataException(fileName + " is not a drawing.");
            }
            BlockTableRecord block = null;
            List<Entity> parents = new List<Entity>();
            foreach (string line in lines.Skip(1).Where(l => l.Trim().Length > 0))
            {
                string[] fields = line.Split('\t');
                Dictionary<string, string> values = fields.Where(f => f.Contains('=')).ToDictionary(f => f.Substring(0, f.IndexOf('=')), f => f.Substring(f.IndexOf('=') + 1));
                string record = fields[0].TrimStart('+');
                switch (record)
                {
                    case "version":
                        db.Version = (DwgVersion)Enum.Parse(typeof(DwgVersion), fields[1]);
                        break;
                    case "current":
                        db.CurrentLayoutName = fields[1];
                        break;
                    case "ucs":
                        db.Ucs = fields[1];
                        break;
                    case "ltscale":
                        db.Ltscale = double.Parse(fields[1], CultureInfo.InvariantCulture);
                        break;
                    case "msltscale":
                        db.MsLtScale = fields[1] == "1";
                        break;
                    case "scale":
                        db.ObjectContextManager.AnnotationScales.AddContext(new AnnotationScale { Name = fields[1], PaperUnits = double.Parse(fields[2], CultureInfo.InvariantCulture), DrawingUnits = double.Parse(fields[3], CultureInfo.InvariantCulture) });
                        break;
                    case "cannoscale":
                        db.Cannoscale = new AnnotationScale { Name = fields[1] };
                        break;
                    case "textstyle":
                        db.TextStyles.Add(new TextStyleTableRecord { Name = fields[1], Font = Value(values, "font", null) });
                        break;
                    case "layer":
                        LayerTableRecord layer = db.EnsureLayer(fields[1]);
                        layer.IsFrozen = fields.Contains("frozen");
                        layer.IsOff = fields.Contains("off");
                        layer.IsHidden = fields.Contains("hidden");
                        layer.Color = Color.Parse(Value(values, "color", "7"));
                        layer.Linetype = Value(values, "linetype", "Continuous");
                        break;
                    case "block":
                        block = db.EnsureBlock(fields[1]);
                        block.XrefPath = Value(values, "xref", null);
                        break;
                    case "entity":
                        int depth = fields[0].Length - record.Length;
                        Entity entity = ReadEntity(fields[1], values);
                        parents.RemoveRange(depth, parents.Count - depth);
                        if (depth == 0)
                        {
                            block.AppendEntity(entity);
                        }
                        else
                        {
                            parents[depth - 1].Pieces.Add(entity);
                        }
                        parents.Add(entity);
                        break;
                    case "layout":
                        db.AddLayout(fields[1], fields[2]);
                        break;
                    default:
                        throw new InvalidDataException("Unknown record " + fields[0]);
                }
            }
        }

        internal static void Write(Database db, TextWriter writer, DwgVersion version)
        {
            writer.WriteLine(Magic);
            // The version only labels the file; every version gets the same records, whereas the
            // host writes a different file format for each DWG version.
            writer.WriteLine("version\t" + version);
            writer.WriteLine("current\t" + db.CurrentLayoutName);
            writer.WriteLine("ucs\t" + db.Ucs);
            writer.WriteLine("ltscale\t" + db.Ltscale.ToString(CultureInfo.InvariantCulture));
            writer.WriteLine("msltscale\t" + (db.MsLtScale ? "1" : "0"));
            foreach (AnnotationScale scale in db.ObjectContextManager.AnnotationScales.Items.OfType<AnnotationScale>())
            {
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "scale\t{0}\t{1}\t{2}", scale.Name, scale.PaperUnits, scale.DrawingUnits));
            }
            if (db.Cannoscale != null)
            {
                writer.WriteLine("cannoscale\t" + db.Cannoscale.Name);
            }
            foreach (TextStyleTableRecord style in db.TextStyles.Records.OfType<TextStyleTableRecord>())
            {
                writer.WriteLine("textstyle\t" + style.Name + (style.Font == null ? string.Empty : "\tfont=" + style.Font));
            }
            foreach (LayerTableRecord layer in db.Layers.Records.Cast<LayerTableRecord>().Where(l => !l.IsErased))
            {
                writer.WriteLine(string.Join("\t", new[] { "layer", layer.Name, layer.IsFrozen ? "frozen" : null, layer.IsOff ? "off" : null, layer.IsHidden ? "hidden" : null,
                    "color=" + layer.Color, "linetype=" + layer.Linetype }.Where(f => f != null)));
            }
            foreach (BlockTableRecord block in db.Blocks.Records.Cast<BlockTableRecord>().Where(b => !b.IsErased))
            {
                writer.WriteLine("block\t" + block.Name + (block.XrefPath == null ? string.Empty : "\txref=" + block.XrefPath));
                foreach (Entity entity in block.Live)
                {
                    WriteEntity(writer, entity, string.Empty);
                }
            }
            foreach (Layout layout in db.LayoutDictionary.Layouts.Where(l => !l.IsErased))
            {
                writer.WriteLine("layout\t" + layout.LayoutName + "\t" + layout.BlockName);
            }
        }

        private static Entity ReadEntity(string dxfName, Dictionary<string, string> values)
        {
            Entity entity = dxfName == "INSERT" ? new BlockReference(values["block"]) { Position = Point3d.Parse(Value(values, "pos", "0,0,0")) }
                : dxfName == "POINT" ? new DBPoint(Point3d.Parse(Value(values, "pos", "0,0,0")))
                : new Entity(dxfName);
            entity.Layer = Value(values, "layer", "0");
            entity.Color = Color.Parse(Value(values, "color", "bylayer"));
            entity.Linetype = Value(values, "linetype", "ByLayer");
            entity.LineWeight = (LineWeight)Enum.Parse(typeof(LineWeight), Value(values, "lineweight", "ByLayer"), true);
            entity.PlotStyleName = Value(values, "plotstyle", "ByLayer");
            string transparency = Value(values, "transparency", "bylayer");
            entity.Transparency = transparency == "bylayer" ? new Transparency() : new Transparency(byte.Parse(transparency));
            entity.Visible = Value(values, "visible", "1") != "0";
            return entity;
        }

        private static void WriteEntity(TextWriter writer, Entity entity, string depth)
        {
            List<string> fields = new List<string> { depth + "entity", entity.DxfName, "layer=" + entity.Layer, "color=" + entity.Color, "linetype=" + entity.Linetype,
                "lineweight=" + entity.LineWeight, "plotstyle=" + entity.PlotStyleName, "transparency=" + entity.Transparency };
            if (!entity.Visible)
            {
                fields.Add("visible=0");
            }
            BlockReference reference = entity as BlockReference;
            if (reference != null)
            {
                fields.Add("block=" + reference.BlockName);
                fields.Add("pos=" + reference.Position);
            }
            DBPoint point = entity as DBPoint;
            if (point != null)
            {
                fields.Add("pos=" + point.Position);
            }
            writer.WriteLine(string.Join("\t", fields));
            foreach (Entity piece in entity.Pieces)
            {
                WriteEntity(writer, piece, depth + "+");
            }
        }

        private static string Value(Dictionary<string, string> values, string key, string fallback)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : fallback;
        }
    }
}
