// Stand-in for the CAD host's drawing database. Not the host's code: a database keeps its
// objects in memory (blocks with their entities, layers, linetypes, text styles, the viewport,
// the layouts dictionary, annotation scales, draw order and xref blocks) and reads and writes
// the stand-in's own text format (DrawingFile.cs). There is no geometry: an entity explodes into
// the pieces its file lists, a block reference into its block's entities.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum DwgVersion
    {
        Current,
        AC1027,
        AC1024,
        AC1021,
        AC1018,
        AC1015
    }

    public enum DuplicateRecordCloning
    {
        Ignore
    }

    public enum XrefStatus
    {
        NotAnXref,
        Resolved,
        FileNotFound
    }

    public enum LineWeight
    {
        ByLayer,
        ByBlock,
        ByLineWeightDefault
    }

    public struct ObjectId : IEquatable<ObjectId>
    {
        internal readonly DBObject Target;

        internal ObjectId(DBObject target)
        {
            Target = target;
        }

        public bool IsNull
        {
            get { return Target == null; }
        }

        public bool IsErased
        {
            get { return Target != null && Target.IsErased; }
        }

        public bool IsValid
        {
            get { return Target != null && !Target.IsErased; }
        }

        public RXClass ObjectClass
        {
            get { return new RXClass(Target.GetType().Name, Target.DxfName); }
        }

        public DBObject GetObject(OpenMode mode)
        {
            if (Target == null)
            {
                throw new InvalidOperationException("The object id is null.");
            }
            // No open state is kept: an object opened ForRead can still be changed, and an erased
            // object is returned rather than refused, whereas the host needs a running transaction
            // and throws when the object is erased or not open for write.
            if (mode == OpenMode.ForWrite)
            {
                Target.UpgradeOpen();
            }
            return Target;
        }

        public bool Equals(ObjectId other)
        {
            return ReferenceEquals(Target, other.Target);
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && Equals((ObjectId)obj);
        }

        public override int GetHashCode()
        {
            return Target == null ? 0 : Target.GetHashCode();
        }
    }

    public abstract class DBObject
    {
        internal Database Owner;

        public ObjectId ObjectId
        {
            get { return new ObjectId(this); }
        }

        public bool IsErased { get; private set; }

        internal virtual string DxfName
        {
            get { return GetType().Name.ToUpperInvariant(); }
        }

        public void UpgradeOpen()
        {
            if (Owner != null)
            {
                Owner.Modified = true;
            }
        }

        public void Erase()
        {
            IsErased = true;
            UpgradeOpen();
        }

        internal DBObject MemberwiseCopy()
        {
            return (DBObject)MemberwiseClone();
        }
    }

    /// <summary>A drawing object; its class is its DXF name, e.g. LINE or AECC_PARCEL.</summary>
    public class Entity : DBObject
    {
        private readonly string _dxfName;
        internal string Layer = "0";
        internal List<Entity> Pieces = new List<Entity>();

        internal Entity(string dxfName)
        {
            _dxfName = dxfName;
            Color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
            Linetype = "ByLayer";
            PlotStyleName = "ByLayer";
            Visible = true;
        }

        internal override string DxfName
        {
            get { return _dxfName; }
        }

        public Color Color { get; set; }
        public string Linetype { get; set; }
        public LineWeight LineWeight { get; set; }
        public string PlotStyleName { get; set; }
        public Transparency Transparency { get; set; }
        public bool Visible { get; internal set; }

        public ObjectId LayerId
        {
            get { return Owner == null ? new ObjectId() : Owner.Layers[Layer]; }
        }

        /// <summary>Adds copies of the pieces this entity is made of; one without pieces can't be exploded.</summary>
        public virtual void Explode(DBObjectCollection entitySet)
        {
            // A piece-less entity throws InvalidOperationException here, where the host reports
            // its own runtime exception for an entity that can't be exploded.
            if (Pieces.Count == 0)
            {
                throw new InvalidOperationException("The entity can't be exploded.");
            }
            foreach (Entity piece in Pieces)
            {
                entitySet.Add(piece.Clone());
            }
        }

        internal Entity Clone()
        {
            Entity copy = (Entity)MemberwiseClone();
            copy.Owner = null;
            copy.Pieces = Pieces.Select(p => p.Clone()).ToList();
            return copy;
        }
    }

    public class BlockReference : Entity
    {
        internal string BlockName;

        internal BlockReference(string blockName) : base("INSERT")
        {
            BlockName = blockName;
        }

        public string Name
        {
            get { return BlockName; }
        }

        public Point3d Position { get; internal set; }

        public ObjectId BlockTableRecord
        {
            get { return Owner.Blocks[BlockName]; }
        }

        /// <summary>Explodes into copies of the entities of its block.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (Entity entity in ((BlockTableRecord)Owner.Blocks.Find(BlockName)).Live)
            {
                entitySet.Add(entity.Clone());
            }
        }
    }

    public class DBPoint : Entity
    {
        public DBPoint(Point3d position) : base("POINT")
        {
            Position = position;
        }

        public Point3d Position { get; private set; }
    }

    public class SymbolTable : DBObject, IEnumerable
    {
        internal readonly List<SymbolTableRecord> Records = new List<SymbolTableRecord>();

        public ObjectId this[string name]
        {
            get
            {
                SymbolTableRecord record = Find(name);
                if (record == null)
                {
                    // A missing name throws the .NET KeyNotFoundException here, whereas the host's
                    // indexer throws its own runtime exception (eKeyNotFound).
                    throw new KeyNotFoundException(name);
                }
                return record.ObjectId;
            }
        }

        internal SymbolTableRecord Find(string name)
        {
            return Records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        internal T Add<T>(T record) where T : SymbolTableRecord
        {
            record.Owner = Owner;
            Records.Add(record);
            return record;
        }

        public IEnumerator GetEnumerator()
        {
            return Records.Where(r => !r.IsErased).Select(r => r.ObjectId).ToList().GetEnumerator();
        }
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    public class ViewTable : SymbolTable
    {
    }

    public class SymbolTableRecord : DBObject
    {
        private string _name = string.Empty;

        public string Name
        {
            get { return _name; }
            internal set { _name = value; }
        }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public static readonly string ModelSpace = "*Model_Space";
        internal static readonly string PaperSpace = "*Paper_Space";
        internal readonly List<Entity> Entities = new List<Entity>();
        internal string XrefPath;
        internal Database XrefDatabase;
        private DrawOrderTable _drawOrder;

        internal IEnumerable<Entity> Live
        {
            get { return Entities.Where(e => !e.IsErased).ToList(); }
        }

        /// <summary>An xref block is resolved while its drawing file is there.</summary>
        public XrefStatus XrefStatus
        {
            get
            {
                if (XrefPath == null)
                {
                    return XrefStatus.NotAnXref;
                }
                return File.Exists(Owner.ResolvePath(XrefPath)) ? XrefStatus.Resolved : XrefStatus.FileNotFound;
            }
        }

        public ObjectId DrawOrderTableId
        {
            get
            {
                if (_drawOrder == null)
                {
                    _drawOrder = new DrawOrderTable(this) { Owner = Owner };
                }
                return _drawOrder.ObjectId;
            }
        }

        /// <summary>The xref's drawing, read on first use; an unresolved one gives an empty database that names its file.</summary>
        public Database GetXrefDatabase(bool includeUnresolved)
        {
            if (XrefDatabase == null && XrefPath != null)
            {
                string path = Owner.ResolvePath(XrefPath);
                XrefDatabase = new Database(false, true);
                if (File.Exists(path))
                {
                    XrefDatabase.ReadDwgFile(path, FileShare.Read, false, null);
                }
                XrefDatabase.Filename = path;
            }
            return XrefDatabase;
        }

        public ObjectId AppendEntity(Entity entity)
        {
            entity.Owner = Owner;
            Owner.EnsureLayer(entity.Layer);
            Entities.Add(entity);
            Owner.Modified = true;
            return entity.ObjectId;
        }

        public IEnumerator GetEnumerator()
        {
            return Live.Select(e => e.ObjectId).ToList().GetEnumerator();
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        internal string Linetype = "Continuous";

        public Color Color { get; set; }
        public LineWeight LineWeight { get; internal set; }
        public string PlotStyleName { get; internal set; }
        public Transparency Transparency { get; internal set; }
        public bool IsFrozen { get; internal set; }
        public bool IsOff { get; internal set; }
        public bool IsHidden { get; internal set; }

        public ObjectId LinetypeObjectId
        {
            get { return Owner.Linetypes[Linetype]; }
        }
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public string FileName { get; set; }
        public string BigFontFileName { get; set; }
        public string Font { get; set; }
        public double ObliquingAngle { get; set; }
        public double TextSize { get; set; }
        public bool IsVertical { get; set; }
        public bool IsShapeFile { get; set; }
        public bool Annotative { get; set; }
    }

    /// <summary>The view settings of a viewport; the stand-in only keeps and copies them.</summary>
    public class ViewportTableRecord : SymbolTableRecord
    {
        public Point3d CenterPoint { get; set; }
        public Point3d Target { get; set; }
        public Point3d ViewDirection { get; set; }
        public double ViewTwist { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double SnapAngle { get; set; }
        public Point3d SnapBase { get; set; }
        public bool SnapEnabled { get; set; }
        public Point3d SnapIncrements { get; set; }
        public Point3d LowerLeftCorner { get; set; }
        public Point3d UpperRightCorner { get; set; }
        public double Elevation { get; set; }
        public int CircleSides { get; set; }
        public double BackClipDistance { get; set; }
        public bool BackClipEnabled { get; set; }
        public ObjectId Background { get; set; }
        public double Brightness { get; set; }
        public bool FrontClipAtEye { get; set; }
        public double FrontClipDistance { get; set; }
        public bool FrontClipEnabled { get; set; }
        public double LensLength { get; set; }
        public bool PerspectiveEnabled { get; set; }
        public bool GridAdaptive { get; set; }
        public bool GridBoundToLimits { get; set; }
        public bool GridEnabled { get; set; }
        public bool GridFollow { get; set; }
        public Point3d GridIncrements { get; set; }
        public short GridMajor { get; set; }
        public bool GridSubdivisionRestricted { get; set; }
        public bool IconAtOrigin { get; set; }
        public bool IconEnabled { get; set; }
        public bool IsometricSnapEnabled { get; set; }
        public int SnapPair { get; set; }
        public object ToneOperatorParameters { get; set; }
        public bool UcsSavedWithViewport { get; set; }
    }

    public struct DBDictionaryEntry
    {
        internal DBDictionaryEntry(ObjectId value)
        {
            Value = value;
        }

        public ObjectId Value { get; private set; }
    }

    public class DBDictionary : DBObject, IEnumerable
    {
        internal readonly List<Layout> Layouts = new List<Layout>();

        public IEnumerator GetEnumerator()
        {
            return Layouts.Where(l => !l.IsErased).Select(l => new DBDictionaryEntry(l.ObjectId)).ToList().GetEnumerator();
        }
    }

    public class Layout : DBObject
    {
        internal string BlockName;

        public string LayoutName { get; internal set; }

        public bool ModelType
        {
            get { return string.Equals(BlockName, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase); }
        }
    }

    /// <summary>The draw order of a block: its entities in the order they are drawn, erased ones included.</summary>
    public class DrawOrderTable : DBObject
    {
        private readonly BlockTableRecord _block;

        internal DrawOrderTable(BlockTableRecord block)
        {
            _block = block;
        }

        public ObjectIdCollection GetFullDrawOrder(byte honorSortentsMask)
        {
            // The SORTENTS mask is ignored: the order is always the block's list order, whereas
            // the host compares the mask against the SORTENTS setting.
            ObjectIdCollection ids = new ObjectIdCollection();
            _block.Entities.ForEach(e => ids.Add(e.ObjectId));
            return ids;
        }

        /// <summary>Moves the entities, in their order, to just above the target.</summary>
        public void MoveAbove(ObjectIdCollection entityIds, ObjectId targetId)
        {
            List<Entity> moved = entityIds.Cast<ObjectId>().Select(id => (Entity)id.Target).ToList();
            _block.Entities.RemoveAll(moved.Contains);
            _block.Entities.InsertRange(_block.Entities.IndexOf((Entity)targetId.Target) + 1, moved);
        }
    }

    /// <summary>A list of objects or ids, enumerated as it was when enumeration began.</summary>
    public class HostCollection<T> : IEnumerable
    {
        private readonly List<T> _items = new List<T>();

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
        }

        public int Add(T value)
        {
            _items.Add(value);
            return _items.Count - 1;
        }

        public int IndexOf(T value)
        {
            return _items.IndexOf(value);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.ToList().GetEnumerator();
        }
    }

    public class DBObjectCollection : HostCollection<DBObject>
    {
    }

    public class ObjectIdCollection : HostCollection<ObjectId>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>Opens objects; the stand-in changes them in place, so a commit or abort changes nothing.</summary>
    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.GetObject(mode);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            // openErased is ignored, so erased objects come back either way, whereas the host
            // throws for an erased object unless openErased is true.
            return id.GetObject(mode);
        }

        /// <summary>
        /// Does nothing, since appended objects are already live in their block; the host registers
        /// the new object with the transaction so an abort can undo it.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public class HostApplicationServices
    {
        private static readonly HostApplicationServices _current = new HostApplicationServices();

        public static HostApplicationServices Current
        {
            get { return _current; }
        }

        public string UserRegistryProductRootKey
        {
            // A fixed key, not the registry root of an installed product as the host gives.
            get { return @"Software\CadHostStandIn"; }
        }
    }

    /// <summary>The layouts of the active document.</summary>
    public class LayoutManager
    {
        private static readonly LayoutManager _current = new LayoutManager();

        public static LayoutManager Current
        {
            get { return _current; }
        }

        private static Database ActiveDatabase
        {
            get { return ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database; }
        }

        public string CurrentLayout
        {
            get { return ActiveDatabase.CurrentLayout; }
            set { ActiveDatabase.CurrentLayout = value; }
        }

        public ObjectId GetLayoutId(string name)
        {
            return ActiveDatabase.FindLayout(name).ObjectId;
        }
    }

    public class ObjectContextManager
    {
        internal readonly ObjectContextCollection AnnotationScales;

        internal ObjectContextManager(Database db)
        {
            AnnotationScales = new ObjectContextCollection(db);
        }

        public ObjectContextCollection GetContextCollection(string name)
        {
            return name == "ACDB_ANNOTATIONSCALES" ? AnnotationScales : null;
        }
    }

    public class ObjectContextCollection : IEnumerable
    {
        private readonly Database _db;
        internal readonly List<ObjectContext> Items = new List<ObjectContext>();

        internal ObjectContextCollection(Database db)
        {
            _db = db;
        }

        /// <summary>A name already there is refused.</summary>
        public void AddContext(ObjectContext context)
        {
            if (Items.Any(c => c.Name == context.Name))
            {
                throw new InvalidOperationException("Duplicate context " + context.Name);
            }
            Items.Add(context);
        }

        /// <summary>The current annotation scale can't be removed.</summary>
        public void RemoveContext(string name)
        {
            if (_db.Cannoscale != null && _db.Cannoscale.Name == name)
            {
                throw new InvalidOperationException("The current scale can't be removed.");
            }
            Items.RemoveAll(c => c.Name == name);
        }

        public IEnumerator GetEnumerator()
        {
            return Items.ToList().GetEnumerator();
        }
    }

    public abstract class ObjectContext
    {
        public string Name { get; set; }
    }

    public class AnnotationScale : ObjectContext
    {
        public double PaperUnits { get; set; }
        public double DrawingUnits { get; set; }
    }

    public class XrefGraph
    {
        internal readonly List<XrefGraphNode> Nodes = new List<XrefGraphNode>();

        public int NumNodes
        {
            get { return Nodes.Count; }
        }

        public XrefGraphNode GetXrefNode(int index)
        {
            return Nodes[index];
        }
    }

    public class XrefGraphNode
    {
        public string Name { get; internal set; }
        public ObjectId BlockTableRecordId { get; internal set; }
        public XrefStatus XrefStatus { get; internal set; }
        public bool IsNested { get; internal set; }
    }
}
