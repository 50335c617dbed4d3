// Stand-in for the CAD host's drawing database (see DatabaseServices.cs). Not the host's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class Database : IDisposable
    {
        internal readonly BlockTable Blocks = new BlockTable();
        internal readonly LayerTable Layers = new LayerTable();
        internal readonly SymbolTable Linetypes = new SymbolTable();
        internal readonly SymbolTable TextStyles = new SymbolTable();
        internal readonly ViewTable Views = new ViewTable();
        internal readonly SymbolTable Viewports = new SymbolTable();
        internal readonly DBDictionary LayoutDictionary = new DBDictionary();
        private readonly ObjectContextManager _contexts;
        private readonly TransactionManager _transactions = new TransactionManager();
        private string _cannoscale;
        internal string CurrentLayoutName = "Model";
        internal string Ucs = "World";
        internal DwgVersion Version = DwgVersion.Current;
        internal bool Modified;
        private bool _disposed;

        /// <summary>
        /// A default drawing has layer 0, the Continuous linetype, the Standard text style, model
        /// and paper space with the layouts Model and Layout1, and the 1:1 annotation scale.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            foreach (DBObject table in new DBObject[] { Blocks, Layers, Linetypes, TextStyles, Views, Viewports, LayoutDictionary })
            {
                table.Owner = this;
            }
            _contexts = new ObjectContextManager(this);
            Viewports.Add(new ViewportTableRecord { Name = "*Active" });
            MsLtScale = true;
            Ltscale = 1;
            if (buildDefaultDrawing)
            {
                TextStyles.Add(new TextStyleTableRecord { Name = "Standard" });
                AddLayout("Layout1", BlockTableRecord.PaperSpace);
                _contexts.AnnotationScales.AddContext(new AnnotationScale { Name = "1:1", PaperUnits = 1, DrawingUnits = 1 });
                EnsureDefaults();
            }
        }

        public string Filename { get; internal set; }
        public string OriginalFileName { get; internal set; }
        public bool MsLtScale { get; set; }
        public double Ltscale { get; set; }

        /// <summary>A disposed database can't be used any more.</summary>
        public TransactionManager TransactionManager
        {
            get
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException("Database");
                }
                return _transactions;
            }
        }

        public ObjectContextManager ObjectContextManager
        {
            get { return _contexts; }
        }

        public ObjectId BlockTableId { get { return Blocks.ObjectId; } }
        public ObjectId LayerTableId { get { return Layers.ObjectId; } }
        public ObjectId TextStyleTableId { get { return TextStyles.ObjectId; } }
        public ObjectId ViewTableId { get { return Views.ObjectId; } }
        public ObjectId LayoutDictionaryId { get { return LayoutDictionary.ObjectId; } }
        public ObjectId CurrentViewportTableRecordId { get { return Viewports["*Active"]; } }

        /// <summary>True while a model-space layout is current; setting it switches to Model or to the first paper layout.</summary>
        public bool TileMode
        {
            get { return FindLayout(CurrentLayoutName).ModelType; }
            set { CurrentLayoutName = LayoutDictionary.Layouts.First(l => !l.IsErased && l.ModelType == value).LayoutName; }
        }

        public AnnotationScale Cannoscale
        {
            get { return (AnnotationScale)_contexts.AnnotationScales.Items.FirstOrDefault(s => s.Name == _cannoscale); }
            set { _cannoscale = value.Name; }
        }

        internal string CurrentLayout
        {
            get { return CurrentLayoutName; }
            set { CurrentLayoutName = FindLayout(value).LayoutName; }
        }

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            DrawingFile.Read(this, fileName);
            Filename = fileName;
            OriginalFileName = fileName;
            EnsureDefaults();
            Modified = false;
        }

        /// <summary>Writes the drawing in the stand-in's format; the file records the version.</summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                DrawingFile.Write(this, writer, version);
            }
            Modified = false;
        }

        public void ResolveXrefs(bool useThreadEngine, bool doNewOnly)
        {
            foreach (BlockTableRecord block in XrefBlocks)
            {
                block.XrefDatabase = null;
                block.GetXrefDatabase(true);
            }
        }

        /// <summary>Node 0 is this drawing, then one node for each xref block.</summary>
        public XrefGraph GetHostDwgXrefGraph(bool includeGhosts)
        {
            XrefGraph graph = new XrefGraph();
            graph.Nodes.Add(new XrefGraphNode { Name = Path.GetFileNameWithoutExtension(Filename ?? string.Empty) });
            foreach (BlockTableRecord block in XrefBlocks)
            {
                graph.Nodes.Add(new XrefGraphNode { Name = block.Name, BlockTableRecordId = block.ObjectId, XrefStatus = block.XrefStatus });
            }
            return graph;
        }

        /// <summary>Erases the xref block and every reference to it.</summary>
        public void DetachXref(ObjectId xrefBlockId)
        {
            BlockTableRecord xref = (BlockTableRecord)xrefBlockId.Target;
            foreach (BlockTableRecord block in Blocks.Records.OfType<BlockTableRecord>())
            {
                block.Live.OfType<BlockReference>().Where(r => r.BlockName == xref.Name).ToList().ForEach(r => r.Erase());
            }
            xref.Erase();
        }

        /// <summary>Copies each xref drawing's model space into its block, which becomes a plain block.</summary>
        public void BindXrefs(ObjectIdCollection xrefIds, bool insertBind)
        {
            foreach (ObjectId id in xrefIds)
            {
                BlockTableRecord block = (BlockTableRecord)id.Target;
                Database xrefDb = block.GetXrefDatabase(false);
                foreach (Entity entity in xrefDb.ModelSpace.Live)
                {
                    block.AppendEntity(Import(entity, xrefDb));
                }
                block.XrefPath = null;
                block.XrefDatabase = null;
            }
        }

        /// <summary>Copies the entities into the target's model space, with the layers and blocks they use.</summary>
        public void Wblock(Database target, ObjectIdCollection ids, Point3d basePoint, DuplicateRecordCloning cloning)
        {
            foreach (ObjectId id in ids)
            {
                target.ModelSpace.AppendEntity(target.Import((Entity)id.Target, this));
            }
        }

        public void Dispose()
        {
            _disposed = true;
        }

        internal BlockTableRecord ModelSpace
        {
            get { return (BlockTableRecord)Blocks.Find(BlockTableRecord.ModelSpace); }
        }

        internal IEnumerable<BlockTableRecord> XrefBlocks
        {
            get { return Blocks.Records.OfType<BlockTableRecord>().Where(b => !b.IsErased && b.XrefPath != null).ToList(); }
        }

        internal Layout FindLayout(string name)
        {
            Layout layout = LayoutDictionary.Layouts.FirstOrDefault(l => !l.IsErased && string.Equals(l.LayoutName, name, StringComparison.OrdinalIgnoreCase));
            if (layout == null)
            {
                throw new KeyNotFoundException("No layout " + name);
            }
            return layout;
        }

        internal string ResolvePath(string path)
        {
            return Path.IsPathRooted(path) || string.IsNullOrEmpty(Filename) ? path : Path.Combine(Path.GetDirectoryName(Filename), path);
        }

        internal Layout AddLayout(string name, string blockName)
        {
            Layout layout = new Layout { LayoutName = name, BlockName = blockName, Owner = this };
            LayoutDictionary.Layouts.Add(layout);
            EnsureBlock(blockName);
            return layout;
        }

        internal BlockTableRecord EnsureBlock(string name)
        {
            return (BlockTableRecord)Blocks.Find(name) ?? Blocks.Add(new BlockTableRecord { Name = name });
        }

        internal LayerTableRecord EnsureLayer(string name)
        {
            return (LayerTableRecord)Layers.Find(name) ?? Layers.Add(new LayerTableRecord { Name = name, Color = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7), PlotStyleName = "Normal" });
        }

        internal void EnsureLinetype(string name)
        {
            if (Linetypes.Find(name) == null)
            {
                Linetypes.Add(new LinetypeTableRecord { Name = name });
            }
        }

        /// <summary>A copy of an entity of another database, with the layers and block definitions it uses.</summary>
        internal Entity Import(Entity entity, Database source)
        {
            Entity copy = entity.Clone();
            LayerTableRecord layer = (LayerTableRecord)source.Layers.Find(entity.Layer);
            if (layer != null && Layers.Find(layer.Name) == null)
            {
                EnsureLinetype(layer.Linetype);
                LayerTableRecord imported = Layers.Add((LayerTableRecord)layer.MemberwiseCopy());
                imported.Owner = this;
            }
            BlockReference reference = entity as BlockReference;
            if (reference != null && Blocks.Find(reference.BlockName) == null)
            {
                BlockTableRecord block = EnsureBlock(reference.BlockName);
                foreach (Entity inner in ((BlockTableRecord)source.Blocks.Find(reference.BlockName)).Live)
                {
                    block.AppendEntity(Import(inner, source));
                }
            }
            return copy;
        }

        private void EnsureDefaults()
        {
            EnsureLayer("0");
            EnsureLinetype("Continuous");
            foreach (LayerTableRecord layer in Layers.Records)
            {
                EnsureLinetype(layer.Linetype);
            }
            EnsureBlock(BlockTableRecord.ModelSpace);
            if (!LayoutDictionary.Layouts.Any(l => l.ModelType))
            {
                LayoutDictionary.Layouts.Insert(0, new Layout { LayoutName = "Model", BlockName = BlockTableRecord.ModelSpace, Owner = this });
            }
            if (_cannoscale == null && _contexts.AnnotationScales.Items.Count > 0)
            {
                _cannoscale = _contexts.AnnotationScales.Items[0].Name;
            }
        }
    }
}
