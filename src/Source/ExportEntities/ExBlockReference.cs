using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source.ExportEntities
{
    /// <summary>
    /// Replaces block references by the entities of their blocks, in the block that holds them.
    /// </summary>
    internal static class ExBlockReference
    {
        /// <summary>
        /// Explodes every block reference of the collection down to plain entities. Without a
        /// transaction and block, it opens its own and works in the database's model space.
        /// </summary>
        internal static void ExplodeBlockReferenceCollection(Database db, Transaction tr, BlockTableRecord btr, DBObjectCollection blockReferences)
        {
            if (tr == null)
            {
                using (AcApi.CurDoc.LockDocument())
                {
                    using (Transaction ownTr = db.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = (BlockTable)ownTr.GetObject(db.BlockTableId, OpenMode.ForRead);
                        ExplodeBlockReferenceCollection(db, ownTr, (BlockTableRecord)ownTr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite), blockReferences);
                        ownTr.Commit();
                    }
                }
                return;
            }
            foreach (DBObject dbObj in blockReferences)
            {
                BlockReference blockRef = dbObj as BlockReference;
                if (blockRef != null)
                {
                    blockRef.UpgradeOpen();
                    ExplodeBlockReference(tr, btr, blockRef);
                }
            }
        }

        /// <summary>
        /// Replaces the block reference by its block's entities, exploding nested block references
        /// down to the bottom.
        /// </summary>
        internal static void ExplodeBlockReference(Transaction tr, BlockTableRecord btr, BlockReference blockRef)
        {
            foreach (DBObject piece in ExplodePointBlockReferenceLevel1(tr, btr, blockRef))
            {
                BlockReference nested = piece as BlockReference;
                if (nested != null)
                {
                    ExplodeBlockReference(tr, btr, nested);
                }
            }
        }

        /// <summary>
        /// Replaces the block reference by its block's entities, one level only, and returns them;
        /// nested block references stay. Anything else than a block reference gives none.
        /// </summary>
        internal static DBObjectCollection ExplodePointBlockReferenceLevel1(Transaction tr, BlockTableRecord btr, BlockReference blockRef)
        {
            if (blockRef == null)
            {
                return new DBObjectCollection();
            }
            DBObjectCollection pieces = Utils.ExplodeEntityAtCurDB(blockRef.ObjectId);
            foreach (DBObject piece in pieces)
            {
                btr.AppendEntity((Entity)piece);
                tr.AddNewlyCreatedDBObject(piece, true);
            }
            blockRef.Erase();
            return pieces;
        }
    }
}
