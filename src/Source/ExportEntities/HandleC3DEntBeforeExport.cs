/*
 * Prepares a Civil 3D model space for DWG/DGN export by turning selected Civil objects into plain
 * AutoCAD entities. A single read pass sorts catchments, catchment labels, COGO points and
 * intersections into collections, and both GetEnitiesType and DoExport reuse that pass. DoExport
 * explodes visible catchment labels, catchments and COGO points in one write transaction. It also
 * erases hidden catchment objects, and a failure rolls all of this back. Two helper classes
 * snapshot the draw order table's length and move the newly appended entities above a base object,
 * so exploded pieces keep the stacking position of their source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source.ExportEntities
{
    class HandleC3DEntBeforeExport
    {
        /// <summary>
        /// These fields are shared by every method and are reassigned each time a method opens a
        /// new transaction. They are only valid inside the transaction that set them.
        /// </summary>
        protected BlockTable m_bt = null;
        protected BlockTableRecord m_btr = null;
        protected Transaction m_tr = null;
        protected Database m_dbCur = null;

        /// <summary>
        /// Catchments and labels that are invisible, or that sit on frozen, off or hidden layers,
        /// go into dbocTobeDeleted instead of these lists.
        /// </summary>
        private DBObjectCollection dbocExCatchmentLabel = new DBObjectCollection();
        private DBObjectCollection dbocExCatchment = new DBObjectCollection();
        private DBObjectCollection dbocTobeDeleted = new DBObjectCollection();
        /// <summary>
        /// Only visible COGO points on usable layers are kept. Hidden COGO points are left
        /// untouched.
        /// </summary>
        private DBObjectCollection dbocCogoPoint = new DBObjectCollection();
        private DBObjectCollection dbocIntersection = new DBObjectCollection();

        /// <summary>
        /// These guards make collection and export run at most once per instance. Each is set
        /// before its work starts, so a throw does not cause a retry.
        /// </summary>
        private bool getDBObjectColDone = false;
        private bool doExportDone = false;

        /// <summary>
        /// Intersection takes priority: a drawing that has both intersections and catchments
        /// reports HasIntersection.
        /// </summary>
        public enum C3DEntitiesType
        {
            NoSuchEntity = 0,
            HasCatchmentAndCogoPoint = 1,
            HasIntersection = 2,
        }

        public HandleC3DEntBeforeExport(Database inputDb)
        {
            m_dbCur = inputDb;
            m_bt = null;
            m_btr = null;
            m_tr = null;
            
            // This reads the shared export view model, so ExportCommand._viewModel must already be
            // set before this object is constructed.
            if (ExportCommand._viewModel.SelectedExportFileType == ViewModelEnum.ExportFileType.ExDgn)
            {
                //to make lineType looks same as those in AutoCAD, we have to set their value proportionally
                Utils.HandleLTScale(inputDb);
            }
        }

        protected bool IsCatchment(DBObject dbObj)
        {
            return dbObj.ObjectId.ObjectClass.DxfName == "AECC_CATCHMENT";
        }

        /// <summary>
        /// This matches any class whose DXF name starts with AECC_CATCHMENT and ends with LABEL.
        /// The plain catchment name AECC_CATCHMENT itself does not end with LABEL, so it is not
        /// counted as a label.
        /// </summary>
        protected bool IsCatchmentLabel(DBObject dbObj)
        {
            ObjectId dbObjId = dbObj.ObjectId;
            if (dbObjId.ObjectClass.DxfName.StartsWith("AECC_CATCHMENT"))
            {
                return dbObj.ObjectId.ObjectClass.DxfName.EndsWith("LABEL");
            }
            return false;
        }
            
        private bool IsCogoPoint(Entity entity)
        {
            return entity.ObjectId.ObjectClass.DxfName.StartsWith("AECC_COGO_POINT");
        }

        private bool IsIntersection(Entity entity)
        {
            return entity.ObjectId.ObjectClass.DxfName == "AECC_INTERSECTION";
        }

        private bool IsParcel(Entity entity)
        {
            return entity.ObjectId.ObjectClass.DxfName == "AECC_PARCEL";
        }

        /// <summary>
        /// Returns on the first parcel found in model space. The transaction is disposed without a
        /// commit, which is harmless because everything was opened for read.
        /// </summary>
        public bool HasParcel()
        {
            m_tr = m_dbCur.TransactionManager.StartTransaction();
            Entity entity = null;

            using (Transaction curTr = m_tr)
            {
                m_bt = m_tr.GetObject(m_dbCur.BlockTableId, OpenMode.ForRead) as BlockTable;
                m_btr = (BlockTableRecord)
                         m_tr.GetObject(m_bt[BlockTableRecord.ModelSpace],
                                        OpenMode.ForRead);

                foreach (ObjectId objId in m_btr)
                {
                    entity = objId.GetObject(OpenMode.ForRead) as Entity;
                    if (entity != null && IsParcel(entity))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Opens model space for read and sorts its entities. The transaction is never committed,
        /// so later writers reopen these objects by ObjectId.
        /// </summary>
        private void GetDBObjectCol()
        {
            if (getDBObjectColDone)
            {
                return;
            }

            getDBObjectColDone = true;

            // get necessary data from C3D drawing
            m_tr = m_dbCur.TransactionManager.StartTransaction();

            Entity entity = null;

            using (Transaction curTr = m_tr)
            {
                m_bt = m_tr.GetObject(m_dbCur.BlockTableId, OpenMode.ForRead) as BlockTable;
                m_btr = (BlockTableRecord)
                         m_tr.GetObject(m_bt[BlockTableRecord.ModelSpace],
                                        OpenMode.ForRead);

                foreach (ObjectId objId in m_btr)
                {
                    entity = objId.GetObject(OpenMode.ForRead) as Entity;
                    if (entity != null)
                    {
                        bool isIntersection = IsIntersection(entity);
                        bool isCatchment = IsCatchment(entity);
                        bool isCatchmentLabel = IsCatchmentLabel(entity);

                        //separate different types of entities into different collections
                        if (isCatchment || isCatchmentLabel)
                        {
                            ObjectId layerObjId = entity.LayerId;
                            LayerTableRecord ltr = layerObjId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                            // A catchment that is not shown, either directly or through its layer,
                            // is queued for erasing instead of being exploded.
                            if (!entity.Visible || ltr.IsFrozen || ltr.IsOff || ltr.IsHidden)
                            {
                                dbocTobeDeleted.Add(entity);
                            }
                            else if (isCatchmentLabel)
                            {
                                dbocExCatchmentLabel.Add(entity);
                            }
                            else // isCatchment
                            {
                                dbocExCatchment.Add(entity);
                            }
                        }
                        else // to handle cogopoints
                        {
                            // Every non-catchment entity reaches this branch, intersections
                            // included. Only COGO points pass the visibility test, though.
                            bool isCogoPoint = IsCogoPoint(entity);
                            LayerTableRecord ltr = entity.LayerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                            if (isCogoPoint && entity.Visible && !ltr.IsFrozen && !ltr.IsOff && !ltr.IsHidden)
                            {
                                dbocCogoPoint.Add(entity);
                            }
                        }
                        // Intersections are collected separately from the branches above. DoExport
                        // does not act on them.
                        if(isIntersection)
                        {
                            dbocIntersection.Add(entity);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Triggers the one-time collection, then reports a category. An empty model space gives
        /// NoSuchEntity, while a drawing with only hidden catchments still gives
        /// HasCatchmentAndCogoPoint.
        /// </summary>
        public C3DEntitiesType GetEnitiesType()
        {
            GetDBObjectCol();
            if (dbocIntersection.Count > 0)
            {
                return C3DEntitiesType.HasIntersection;
            }
            if (dbocExCatchmentLabel.Count > 0 || dbocExCatchment.Count > 0 || dbocTobeDeleted.Count > 0 || dbocCogoPoint.Count > 0)
            {
                return C3DEntitiesType.HasCatchmentAndCogoPoint;
            }
            return C3DEntitiesType.NoSuchEntity;
        }

        public void DoExport()
        {
            if (doExportDone)
            {
                return;
            }

            doExportDone = true;
            GetDBObjectCol();

            // Intersections alone do not trigger an explosion, because the check looks only at the
            // catchment and COGO lists.
            if (dbocExCatchmentLabel.Count > 0 || dbocExCatchment.Count > 0 || dbocTobeDeleted.Count > 0 || dbocCogoPoint.Count > 0)
            {
                // The document is locked because Explode1X writes to the database.
                using (AcApi.CurDoc.LockDocument())
                {
                    Explode1X();
                }
            }
        }
        
        protected void Explode1X()
        {
            try
            {
                // All explosions and erasures share this one transaction. Commit is its last step,
                // so an exception anywhere leaves the drawing unchanged, and the error is only
                // logged.
                m_tr = m_dbCur.TransactionManager.StartTransaction();

                Entity entity = null;

                using (Transaction curTr = m_tr)
                {
                    m_bt = m_tr.GetObject(m_dbCur.BlockTableId, OpenMode.ForRead) as BlockTable;
                    m_btr = m_tr.GetObject(m_bt[BlockTableRecord.ModelSpace],
                                           OpenMode.ForWrite) as BlockTableRecord;

                    //explode different types of entities respectively

                    //draw order can not be changed, or else label entity could be overlapped by its boundary
                    ExplodeDbObjs(dbocExCatchmentLabel, true, true);                    
                    // Labels get a deeper explosion of the block references they produce, while
                    // catchments are exploded only one level. Both erase the original object.
                    ExplodeDbObjs(dbocExCatchment, false, true);

                    ExplodeCogoPoints(dbocCogoPoint);

                    // delete some old catchmentlabel

                    foreach (DBObject dbObj in dbocTobeDeleted)
                    {
                        entity = dbObj.ObjectId.GetObject(OpenMode.ForWrite) as Entity;
                        if (entity != null)
                        {
                            entity.Erase();
                        }
                    }

                    m_tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("Explode1X", ex);
            }

        }

        /// <summary>
        /// Splits the objects into runs whose positions follow one another in the full draw order,
        /// so that each run can be handled as one batch. For example, draw order indexes 5, 6, 7
        /// and 10 give the runs [5,6,7] and [10].
        /// </summary>
        private void BuildContinuousObjIdsList(DBObjectCollection dbObjs, ref List<ObjectIdCollection> objIdsList)
        {
            DrawOrderTable drawOrderTable
                = (m_btr.DrawOrderTableId.GetObject(OpenMode.ForRead))
                as DrawOrderTable;

            //this is the Full draw order sequence
            //frist all ents in m_btr is in m_btr drawOrderTable
            ObjectIdCollection drawOrderFull = drawOrderTable.GetFullDrawOrder(0);
            // The value -100 can never equal a found index minus one. A missing id gives -1, so
            // the first object always starts a new run.
            int baseIndex = -100;
            ObjectIdCollection dbIds = null;
            foreach (DBObject dbObj in dbObjs)
            {
                ObjectId objId = dbObj.ObjectId;
                int curIndex = drawOrderFull.IndexOf(objId);
                // This only continues the current run when the index is exactly one past the
                // previous object's index. Input order therefore matters, and an out-of-order
                // collection produces more, smaller runs.
                if (baseIndex + 1 == curIndex)
                {
                    dbIds.Add(objId);
                }
                else
                {
                    dbIds = new ObjectIdCollection();
                    dbIds.Add(objId);
                    objIdsList.Add(dbIds);
                }
                baseIndex = curIndex;
            }
        }

        /// <summary>
        /// Each object is exploded in turn. Its pieces are appended to model space, moved above the
        /// original in draw order, and then the original is erased if eraseOldEntity is set.
        /// </summary>
        private void ExplodeDbObjs(DBObjectCollection dbObjs, bool explodeBlockRef, bool eraseOldEntity)
        {
            // The tracker is created once per collection. Its stored count moves forward after
            // each move, so each call only relocates the pieces of the current object.
            AeccDrawOrderInfo drawOrderInfo = new AeccDrawOrderInfo(m_btr);
            foreach (DBObject dbObj in dbObjs)
            {
                drawOrderInfo.SetBaseObjId(dbObj.ObjectId);

                DBObjectCollection dbCol = Utils.ExplodeEntityAtCurDB(dbObj.ObjectId);
                for (int j = 0; j < dbCol.Count; ++j)
                {
                    Entity entity = dbCol[j] as Entity;
                    m_btr.AppendEntity(entity);
                    m_tr.AddNewlyCreatedDBObject(entity, true);

                    // Only the first-level pieces that are block references are exploded further,
                    // and only when explodeBlockRef is set.
                    if (explodeBlockRef && entity is BlockReference)
                    {
                        BlockReference blockRef = (BlockReference)entity;
                        blockRef.UpgradeOpen();
                        ExBlockReference.ExplodeBlockReference(m_tr, m_btr, blockRef);
                    }
                }

                // New entities land at the end of the draw order. This moves them back to the
                // source object's position, so labels stay above the catchment boundaries exploded
                // after them.
                drawOrderInfo.MoveAddedEntAboveBaseObj();

                if (eraseOldEntity)
                {
                    // The object was collected in an earlier transaction, so it is opened again here.
                    dbObj.ObjectId.GetObject(OpenMode.ForWrite).Erase();
                }
            }
        }

        /// <summary>
        /// COGO points are processed one contiguous draw order run at a time, so each run's pieces
        /// can be moved as a single group.
        /// </summary>
        private void ExplodeCogoPoints(DBObjectCollection dbObjs)
        {
            //build id list basing assumption that the id sequence of all ents in one batch is continuous
            List<ObjectIdCollection> dbObjIdsList = new List<ObjectIdCollection>();
            BuildContinuousObjIdsList(dbObjs, ref dbObjIdsList);

            foreach (ObjectIdCollection objIds in dbObjIdsList)
            {
                ExplodeCogoPoints_continuousIds(objIds);
            }
        }

        /// <summary>
        /// Explodes every point in one contiguous run. At the end, it moves all the resulting
        /// pieces above the last point of the run in one draw order move.
        /// </summary>
        private void ExplodeCogoPoints_continuousIds(ObjectIdCollection dbObjIds)
        {
            if (dbObjIds == null || dbObjIds.Count == 0)
            {
                return;
            }

            AeccDrawOrderInfo_continuous drawOrderInfo = new AeccDrawOrderInfo_continuous(m_btr);
            // The run's last id serves as the anchor, because it is the topmost of the consecutive
            // points.
            drawOrderInfo.SetLastBaseObjId(dbObjIds[dbObjIds.Count - 1]);
            
            foreach (ObjectId entId in dbObjIds)
            {
                DBObjectCollection dbCol = Utils.ExplodeEntityAtCurDB(entId);
                for (int j = 0; j < dbCol.Count; ++j)
                {
                    Entity entity = dbCol[j] as Entity;
                    m_btr.AppendEntity(entity);
                    m_tr.AddNewlyCreatedDBObject(entity, true);
                    // Each exploded piece is treated as a block reference and exploded one more
                    // level. A piece that is not a block reference is passed on as null.
                    entity.UpgradeOpen();

                    // explode level1 (non-point blocks excluded) and return 
                    DBObjectCollection subDbCol = ExBlockReference.ExplodePointBlockReferenceLevel1(m_tr, m_btr, (entity as BlockReference));
                    for (int k = 0; k < subDbCol.Count; k++)
                    {
                        Entity entitySubBlk = subDbCol[k] as Entity;
                        if (k == 0) // the 1st ent of level1 is the pointBlkReference in which inner block is cancelled
                        {
                            if (entitySubBlk is BlockReference)
                            {
                                BlockReference blkRef = (BlockReference)entitySubBlk;
                                ObjectId btrId = blkRef.BlockTableRecord;
                                BlockTableRecord btr = (BlockTableRecord)btrId.GetObject(OpenMode.ForRead);
                                // A definition that has no valid entity ids means the point marker
                                // drew nothing. The reference is then replaced by a DBPoint at its
                                // insertion point, so the point location is still exported.
                                bool btrNotEmpty = false;
                                foreach (ObjectId objId in btr)
                                {
                                    if (objId.IsValid)
                                    {
                                        btrNotEmpty = true;
                                        break;
                                    }
                                }
                                if (!btrNotEmpty)
                                {
                                    DBPoint point = new DBPoint(blkRef.Position);
                                    m_btr.AppendEntity(point);
                                    m_tr.AddNewlyCreatedDBObject(point, true);
                                    blkRef.UpgradeOpen();
                                    blkRef.Erase();
                                }
                            }
                        }
                        else if (entitySubBlk is BlockReference)
                        {
                            BlockReference blockRef = (BlockReference)entitySubBlk;
                            blockRef.UpgradeOpen();
                            // explode from the blkRef to bottom except of the pointBlkReferences 
                            ExBlockReference.ExplodeBlockReference(m_tr, m_btr, blockRef);
                        }
                    }
                }
            }
            
            drawOrderInfo.MoveAddedEntAboveBaseObj();
        }
    }

    /// <summary>
    /// Tracks the draw order table's length when it is created. It then moves everything appended
    /// since then above a single anchor object.
    /// </summary>
    class AeccDrawOrderInfo_continuous
    {
        private ObjectId m_baseObjId;
        private DrawOrderTable m_drawOrderTable;
        private int m_iOldEntCount;

        public AeccDrawOrderInfo_continuous(BlockTableRecord btr)
        {                
            m_drawOrderTable = ((btr.DrawOrderTableId.GetObject(OpenMode.ForRead)) as DrawOrderTable);
            // The constructor must run before any entities are appended, or those entities count
            // as old and are never moved.
            m_iOldEntCount =m_drawOrderTable.GetFullDrawOrder(0).Count;
        }

        public void SetLastBaseObjId(ObjectId baseObjId)
        {
            m_baseObjId = baseObjId;            
        }       

        public void MoveAddedEntAboveBaseObj()
        {
            ObjectIdCollection drawOrderFull = m_drawOrderTable.GetFullDrawOrder(0);
            int newCount = drawOrderFull.Count;

            // When nothing was appended, the table is left as it is and is never opened for write.
            if (newCount > m_iOldEntCount)
            {
                ObjectIdCollection newEntObjIds = new ObjectIdCollection();
                for (int i = m_iOldEntCount; i < newCount; ++i)
                {
                    newEntObjIds.Add(drawOrderFull[i]);
                }
                // Advancing the count keeps a second call from moving the same entities again.
                m_iOldEntCount = newCount;
                m_drawOrderTable.UpgradeOpen();
                m_drawOrderTable.MoveAbove(newEntObjIds, m_baseObjId);
            }
        }
    }

    /// <summary>
    /// Works the same as the continuous variant, but the anchor is meant to be reset through
    /// SetBaseObjId before each object is exploded.
    /// </summary>
    class AeccDrawOrderInfo
    {
        private ObjectId m_baseObjId;
        private DrawOrderTable m_drawOrderTable;
        private int m_iOldEntCount;

        public AeccDrawOrderInfo(BlockTableRecord btr)
        {
            m_drawOrderTable = ((btr.DrawOrderTableId.GetObject(OpenMode.ForRead)) as DrawOrderTable);
            m_iOldEntCount = m_drawOrderTable.GetFullDrawOrder(0).Count;
        }

        public void SetBaseObjId(ObjectId baseObjId)
        {
            m_baseObjId = baseObjId;
        }

        /// <summary>
        /// Collects the ids added since the last move and places them directly above the current
        /// base object in the draw order.
        /// </summary>
        public void MoveAddedEntAboveBaseObj()
        {
            ObjectIdCollection drawOrderFull = m_drawOrderTable.GetFullDrawOrder(0);
            int newCount = drawOrderFull.Count;

            if (newCount > m_iOldEntCount)
            {
                ObjectIdCollection newEntObjIds = new ObjectIdCollection();
                for (int i = m_iOldEntCount; i < newCount; ++i)
                {
                    newEntObjIds.Add(drawOrderFull[i]);
                }
                m_iOldEntCount = newCount;
                m_drawOrderTable.UpgradeOpen();
                m_drawOrderTable.MoveAbove(newEntObjIds, m_baseObjId);
            }
        }
    }
}
