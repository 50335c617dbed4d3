/*
 * Gathers the shared helpers of the DWG and DGN export. It lists drawings and their layouts for
 * the export tree. It prepares the active drawing by binding, detaching or exploding xrefs,
 * adjusting line type scale, renaming styles and making model space current. It copies the result
 * into a new database and saves it in a chosen DWG format, and it tracks temporary files for later
 * deletion. Folder listing shares static flags: GetFolderLayouts resets the read-only ones and the
 * recursive scan reads and sets them, so each dialog shows at most once per listing. MicroStation
 * detection is cached in static fields on first use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.IO;
using System.Linq;
using System.Reflection;
using AcApDb = Autodesk.AutoCAD.DatabaseServices;
using AcApSm = Autodesk.AutoCAD.ApplicationServices;
using AcCol  = Autodesk.AutoCAD.Colors;
using AcBrx  = Autodesk.AutoCAD.Runtime;
using AcGe   = Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Security.Permissions;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.Windows.Interop;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source
{
	using AcApServices = AutoCAD.ApplicationServices;

    using AcApp = Autodesk.AutoCAD.ApplicationServices;
    using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;
    using AcDb = Autodesk.AutoCAD.DatabaseServices;
    internal static class Utils
    {
        //for export layouts to a new db, then save it to dwg
        internal static bool ExportingOneLayoutToDwg = false;
        internal static ExportOneLayoutInfo ExportOneLayoutInfo = null;
        internal static Dictionary<string, string> OriginalNameResolvedName_Map = null;

        internal const string DefaultWeltatorDGN_Setups = @"C:\Weltator\HQ\C3D_2016\DGN_Setups\";
        internal const string C3DDGN_SetupsIni = "C3DDGNSetups.ini";
		internal const string DWS_FILE_PATH = "dwsfilepath";
        internal const string SlashChar = @"\";
        internal const string DwgFileSuffix = @".dwg";
        internal const string TxtFileSuffix = @".txt";
        /// <summary>
        /// Threshold in minutes, since PrintTimeSpanLog compares it with TotalMinutes; runs of 30
        /// seconds or less produce no log line.
        /// </summary>
        private const double MinPrintTimeSpan = 0.5;
        private const string standardLower = "standard";
        /// <summary>
        /// DrawingsAddRange prompts once the gathered list grows past this count, so 201 drawings
        /// trigger the prompt and 200 do not.
        /// </summary>
        private const int ManyDrawingsAlertCount = 200;
        /// <summary>
        /// Result code that IsContinueUseCurSourceFolder treats as the user declining to continue;
        /// any other dialog result counts as continuing.
        /// </summary>
        private const int ManyFilesDialogNoResult = 1002;

        /// <summary>
        /// While false, WriteLog returns at once, so neither the log file nor the Trace output
        /// receives anything.
        /// </summary>
        private static readonly bool ShowLog = false;
        private static readonly string LogFile = @"c:\temp\c3dExportLog.txt";
        /// <summary>
        /// Temporary DWG paths handed out by GetNotExistingTempDwgFile or added with
        /// AddTempDwgFile; DeleteTempDwgFiles deletes them all and empties the list.
        /// </summary>
        private static List<string> gTempFilesShouldDeleted = new List<string>();

        /// <summary>
        /// Appends one timestamped line to LogFile and to Trace, creating the log folder first if
        /// it is missing. The stream is opened in Append mode, so lines from earlier runs stay in
        /// the file. Any I/O failure is swallowed, so logging never interrupts an export.
        /// </summary>
        internal static void WriteLog(string str)
        {
            if (!ShowLog)
                return;

            try
            {
                string logFileFolder = System.IO.Path.GetDirectoryName(LogFile);
                if (!Directory.Exists(logFileFolder))
                    Directory.CreateDirectory(logFileFolder);

                FileStream fs = new FileStream(LogFile, FileMode.Append, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs);
                string sTemp = DateTime.Now.ToString() + " " + str;
                Trace.WriteLine(sTemp);
                sw.WriteLine(sTemp);
                sw.Close();
                fs.Close();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when MSLTSCALE was on and has now been turned off. A null database,
        /// MSLTSCALE already off, or any exception gives false, with nothing changed.
        /// </summary>
        internal static bool HandleLTScale(AcDb.Database db)
        {
            try
            {
                //if the active layout is paper space & Set Current LineTypeScale= false
                //the objects in paper space are shown not scaled check on lineType entities
                //that's because the option (Set Current LineTypeScale) not checked and the lineTypeScale is not reset to 1.0
                //so best way to solve that to check MSLTSCALE variable & make sure that it is always=1 and 
                //use LTSCALE variable to show the lineType in the two spaces (model/paper).
                if (db != null && db.MsLtScale )
                {
                    using (AcApi.CurDoc.LockDocument())
                    {
                        // Folds the current annotation scale into LTSCALE before MSLTSCALE is
                        // cleared. With LTSCALE 1 and an annotation scale whose DrawingUnits is
                        // 50, LTSCALE becomes 50.
                        db.Ltscale = (db.Ltscale * db.Cannoscale.DrawingUnits);
                        db.MsLtScale = false;
                    }

                    return true;
                }
            }
            catch
            { }

            return false;

        }
        /// <summary>
        /// Prefixes the message with a marker and the caller-given location so exception lines
        /// stand out in the log; like WriteLog it does nothing while logging is off.
        /// </summary>
        internal static void WriteExceptionLog(string exceptionPoint, System.Exception ex)
        {
            WriteLog(string.Format("!Exception here - {0}, {1}", exceptionPoint, ex.Message));
        }

        /// <summary>
        /// tsFrom is a TimeSpan built from start-time ticks, and the current ticks are wrapped the
        /// same way. Duration makes the difference positive whatever the order. A start taken 45
        /// seconds ago gives 0.75 minutes, above MinPrintTimeSpan, so one line is logged.
        /// </summary>
        internal static void PrintTimeSpanLog(TimeSpan tsFrom)
        {
            TimeSpan tsCur = new TimeSpan(System.DateTime.Now.Ticks);
            TimeSpan tsDifference = tsCur.Subtract(tsFrom).Duration();
            if (tsDifference.TotalMinutes > MinPrintTimeSpan)
            {
                WriteLog(string.Format("[Export time] {0} minutes", tsDifference.TotalMinutes));
            }
        }
        #region AcDb.Entity operation

        /// <summary>
        /// Explodes the entity into a new collection of pieces without changing the entity itself;
        /// the pieces are not added to any database. ObjectId.GetObject here relies on a
        /// transaction already running on the entity's database. On failure the exception is logged
        /// with the class and DXF name read so far, and the collection, possibly empty, is
        /// returned.
        /// </summary>
        internal static AcDb.DBObjectCollection ExplodeEntityAtCurDB(AcDb.ObjectId objId)
        {
            string dxfName = string.Empty;
            AcDb.DBObjectCollection lstDbCol = new AcDb.DBObjectCollection();
            try
            {
                AcDb.Entity entity = (AcDb.Entity)objId.GetObject(AcDb.OpenMode.ForRead);
                if (entity != null)
                {
                    // Kept only for the log entry in the catch block, so a failed explode can be
                    // traced to its object class.
                    dxfName = entity.ObjectId.ObjectClass.Name + " " + entity.ObjectId.ObjectClass.DxfName;
                    entity.Explode(lstDbCol);
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionLog(string.Format(" ExplodeEntityAtCurDB {0}", dxfName), ex);
            }
            return lstDbCol;
        }
        #endregion

        /// <summary>
        /// Maps the view model's DWG version choice to the database format passed to SaveAs. An
        /// option with no case returns false without writing a file. A SaveAs exception is logged
        /// and also gives false; true means SaveAs returned normally.
        /// </summary>
        internal static bool SaveToDwg(AcDb.Database db, string sFileName, ViewModelEnum.DwgVersion dwgVersion)
        {
            try
            {
                switch (dwgVersion)
                {
                    case ViewModelEnum.DwgVersion.Current:
                        db.SaveAs(sFileName, AcDb.DwgVersion.Current);
                        break;
                    case ViewModelEnum.DwgVersion.AutoCAD2013:
                        db.SaveAs(sFileName, AcDb.DwgVersion.AC1027);
                        break;
                    case ViewModelEnum.DwgVersion.AutoCAD2010:
                        db.SaveAs(sFileName, AcDb.DwgVersion.AC1024);
                        break;
                    case ViewModelEnum.DwgVersion.AutoCAD2007:
                        db.SaveAs(sFileName, AcDb.DwgVersion.AC1021);
                        break;
                    case ViewModelEnum.DwgVersion.AutoCAD2004:
                        db.SaveAs(sFileName, AcDb.DwgVersion.AC1018);
                        break;
                    case ViewModelEnum.DwgVersion.AutoCAD2000:
                        db.SaveAs(sFileName, AcDb.DwgVersion.AC1015);
                        break;
                    default:
                        return false;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionLog("SaveToDwg", ex);
                return false;
            }
            return true;
        }

        #region Operation Regarding DgnSetup.ini
        /// <summary>
        /// Looks for the setups ini beside this assembly and takes its folder entry. When the file
        /// or the entry is missing, it falls back to the built-in default folder constant. The
        /// result gets a trailing backslash and is returned only if that folder exists; otherwise
        /// the empty string is returned.
        /// </summary>
        internal static string GetDefaultDwsFilePath()
        {
            string c3dDgnSetupIniFilePath = GetC3DDGNSetupIniPath();
            string dwsFilePath = string.Empty;
            if (File.Exists(c3dDgnSetupIniFilePath))
                dwsFilePath = ReadDefaultDwsFilePath(c3dDgnSetupIniFilePath);
            if (string.IsNullOrEmpty(dwsFilePath))
                dwsFilePath = DefaultWeltatorDGN_Setups;
            dwsFilePath = PathAppendSlashOnNeeded(dwsFilePath);
            if (Directory.Exists(dwsFilePath))
            {
                return dwsFilePath;
            }

            return string.Empty;
        }
        /// <summary>
        /// Scans the ini for the first line starting with the DWS_FILE_PATH key and returns the
        /// text after '='. Each line is lowercased and trimmed before the test, so the key matches
        /// in any case and the returned path is lowercase too. For 'DwsFilePath = D:\Std\' the
        /// parts are 'dwsfilepath ' and ' d:\std\', giving 'd:\std\'. A line with a second '='
        /// splits into three parts and is skipped; no match gives the empty string.
        /// </summary>
        internal static string ReadDefaultDwsFilePath(string dgnsetupini)
        {
            IEnumerable<string> lines = System.IO.File.ReadLines(dgnsetupini);
            string strLine;
            foreach (var item in lines)
            {
                strLine = item.ToLower().Trim();
                if (strLine.StartsWith(DWS_FILE_PATH))
                {
                    string[] arrStr = strLine.Split(new char[] { '=' });
                    if (arrStr.Length == 2)
                    {
                        return arrStr[1].Trim();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Folder of the executing assembly's file, with a trailing backslash;
        /// GetC3DDGNSetupIniPath uses it as the base for the setups ini.
        /// </summary>
        internal static string GetCurModulePath()
        {
            string curModule = System.Reflection.Assembly.GetExecutingAssembly().Location;
            curModule = System.IO.Path.GetDirectoryName(curModule);
            return PathAppendSlashOnNeeded(curModule);
        }
        internal static string PathAppendSlashOnNeeded(string sPath)
        {
            // Adds a trailing backslash only when it is missing.
            return sPath + (sPath.EndsWith(SlashChar) ? "" : SlashChar);
        }
        /// <summary>
        /// the path of file C3DDGNSetups.ini
        /// </summary>
        /// <returns></returns>
        internal static string GetC3DDGNSetupIniPath()
        {
            return GetCurModulePath() + C3DDGN_SetupsIni;
        }

        /// <summary>
        /// Builds the standards folder from the host's per-user registry root: the AllUsersFolder
        /// value under HKEY_CURRENT_USER plus Data\Layer Standards. Registry.GetValue returns null
        /// when the key itself is missing; the EndsWith call then throws into the catch, which logs
        /// and returns empty. An existing key without the value yields the empty default, so only
        /// the root-relative path \Data\Layer Standards of the current drive is tested.
        /// </summary>
        internal static string GetDefaultDwsFilePath_FromACADEnv()
        {
            try
            {
                //get ACAD environment info
                string productKey = AcDb.HostApplicationServices.Current.UserRegistryProductRootKey;
                string keyName = @"HKEY_CURRENT_USER\" + productKey;
                string valueEmpty = string.Empty;
                string valueName = "AllUsersFolder";
                string value = (string)Microsoft.Win32.Registry.GetValue(keyName, valueName, valueEmpty);
                if (!value.EndsWith(SlashChar))
                    value += SlashChar;

                value += @"Data\Layer Standards";
                if (Directory.Exists(value))
                {
                    return value;
                }

            }
            catch (System.Exception ex)
            {
                WriteExceptionLog("GetDefaultDwsFilePath_FromACADEnv", ex);
            }
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Builds a temp DWG path in the source drawing's folder and registers it in
        /// gTempFilesShouldDeleted, so DeleteTempDwgFiles removes it later. Path.GetRandomFileName
        /// returns a name containing a dot, and the second GetFileNameWithoutExtension cuts at that
        /// dot. Source Site.dwg with random part abcd1234.xyz gives TBD-Site-abcd1234.dwg. If that
        /// file exists, a counter is appended, giving TBD-Site-abcd12340.dwg, then ...1.dwg, until
        /// a free name is found.
        /// </summary>
        internal static string GetNotExistingTempDwgFile(string sourceDwgFile)
        {
            string curFolder = Path.GetDirectoryName(sourceDwgFile);
            if (!curFolder.EndsWith(@"\"))
                curFolder += @"\";

            string fileName = "TBD-" + Path.GetFileNameWithoutExtension(sourceDwgFile) + "-" + Path.GetRandomFileName();
            fileName = Path.GetFileNameWithoutExtension(fileName);
            string fileNameBase = curFolder + fileName;
            string tempFile = fileNameBase + DwgFileSuffix;

            int i = 0;
            while (File.Exists(tempFile))
                tempFile = string.Format("{0}{1}{2}", fileNameBase, (i++).ToString(), DwgFileSuffix);

            gTempFilesShouldDeleted.Add(tempFile);
            return tempFile;
        }

        /// <summary>
        /// Same naming as GetNotExistingTempDwgFile, but with a .txt suffix and without
        /// registration for deletion, so the caller removes the file; HasWriteAccessToFolder does
        /// so in its finally block. The backslash is appended unconditionally, unlike the DWG
        /// variant.
        /// </summary>
        internal static string GetNotExistingTxtFile(string sourceDwgFile)
        {
            string curFolder = Path.GetDirectoryName(sourceDwgFile) + @"\";
            string fileName = "TBD-" + Path.GetFileNameWithoutExtension(sourceDwgFile) + "-" + Path.GetRandomFileName();
            fileName = Path.GetFileNameWithoutExtension(fileName);
            string fileNameBase = curFolder + fileName;
            string txtFile = fileNameBase + TxtFileSuffix;

            int i = 0;
            while (File.Exists(txtFile))
                txtFile = string.Format("{0}{1}{2}", fileNameBase, (i++).ToString(), TxtFileSuffix);
            return txtFile;
        }

        /// <summary>
        /// Registers a temp DWG created elsewhere, so the next DeleteTempDwgFiles removes it
        /// together with its .bak and .dwl siblings.
        /// </summary>
        internal static void AddTempDwgFile(string temdwgFile)
        {
            gTempFilesShouldDeleted.Add(temdwgFile);
        }
        /// <summary>
        /// Deletes every registered temp drawing and then clears the list. A path registered twice
        /// is simply attempted twice, and each deletion swallows its own errors.
        /// </summary>
        internal static void DeleteTempDwgFiles()
        {
            foreach (var item in gTempFilesShouldDeleted)
            {
                DeleteTempDwgFile(item);
            }
            gTempFilesShouldDeleted.Clear();
        }
        
        /// <summary>
        /// Deletes the drawing and its .bak, .dwl and .dwl2 siblings when present. The path is
        /// lowercased first, so the Replace of the lowercase .dwg suffix also matches Site.DWG.
        /// C:\P\Site.DWG becomes c:\p\site.bak, which Windows resolves case-insensitively. The
        /// first failure is logged and ends the method, leaving later siblings in place.
        /// </summary>
        internal static void DeleteTempDwgFile(string dwgFilePath)
        {
            dwgFilePath = dwgFilePath.ToLower();
            try
            {
                if (File.Exists(dwgFilePath))
                    File.Delete(dwgFilePath);
                string bakFile = dwgFilePath.Replace(DwgFileSuffix, ".bak");
                if (File.Exists(bakFile))
                {
                    File.Delete(bakFile);
                }
                string dwlFile = dwgFilePath.Replace(DwgFileSuffix, ".dwl");
                if (File.Exists(dwlFile))
                {
                    File.Delete(dwlFile);
                }
                string dwlFile2 = dwgFilePath.Replace(DwgFileSuffix, ".dwl2");
                if (File.Exists(dwlFile2))
                {
                    File.Delete(dwlFile2);
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionLog(string.Format("DeleteTempDwgFile file is {0}", dwgFilePath), ex);
            }
        }

        /// <summary>
        /// Null or empty paths are ignored and a missing file is not an error; other failures are
        /// logged, never thrown.
        /// </summary>
        internal static void DeleteFile(string filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath))
                    return;

                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (System.Exception ex)
            {
                WriteExceptionLog(string.Format("DeleteFile file is {0}", filePath), ex);
            }
        }

        /// <summary>
        /// For each name, closes the first open document whose database file name matches
        /// case-insensitively, discarding its unsaved changes. A close failure is logged and the
        /// search moves on to the next name. The caller's list is cleared afterwards, so the same
        /// list cannot close documents twice.
        /// </summary>
        internal static void CloseDocumentsByFileNames(List<string> fileNames)
        {
            try
            {
                if (fileNames == null || fileNames.Count == 0)
                    return;

                foreach (var item in fileNames)
                {
                    // Trimming matters for the match; lowercasing alone changes nothing, because
                    // the comparison below ignores case.
                    string fileName = item.ToLower().Trim();
                    var docs = AcAp.DocumentManager;
                    foreach (AutoCAD.ApplicationServices.Document doc in docs)
                    {
                        if (string.Compare(doc.Database.Filename, fileName, true) == 0)
                        {
                            try
                            {
                                AcApp.DocumentExtension.CloseAndDiscard(doc);
                            }
                            catch (System.Exception ex)
                            {
                                WriteExceptionLog(string.Format("CloseDocumentsByFileNames file={0}", fileName), ex);
                            }
                            break;
                        }
                    }
                }
                fileNames.Clear();
            }
            catch (System.Exception ex)
            {
                WriteExceptionLog(string.Format("CloseDocumentsByFileNames"), ex);
            }
        }

        /// <summary>
        /// Applies the user's xref option to the current document. All four bind options go to
        /// GetXrefNamesAndBind with insertBind fixed at true, so Bind and BindInsert take the same
        /// path. The two Explode options also explode the bound references afterwards. Detach
        /// removes dwg xrefs, and Ignore or an unknown value leaves the drawing untouched.
        /// </summary>
        internal static void HandleXrefs(ViewModelEnum.XREFOption xrefOption)
        {
            try
            {
                bool insertBind = true;
                bool bExplode = (xrefOption == ViewModelEnum.XREFOption.BindInsertExplode ||
                    xrefOption == ViewModelEnum.XREFOption.BindExplode);
                switch (xrefOption)
                {
                    case ViewModelEnum.XREFOption.Bind:
                    case ViewModelEnum.XREFOption.BindInsert:
                    case ViewModelEnum.XREFOption.BindExplode:
                    case ViewModelEnum.XREFOption.BindInsertExplode:
                        GetXrefNamesAndBind(AcApi.CurDoc, insertBind, bExplode);
                        break;

                    case ViewModelEnum.XREFOption.Detach:
                        DetachXrefs();
                        break;

                    case ViewModelEnum.XREFOption.Ignore:
                        break;

                    default:
                        break;
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionLog("HandleXrefs", ex);
            }

        }

        /// <summary>
        /// Resolves the current document's xrefs, then repeatedly reads node 1 of a freshly read
        /// xref graph (node 0 is the host drawing). It detaches that node when its database file
        /// ends in .dwg and keeps looping while the graph has more than the host. The graph is
        /// re-read after each step because detaching changes the node list and its indexes. Errors
        /// are shown to the user in a message box rather than logged.
        /// </summary>
        private static void DetachXrefs()
        {
            try
            {
                AcApp.Document acDoc = AcApi.CurDoc;
                AcDb.Database acCurDb = acDoc.Database;
                using (acDoc.LockDocument())
                {
                    using (AcDb.Transaction tr = acCurDb.TransactionManager.StartTransaction())
                    {
                        //Resolve all the Xrefs connected to this AutoCAD instance.
                        try
                        {
                            // Resolution failures are reported to the user but do not stop the
                            // detach loop below.
                            acCurDb.ResolveXrefs(true, false);
                        }
                        catch (System.Exception updatex)
                        {
                            System.Windows.Forms.MessageBox.Show(updatex.ToString());
                        }

                        //Query the graph
                        AcDb.XrefGraph xRefGrph = acCurDb.GetHostDwgXrefGraph(true);
                        int num = xRefGrph.NumNodes;
                        //Iterate through XrefGraph nodes to find all Xrefs
                        while (num > 1)
                        {
                            AcDb.XrefGraphNode xRefNode = xRefGrph.GetXrefNode(1);

                            string xrefName = xRefNode.Name;
                            AcDb.BlockTableRecord xBTRxRef = (AcDb.BlockTableRecord)tr.GetObject(xRefNode.BlockTableRecordId, AcDb.OpenMode.ForRead);
                            // Only references whose database file ends in ".dwg", in any case,
                            // are detached; other nodes stay in the graph.
                            string fileName = xBTRxRef.GetXrefDatabase(true).Filename.ToLower();
                            if (fileName.EndsWith(DwgFileSuffix))
                            {
                                AcDb.ObjectId xRefId = xRefNode.BlockTableRecordId;
                                acCurDb.DetachXref(xRefId);
                            }

                            //XrefGraph gets updated after detach, so get a new one each time.
                            xRefGrph = acCurDb.GetHostDwgXrefGraph(true);
                            num = xRefGrph.NumNodes;

                        }
                        tr.Commit();
                    }

                }
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
            }
        }
        /// <summary>
        /// True when the document has at least one resolved, top-level dwg xref. Because it calls
        /// GetXrefNames, unresolved xrefs are detached as a side effect.
        /// </summary>
        internal static bool HasXref(AcApp.Document docCur)
        {
            List<string> lstXrefNames = GetXrefNames(docCur);
            return lstXrefNames.Count > 0;
        }
        /// <summary>
        /// Collects names of resolved, not nested xrefs whose file ends in .dwg, starting at node 1
        /// to skip the host. Nodes with any status other than Resolved or NotAnXref are detached
        /// while the names are gathered, so calling this changes the drawing. Nested xrefs that are
        /// resolved are neither listed nor detached.
        /// </summary>
        internal static List<string> GetXrefNames(AcApp.Document docCur)
        {
            AcApp.Document acDoc = docCur;
            AcDb.Database acCurDb = acDoc.Database;
            AcDb.Transaction tr = acCurDb.TransactionManager.StartTransaction();
            List<string> lstXrefNames = new List<string>();
            using (acDoc.LockDocument())
            {
                using (tr)
                {

                    // Get the current(Model Space) block table record and database
                    AcDb.BlockTable acBlkTbl;
                    acBlkTbl = (AcDb.BlockTable)tr.GetObject(
                                                       acCurDb.BlockTableId,
                                                       AcDb.OpenMode.ForRead,
                                                       false
                                                       );
                    AcDb.BlockTableRecord acModelBlkTblRec;
                    acModelBlkTblRec = (AcDb.BlockTableRecord)tr.GetObject(acBlkTbl[AcDb.BlockTableRecord.ModelSpace],
                                                            AcDb.OpenMode.ForRead);

                    //It is necessary to check if a Xref is attached or not before any action.
                    AcDb.XrefStatus nXRefStatus = acModelBlkTblRec.XrefStatus;

                    // Calling this method synchronously will preserve any previous
                    // ApplyPartialOpenSettings calls and "FullyOpen" will restore
                    //  Externally Referenced objects.
                    acCurDb.ResolveXrefs(true, false);

                    // Making Sure XRef's are reported..
                    AcDb.XrefGraph xRefGraph = acCurDb.GetHostDwgXrefGraph(false);

                    //By design the first node (0 index) is the drawing itself. 
                    int numNodesInTree = xRefGraph.NumNodes;
                    for (int nX = 1; nX < numNodesInTree; nX++)
                    {
                        AcDb.XrefGraphNode xRfNode = xRefGraph.GetXrefNode(nX);

                        AcDb.BlockTableRecord bTRecord = (AcDb.BlockTableRecord)tr.GetObject(xRfNode.BlockTableRecordId, AcDb.OpenMode.ForRead);
                        string xrefName = xRfNode.Name;
                        // Only top-level, resolved references are listed; the file-suffix test
                        // below then keeps only dwg ones.
                        if (xRfNode.XrefStatus == AcDb.XrefStatus.Resolved &&
                                xRfNode.IsNested == false)
                        {
                            System.String sBlockPath = bTRecord.GetXrefDatabase(true).Filename.ToLower();
                            if (sBlockPath.EndsWith(DwgFileSuffix))
                                lstXrefNames.Add(xrefName);
                        }
                        else if (xRfNode.XrefStatus != AcDb.XrefStatus.NotAnXref &&
                                xRfNode.XrefStatus != AcDb.XrefStatus.Resolved) //it is in a unresolved Xref(Xref missing)
                        {

                            // Any status other than NotAnXref and Resolved leads to detaching the
                            // reference here, within the same transaction.
                            acCurDb.DetachXref(xRfNode.BlockTableRecordId);
                        }
                    } //end of for loop		

                }
            }
            return lstXrefNames;
        }
        /// <summary>
        /// Does what GetXrefNames does and also binds the listed xrefs in one BindXrefs call, with
        /// insertBind as the bind mode. A bind failure is logged, but the transaction still
        /// commits, so detaches of missing xrefs are kept. When bExplode is set, block references
        /// matching the returned names are exploded after the commit, still under the document
        /// lock. Returns the names found even if binding failed; an earlier exception returns what
        /// was gathered so far.
        /// </summary>
        internal static List<string> GetXrefNamesAndBind(AcApp.Document docCur, bool insertBind, bool bExplode)
        {
            List<string> lstXrefNames = new List<string>();
            try
            {
                AcApp.Document acDoc = docCur;
                AcDb.Database acCurDb = acDoc.Database;

                using (acDoc.LockDocument())
                {
                    AcDb.ObjectIdCollection xBTRids = new AcDb.ObjectIdCollection();

                    using (AcDb.Transaction tr = acCurDb.TransactionManager.StartTransaction())
                    {

                        // Get the current(Model Space) block table record and database
                        AcDb.BlockTable acBlkTbl;
                        acBlkTbl = (AcDb.BlockTable)tr.GetObject(
                                                           acCurDb.BlockTableId,
                                                           AcDb.OpenMode.ForRead,
                                                           false
                                                           );
                        AcDb.BlockTableRecord acBlkTblRec;
                        acBlkTblRec = (AcDb.BlockTableRecord)tr.GetObject(acBlkTbl[AcDb.BlockTableRecord.ModelSpace],
                                                                AcDb.OpenMode.ForRead);


                        // Calling this method synchronously will preserve any previous
                        // ApplyPartialOpenSettings calls and "FullyOpen" will restore
                        //  Externally Referenced objects.
                        acCurDb.ResolveXrefs(true, false);

                        // Making Sure XRef's are reported..
                        AcDb.XrefGraph xRefGraph = acCurDb.GetHostDwgXrefGraph(false);

                        //By design the first node (0 index) is the drawing itself. 
                        int numNodesInTree = xRefGraph.NumNodes;
                        for (int nX = 1; nX < numNodesInTree; nX++)
                        {
                            AcDb.XrefGraphNode xRfNode = xRefGraph.GetXrefNode(nX);

                            AcDb.BlockTableRecord bTRecord = (AcDb.BlockTableRecord)tr.GetObject(xRfNode.BlockTableRecordId, AcDb.OpenMode.ForRead);
                            string xrefName = xRfNode.Name;
                            if (xRfNode.XrefStatus == AcDb.XrefStatus.Resolved &&
                                    xRfNode.IsNested == false)
                            {
                                System.String sBlockPath = bTRecord.GetXrefDatabase(true).Filename.ToLower();
                                if (sBlockPath.EndsWith(DwgFileSuffix))
                                {
                                    lstXrefNames.Add(xrefName);
                                    // The ids collected here are exactly those bound below, kept
                                    // in step with the returned name list.
                                    xBTRids.Add(bTRecord.ObjectId);
                                }
                            }
                            else if (xRfNode.XrefStatus != AcDb.XrefStatus.NotAnXref &&
                                    xRfNode.XrefStatus != AcDb.XrefStatus.Resolved) //it is in a unresolved Xref(Xref missing)
                            {

                                acCurDb.DetachXref(xRfNode.BlockTableRecordId);
                            }
                        } //end of for loop		

                        try
                        {
                            acCurDb.BindXrefs(xBTRids, insertBind);
                        }
                        catch (System.Exception Bindx)
                        {
                            WriteExceptionLog("GetXrefNamesAndBind db.BindXrefs", Bindx);
                        }
                        tr.Commit();
                    }
                    // The bound xrefs' block references are broken up too when asked.
                    if (bExplode)
                    {
                        ExplodeXrefBlockRefernces(lstXrefNames);
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteExceptionLog("GetXrefNamesAndBind", ex);
            }
            return lstXrefNames;
        }

        /// <summary>
        /// Decides whether a block reference belongs to a bound xref by name. The full name is
        /// compared, and so is the part before the last underscore, so Site_3 matches an xref named
        /// Site, and so does Site itself. An underscore at index 0 gives no prefix, which leaves
        /// only the full-name test. The comparison is exact and case-sensitive.
        /// </summary>
        private static bool BlockReferenceExplodeNeeded(string blockName, List<string> _xrefBlockNames)
        {
            int i = blockName.LastIndexOf('_');
            string name = string.Empty;
            if (i > 0)
            {
                name = blockName.Substring(0, i);
            }
            foreach (var item in _xrefBlockNames)
            {
                if (name == item || blockName == item)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gathers visible model space block references on layers that are not frozen, off or
        /// hidden, keeping those whose names match an xref name. It hands them to
        /// ExBlockReference.ExplodeBlockReferenceCollection after the read-only transaction ends.
        /// References in paper space layouts are not looked at.
        /// </summary>
        internal static void ExplodeXrefBlockRefernces(List<string> sXrefNames)
        {
            using (AcApi.CurDoc.LockDocument())
            {
                AcDb.Database db = AcApi.CurDatabase;
                AcDb.BlockTable bt = null;
                AcDb.BlockTableRecord btr = null;
                AcDb.Entity ent = null;
                AcDb.DBObjectCollection dbObjList = new AcDb.DBObjectCollection();
                using (AcDb.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    bt = (AcDb.BlockTable)tr.GetObject(db.BlockTableId,
                                                       AcDb.OpenMode.ForRead);
                    btr = (AcDb.BlockTableRecord)tr.GetObject(bt[AcDb.BlockTableRecord.ModelSpace],
                                                            AcDb.OpenMode.ForRead);


                    foreach (AcDb.ObjectId item in btr)
                    {
                        ent = (AcDb.Entity)item.GetObject(AcDb.OpenMode.ForRead);

                        if (ent != null && ent is AcDb.BlockReference && ent.Visible)//Entity and Visible
                        {
                            AcDb.LayerTableRecord ltr = (AcDb.LayerTableRecord)(ent.LayerId.GetObject(AcDb.OpenMode.ForRead));
                            if (!ltr.IsFrozen && !ltr.IsOff && !ltr.IsHidden)//LayerTableRecord is visible
                            {
                                AcDb.BlockReference br = ent as AcDb.BlockReference;
                                if (BlockReferenceExplodeNeeded(br.Name, sXrefNames))
                                {
                                    dbObjList.Add(ent);
                                }
                            }
                        }
                    }
                }
                Autodesk.Civil.AeccExportToDwgDgn.Source.ExportEntities.ExBlockReference.ExplodeBlockReferenceCollection(db, null, null, dbObjList);
            }

        }


        /// <summary>
        /// Appends suffix to the name of each Civil 3D style reachable from the document's style
        /// root. An error outside a single style rename ends the walk and is logged.
        /// </summary>
        internal static void RenameStyles(AutoCAD.ApplicationServices.Document docCur, string suffix)
        {
            try
            {
                AcDb.Database db = docCur.Database;
                Civil.DatabaseServices.Styles.StylesRoot styles = Autodesk.Civil.ApplicationServices.CivilDocument.GetCivilDocument(db).Styles;

                renameStylesInCollection(styles, suffix);
            }
            catch (System.Exception e)
            {
                WriteExceptionLog("RenameStyles", e);
            }
        }

        /// <summary>
        /// Walks the style tree by reflection. A public property whose type derives from
        /// StyleCollectionBase is renamed in place, and one derived from TreeOidWrapper is walked
        /// recursively. All names are first read into arrNames, so uniqueness is checked against
        /// the collection as renaming proceeds. With suffix _X and styles Basic and Basic_X, Basic
        /// becomes Basic_X_X because Basic_X is taken; Basic_X then becomes Basic_X_X_X because
        /// arrNames already holds Basic_X_X.
        /// </summary>
        private static void renameStylesInCollection(Autodesk.Civil.DatabaseServices.TreeOidWrapper root, string suffix)
        {
            var propInfos = root.GetType().GetProperties();
            foreach (var item in propInfos)
            {
                if (item.PropertyType.IsSubclassOf(typeof(Civil.DatabaseServices.Styles.StyleCollectionBase)))
                {
                    System.Reflection.MethodInfo propGetter = item.GetGetMethod();
                    Civil.DatabaseServices.Styles.StyleCollectionBase sCBase = propGetter.Invoke(root, null) as Civil.DatabaseServices.Styles.StyleCollectionBase;
                    string[] arrNames = new string[sCBase.Count];
                    for (int i = 0; i < sCBase.Count; i++)
                    {
                        AcDb.ObjectId objId = sCBase[i];
                        var sbBase = objId.GetObject(AcDb.OpenMode.ForRead) as Civil.DatabaseServices.Styles.StyleBase;
                        arrNames[i] = sbBase.Name;
                    }
                    for (int i = 0; i < sCBase.Count; i++)
                    {
                        try
                        {
                            // Looked up by the stored name rather than index. A style that fails
                            // to open or rename is logged and keeps its name, and arrNames keeps
                            // its old entry.
                            var style = sCBase[arrNames[i]].GetObject(AcDb.OpenMode.ForWrite) as Civil.DatabaseServices.Styles.StyleBase;
                            string newName = style.Name + suffix;
                            while (HasStyleName(arrNames, newName))
                            {
                                newName += suffix;
                            }
                            style.Name = newName;
                            // Updating the array keeps later collision checks aware of names
                            // already assigned in this pass.
                            arrNames[i] = newName;
                        }
                        catch (System.Exception ex)
                        {
                            WriteLog(ex.Message);
                        }
                    }
                }
                else if (item.PropertyType.IsSubclassOf(typeof(Autodesk.Civil.DatabaseServices.TreeOidWrapper)))
                {
                    System.Reflection.MethodInfo propGetter = item.GetGetMethod();
                    Autodesk.Civil.DatabaseServices.TreeOidWrapper twb = propGetter.Invoke(root, null) as Autodesk.Civil.DatabaseServices.TreeOidWrapper;
                    renameStylesInCollection(twb, suffix);
                }
            }
        }

        /// <summary>
        /// Linear, exact, case-sensitive search, so Basic and basic count as different names.
        /// </summary>
        private static bool HasStyleName(string[] styleNameArray, string styleName)
        {
            for (int i = 0, length = styleNameArray.Length; i < length; i++)
            {
                if (styleNameArray[i] == styleName)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Explodes every visible model space block reference whose layer is not frozen, off or
        /// hidden. The collection is passed to ExBlockReference.ExplodeBlockReferenceCollection
        /// once the read-only transaction is disposed. No document lock is taken here, unlike in
        /// ExplodeXrefBlockRefernces.
        /// </summary>
        internal static void ExplodeAllBlockRefernces(AcDb.Database db)
        {
            AcDb.Transaction tr = db.TransactionManager.StartTransaction();
            AcDb.BlockTable bt = null;
            AcDb.BlockTableRecord btr = null;
            AcDb.Entity ent = null;
            AcDb.DBObjectCollection dbObjList = new AcDb.DBObjectCollection();
            using (tr)
            {
                bt = (AcDb.BlockTable)tr.GetObject(db.BlockTableId,
                                                   AcDb.OpenMode.ForRead);
                btr = (AcDb.BlockTableRecord)tr.GetObject(bt[AcDb.BlockTableRecord.ModelSpace],
                                                        AcDb.OpenMode.ForRead);


                foreach (AcDb.ObjectId item in btr)
                {
                    ent = (AcDb.Entity)item.GetObject(AcDb.OpenMode.ForRead);

                    if (ent != null && ent is AcDb.BlockReference && ent.Visible)//Entity and Visible
                    {
                        AcDb.LayerTableRecord ltr = (AcDb.LayerTableRecord)(ent.LayerId.GetObject(AcDb.OpenMode.ForRead));
                        if (!ltr.IsFrozen && !ltr.IsOff && !ltr.IsHidden)//LayerTableRecord is visible
                        {
                            dbObjList.Add(ent);
                        }
                    }
                }
            }
            Autodesk.Civil.AeccExportToDwgDgn.Source.ExportEntities.ExBlockReference.ExplodeBlockReferenceCollection(db, null, null, dbObjList);
        }

        /// <summary>
        /// TileMode true means the Model tab is current. The lock is taken only when a change is
        /// needed, and nothing happens without a current document.
        /// </summary>
        internal static void SwitchCurDocToModelSpace()
        {
            var curDoc = AcApi.CurDoc;
            if (curDoc != null && curDoc.Database.TileMode == false)
            {
                using (curDoc.LockDocument())
                {
                    curDoc.Database.TileMode = true;
                }
            }
        }


        internal static bool IsCurDocModelSpaceActive()
        {
            var curDoc = AcApi.CurDoc;
            return curDoc != null && curDoc.Database.TileMode;
        }

        /// <summary>
        /// Returns false when DWGTITLED is 0, meaning the drawing has never been saved under a
        /// name, and can then tell the user in a message box. If reading the variable throws, the
        /// error is swallowed and the result stays true.
        /// </summary>
        internal static bool IsCurrentDwgReadyForExport(bool showMsgBoxWhenDwgUnnamed)
        {
            bool bRet = true;
            try
            {
                string strCaption = Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_EXPORT_CIVIL_3D_DRAWING;
                string strMsg = "";

                object val = AcAp.GetSystemVariable("DWGTITLED");
                if (System.Convert.ToInt16(val) == 0)//unnamed =0
                    bRet = false;

                if (!bRet)
                {
                    if (showMsgBoxWhenDwgUnnamed)
                    {
                        strMsg = Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_DWG_NOT_NAMED;
                        System.Windows.Forms.MessageBox.Show(strMsg, strCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return bRet;
        }

        /// <summary>
        /// True when DBMOD is nonzero, that is, the drawing has changes since its last save; a
        /// failure to read the variable gives false.
        /// </summary>
        internal static bool IsCurrentDwgUnSaved()
        {
            bool bRet = false;
            try
            {
                object val = AcAp.GetSystemVariable("DBMOD");
                if (System.Convert.ToInt16(val) != 0)//saved=0
                    bRet = true;
            }
            catch (System.Exception)
            {
            }
            return bRet;
        }


        static ExportViewModel _exportViewModel = null;
        /// <summary>
        /// Builds a new view model on each call and wires its help, export and close commands. It
        /// stores the model in _exportViewModel, replacing any earlier instance.
        /// </summary>
        internal static ExportViewModel GetExportViewModel()
        {
            _exportViewModel = new ExportViewModel();
            _exportViewModel.HelpCommand = new HelpCommand();
            _exportViewModel.ExportCommand = new ExportCommand(_exportViewModel);
            _exportViewModel.CloseCommand = new CloseCommand(_exportViewModel);

            return _exportViewModel;

        }

        /// <summary>
        /// Returns null without a current document. For an unnamed drawing the returned object has
        /// no layouts filled in, and no message is shown because showMsgBoxWhenDwgUnnamed is passed
        /// as false.
        /// </summary>
        internal static ExportLayoutsViewModel GetCurDocLayouts(ExportViewModel vm, bool includeSheets)
        {
            if (AcApi.CurDoc == null)
                return null;
            ExportLayoutsViewModel info = new ExportLayoutsViewModel();
            if (IsCurrentDwgReadyForExport(false))
            {
                info.ExportLayouts = GetExportLayoutsCurDB(vm, AcApi.CurDoc.Database, includeSheets);
            }

            return info;
        }

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch below receive corrupted-state
        /// exceptions such as access violations, which .NET Framework otherwise keeps from managed
        /// handlers. One damaged drawing is then logged instead of ending the scan.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        internal static ExportLayoutsViewModel GetFolderLayouts(ExportViewModel vm, string sourceFolder, bool includeSubFolders, bool includeSheets, ref bool selectAnotherSourceFolder)
        {
            // Returns null when the user declined the large-folder prompt, chose to cancel on a
            // read-only folder, or the listing failed. Otherwise it holds one tree item per
            // readable drawing, in listing order. The read-only flags are reset first, so each
            // call may show that dialog again.
            ExportLayoutsViewModel info = new ExportLayoutsViewModel();
            List<ExportTreeViewItem> lstExportLayouts = new List<ExportTreeViewItem>();
            info.ExportLayouts = lstExportLayouts;
            selectAnotherSourceFolder = false;
            _hasPop_SourceFolderReadOnlyTaskDialog = false;
            _sourceFolderReadOnly_CancelExport = false;
            List<string> allDrawings = GetAllDrawingsInFolder(sourceFolder, includeSubFolders, ref selectAnotherSourceFolder);
            if (selectAnotherSourceFolder || allDrawings == null || _sourceFolderReadOnly_CancelExport)
                return null;
            foreach (var drawing in allDrawings)
			{
				AcDb.Database db = null;
				try
				{

					db = null;

					// A drawing already open uses its live database and is not disposed. Otherwise
					// the file is read into a side database that this loop owns and disposes after
					// building its tree item.
					var opendDoc = AcApi.GetTheOpenedDocument(drawing);
					if (opendDoc == null)
						db = GetDbByReadDwgFile(drawing);
					else
						db = opendDoc.Database;

					if (db != null)
					{
						ExportTreeViewItem layout = GetTreeViewItem(vm, db, includeSheets);
						if (layout != null)
							lstExportLayouts.Add(layout);
						if (opendDoc == null)
							db.Dispose();
					}
				}
				catch (System.Exception ex)
				{
					WriteExceptionLog("GetFolderLayouts", ex);
				}

			}
			return info;
        }

        /// <summary>
        /// Reads a DWG into a new database with no document attached, sharing the file for reading.
        /// The caller owns and must dispose the result. A missing file gives null without logging;
        /// a read failure disposes the partial database, logs, and gives null.
        /// </summary>
        public static AcDb.Database GetDbByReadDwgFile(string file)
        {
            AcDb.Database db = null;
            try
            {
                if (File.Exists(file))
                {
                    db = new AcDb.Database(false, true);
                    db.ReadDwgFile(file, FileShare.Read, false, null);
                }
            }
            catch (System.Exception e)
            {
                if (db != null)
                    db.Dispose();
                db = null;
                WriteExceptionLog(string.Format("GetDbByReadDwg: file is {0}", file), e);
            }
            return db;
        }

        /// <summary>
        /// Checks that the drawing's folder is writable before listing its layouts. If it is not,
        /// the read-only dialog is shown and an empty list is returned whatever the user picks.
        /// When Filename lacks the exact .dwg extension, OriginalFileName is used instead. Errors
        /// during the check are ignored and listing proceeds.
        /// </summary>
        internal static List<ExportTreeViewItem> GetExportLayoutsCurDB(ExportViewModel vm, AcDb.Database db, bool includeSheets)
        {
            List<ExportTreeViewItem> lstExportLayouts = new List<ExportTreeViewItem>();

            try
            {
                string sourceFolder = db.Filename;
                if (System.IO.Path.GetExtension(sourceFolder) != DwgFileSuffix)
                    sourceFolder = db.OriginalFileName;
                sourceFolder = System.IO.Path.GetDirectoryName(sourceFolder);
                if (!HasWriteAccessToFolder(sourceFolder))
                {
                    var readOnlyFolderTaskDialog = new View.SourceFolderReadOnlyTaskDialog(sourceFolder);
                    readOnlyFolderTaskDialog.ShowDialog();
                    return lstExportLayouts;
                }
            }
            catch
            {
            }

            ExportTreeViewItem curLayout = GetTreeViewItem(vm, db, includeSheets);
            if (curLayout != null)
                lstExportLayouts.Add(curLayout);
            return lstExportLayouts;
        }
        /// <summary>
        /// Tests write access by creating a uniquely named text file in the folder, writing one
        /// line, and deleting the file in finally. A missing folder, a failed create or any other
        /// exception gives false. The trailing backslash is removed because the test name is formed
        /// by adding \1.txt. D:\Out\ becomes D:\Out\1.txt and then D:\Out\TBD-1-abcd1234.txt.
        /// </summary>
        internal static bool HasWriteAccessToFolder(string folderPath)
        {
            string testWriteFile = string.Empty;
            try
            {
                
                if (!Directory.Exists(folderPath))
                    return false;
                if (folderPath.EndsWith(SlashChar))
                    folderPath = folderPath.Substring(0, folderPath.Length - 1);
                testWriteFile = GetNotExistingTxtFile(folderPath + "\\1.txt");
                try
                {
                    using (FileStream fs = new FileStream(testWriteFile, FileMode.Create))
                    {
                        using (TextWriter tw = new StreamWriter(fs))
                        {
                            tw.WriteLine(" ");
                        }
                    }
                }
                catch
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs on every exit, including the early false returns; DeleteFile skips the
                // empty path left when no test file was named.
                DeleteFile(testWriteFile);
            }
            return true;
        }

        /// <summary>
        /// Builds the tree node for one drawing, with its layouts as children; a database without a
        /// file name gives null. The model layout is held back and inserted at index 0 after the
        /// loop, whatever its position in the layout dictionary. Paper layouts are added only when
        /// includeSheets is set, so with it off the node has just the model child.
        /// </summary>
        internal static ExportTreeViewItem GetTreeViewItem(ExportViewModel vm, AcDb.Database db, bool includeSheets)
        {
            if (db == null)
                return null;
            string fileName = string.Empty;
            string filePath = string.Empty;

            if (string.IsNullOrEmpty(db.Filename))
                return null;
            string drawingfileName = db.Filename;
            // The display name and folder come from OriginalFileName when Filename has no exact
            // .dwg extension, while the node itself still keeps db.Filename.
            if (System.IO.Path.GetExtension(drawingfileName) != DwgFileSuffix)
                drawingfileName = db.OriginalFileName;
            fileName = System.IO.Path.GetFileNameWithoutExtension(drawingfileName);
            filePath = System.IO.Path.GetDirectoryName(drawingfileName);

            ExportTreeViewItem layout = new ExportTreeViewItem(db.Filename, fileName, filePath);
            layout.Children = new List<ExportTreeViewItem>();

            ExportTreeViewItem modelSpaceLayout = null;//modelspace must be the first item to be added.

            using (AcDb.Transaction tm = db.TransactionManager.StartTransaction())
            {

                AcDb.DBDictionary lays = tm.GetObject(db.LayoutDictionaryId, AcDb.OpenMode.ForRead, false) as AcDb.DBDictionary;

                foreach (AcDb.DBDictionaryEntry item in lays)
                {
                    AcDb.ObjectId id = item.Value;

                    AcDb.Layout dbLayout = tm.GetObject(id, AcDb.OpenMode.ForRead) as AcDb.Layout;
                    if (dbLayout != null)
                    {
                        ExportTreeViewItem childLayout = new ExportTreeViewItem(dbLayout.LayoutName, vm.GetLayoutName(dbLayout.LayoutName),
                            filePath);
                        // ModelType is true for the Model layout, which is kept aside instead of
                        // being added in dictionary order.
                        childLayout.IsModelSpace = dbLayout.ModelType;
                        if (childLayout.IsModelSpace)
                            modelSpaceLayout = childLayout;
                        else if (includeSheets)
                            layout.Children.Add(childLayout);
                    }
                }
                tm.Commit();
            }
            if (modelSpaceLayout != null)
                layout.Children.Insert(0, modelSpaceLayout);
            layout.SetParentForChildren();
			return layout;
        }

        /// <summary>
        /// Null until first queried. It then caches the detection result for the rest of the
        /// session, so an install done later is not seen.
        /// </summary>
        private static bool? _bIsMicrostationInstalled = null;
        /// <summary>
        /// Guards the one-time load and copy of the interop assembly.
        /// </summary>
        private static bool _loadMicroStationDGNAssembly = false;

        /// <summary>
        /// On first read, searches the registry for the installed executable. If found, it loads
        /// the interop assembly from that install's assemblies folder through ProxyDomain and
        /// copies it next to the host executable. Later reads return the cached value without any
        /// search.
        /// </summary>
        internal static bool IsMicroStationInstalled
        {
            get
            {
                if (_bIsMicrostationInstalled == null)
                {
                    string exePath = null;
                    _bIsMicrostationInstalled = GetIsMicrostationInstalled(out exePath);
                    if (_bIsMicrostationInstalled == true)
                    {
                        if (!_loadMicroStationDGNAssembly)
                        {
                            var exeFile = new FileInfo(exePath);
                            var interopAssemblyPath = exeFile.DirectoryName + "\\assemblies\\bentley.interop.microstationdgn.dll";
                            if (File.Exists(interopAssemblyPath))
                            {
                                var proxyDomain = new ProxyDomain();
                                proxyDomain.LoadAssembly(interopAssemblyPath);
                                CopyFileToExeFolder(interopAssemblyPath);
                            }
                            _loadMicroStationDGNAssembly = true;
                        }
                    }
                }

                return _bIsMicrostationInstalled == true;
            }
        }

        /// <summary>
        /// Copies the file into the folder of the running host process, overwriting any copy there.
        /// A missing source returns quietly, and copy errors are logged.
        /// </summary>
        private static void CopyFileToExeFolder(string sourceFile)
        {
            try
            {
                if (!File.Exists(sourceFile))
                    return;
                string fileName = Path.GetFileName(sourceFile);
                string destFile = Process.GetCurrentProcess().MainModule.FileName;
                destFile = Path.GetDirectoryName(destFile);
                if (!destFile.EndsWith(SlashChar))
                    destFile += SlashChar;
                destFile += fileName;
                WriteLog("CopyFileToAcadFolder targetFile=" + destFile);
                File.Copy(sourceFile, destFile, true);
            }
            catch (System.Exception ex)
            {
                WriteExceptionLog("CopyFileToAcadFolder", ex);
            }
        }

        /// <summary>
        /// Tries two registry places. It first checks the Uninstall entries, matching DisplayName
        /// and using InstallLocation. It then checks a key under the 32-bit registry view, matching
        /// ProductName and using ProgramPath. The out path is the first matching executable, or
        /// empty when neither search finds one.
        /// </summary>
        internal static bool GetIsMicrostationInstalled(out string sUstationExe)
        {
            sUstationExe = string.Empty;
            string microProductKeyName = "DisplayName";
            string microProductKeyValue = "MicroStation";
            string installKeyName = "InstallLocation";
            string exeName = "ustation.exe";
            string regKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

            bool bFind = FindMicrostationLocation(ref sUstationExe, microProductKeyName,
                microProductKeyValue, installKeyName, exeName, regKeyName);
            if (!bFind)
            {
                microProductKeyName = "ProductName";
                installKeyName = "ProgramPath";
                regKeyName = @"SOFTWARE\Wow6432Node\Bentley\MicroStation";
                bFind = FindMicrostationLocation(ref sUstationExe, microProductKeyName,
                microProductKeyValue, installKeyName, exeName, regKeyName);
            }
            return bFind;
        }

        /// <summary>
        /// Looks through each subkey of regKeyName under HKEY_LOCAL_MACHINE for one whose product
        /// value contains microProductKeyValue. It then searches that install folder and all its
        /// subfolders for exeName. GetFiles matches the pattern case-insensitively, so the Name
        /// check keeps only files spelled exactly like exeName. The first hit wins; a missing key
        /// or no match gives false.
        /// </summary>
        internal static bool FindMicrostationLocation(ref string sUstationExe, string microProductKeyName, string microProductKeyValue,
            string installKeyName, string exeName, string regKeyName)
        {
            RegistryKey localMachine = Registry.LocalMachine;
            using RegistryKey currentKey = localMachine.OpenSubKey(regKeyName);
            if (currentKey != null)
            {
                string[] subKeyNames = currentKey.GetSubKeyNames();
                foreach (string subKey in subKeyNames)
                {
                    using RegistryKey currentUserKey = currentKey.OpenSubKey(subKey);
                    // Contains makes the match partial, so any product name holding
                    // microProductKeyValue qualifies.
                    object productName = currentUserKey.GetValue(microProductKeyName);
                    if (productName != null && productName.ToString().Contains(microProductKeyValue))
                    {
                        // The whitespace default marks an entry without an install value, which
                        // the check below skips.
                        string driveName = "  ";
                        object installValue = currentUserKey.GetValue(installKeyName);
                        if (installValue != null)
                            driveName = installValue.ToString();
                        // An entry with no install location has no folder to search.
                        if (string.IsNullOrWhiteSpace(driveName))
                            continue;
                        DirectoryInfo dir = new DirectoryInfo(driveName);
                        FileInfo[] files = dir.GetFiles(exeName, SearchOption.AllDirectories);
                        for (int i = 0; i < files.Length; i++)
                        {
                            if (files[i].Name == exeName)
                            {
                                sUstationExe = files[i].FullName;

                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scans all processes for a main module path containing both the executable name and the
        /// product name, compared in lowercase. Reading Modules throws for some processes, such as
        /// those of another bitness or protected ones; their path stays empty and they never match.
        /// </summary>
        internal static bool IsMicrostationRunning()
        {
            bool bRet = false;
            Process[] processlist = Process.GetProcesses();

            foreach (Process theprocess in processlist)
            {
                string sFilePath = "";
                try
                {
                    sFilePath = theprocess.Modules[0].FileName.ToLower();
                }
                catch 
                {
                }

                // Both parts must appear, so an executable named ustation.exe outside a path
                // holding the product name is not counted.
                if (sFilePath.Contains("ustation.exe") && sFilePath.Contains("microstation"))
                {
                    
                    bRet = true;
                    break;
                }
            }

            return bRet;
        }
        /// <summary>
        /// Kills each process named ustation whose module path passes the same test as
        /// IsMicrostationRunning. Any error, such as a failed Kill, ends the loop silently.
        /// </summary>
        internal static void KillMicrostation()
        {
            try
            {
                // Process names are matched without the .exe extension.
                foreach (Process p in Process.GetProcessesByName("ustation"))
                {
                    string sFilePath = "";
                    try
                    {
                        sFilePath = p.Modules[0].FileName.ToLower();
                    }
                    catch 
                    {
                    }
                    if (sFilePath.Contains("ustation.exe") && sFilePath.Contains("microstation"))
                    {
                        p.Kill();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Treats a name as valid when it contains a backslash, the part before the last backslash
        /// is an existing folder, and FileInfo accepts the full path. The file itself need not
        /// exist. report.dwg fails at once because it has no backslash.
        /// </summary>
        internal static bool IsValidFile(string sFileName)
        {
            bool bRet = false;
            int iIndex = sFileName.LastIndexOf(@"\");
            if (iIndex < 0)
                return false;
            string p = sFileName.Substring(0, iIndex);
            DirectoryInfo dirInfo = new DirectoryInfo(p);
            if (!dirInfo.Exists)
                return false;
            try
            {
                FileInfo fi = new FileInfo(sFileName);
                bRet = true;
            }
            catch (ArgumentException)
            {
                bRet = false;
            }
            catch (PathTooLongException)
            {
                bRet = false;
            }
            catch (NotSupportedException)
            {
                bRet = false;
            }
            return bRet;
        }


        //if continue use current folder
        public static bool IsContinueUseCurSourceFolder()
        {
            // Without the main window there is no owner for the dialog, and the answer is taken as
            // no.
            if (ExtensionApplication.mainWind == null)
                return false;
            // Loads the dialog definition from a packaged XAML resource and shows it owned by the
            // main window's handle.
            Uri taskDialogsUri = new Uri("/AeccUiTaskDialogContent;component/TaskDialogs.xaml", UriKind.Relative);

            var tdOptions = Autodesk.Windows.TaskDialog.CreateFromFile(taskDialogsUri, "Export.ManyFilesInSourceFolder", null);

            var wih = new WindowInteropHelper(ExtensionApplication.mainWind);
            var tdResult = tdOptions.Show(wih.Handle);
            return tdResult != ManyFilesDialogNoResult;
        }

        /// <summary>
        /// Holds the folder of the latest listing; GetAllDrawingsInFolder sets it.
        /// </summary>
        private static string _currentSourceFolder = string.Empty;//for recording different source folder and reset the variables below
        /// <summary>
        /// Three states for the large-folder prompt during one listing: null means not asked yet,
        /// false means the user chose to continue, and true means the listing was cancelled and the
        /// gathered names are dropped.
        /// </summary>
        private static bool? _canceledByUserOnGettingAllDrawingsInFolder = null;
        /// <summary>
        /// Makes the read-only dialog appear at most once per GetFolderLayouts call, even when many
        /// subfolders are read-only.
        /// </summary>
        internal static bool _hasPop_SourceFolderReadOnlyTaskDialog = false;
        /// <summary>
        /// Set when the user chooses to cancel the export from the read-only dialog; each listing
        /// method checks it and stops.
        /// </summary>
        internal static bool _sourceFolderReadOnly_CancelExport = false;

        /// <summary>
        /// Delegates to ExportEntities.HasAeccEntities for the given database.
        /// </summary>
        public static bool DbHasCivilEntities(AcDb.Database db)
        {
            ExportEntities.HasAeccEntities check = new ExportEntities.HasAeccEntities(db);
            return check.HasC3DEntities();
        }


        /// <summary>
        /// with dwgType=DwgVersion.AC1024(this is what Autocad uses), it can make sure entity plotStyle is not lost
        /// </summary>
        public static bool WblockObjectsToNewDb(string sFileName, ViewModelEnum.DwgVersion iVersion)
        {
            // Copies the visible model space of the current drawing into a new default database
            // and saves that. The Standard text style, the current viewport's view settings and
            // the current annotation scale are carried over first. Objects on frozen, off or
            // hidden layers, and those whose DXF name begins with AEC, are left out. Any exception
            // falls back to saving the whole current database with SaveToDwg. A missing current
            // database also returns false.
            WriteLog("*** Use the WblockObjectsToNewDb to export " + sFileName);

            AcApp.Document acDoc = AcApi.CurDoc;
            AcDb.Database curDb = AcApi.CurDatabase;
            if (curDb == null)
                return false;
            try
            {
                bool done = false;
                AcDb.ObjectIdCollection idCol = new AcDb.ObjectIdCollection();
                using (acDoc.LockDocument())
                {
                    // Database(true, false) builds a default drawing with its own tables and no
                    // document; the using disposes it after the save.
                    using (AcDb.Database blkDb = new AcDb.Database(true, false))
                    {
                        using (AcDb.Transaction tr = curDb.TransactionManager.StartTransaction())
                        {
                            //get source database's ModelSpaceId
                            AcDb.BlockTable bt = (AcDb.BlockTable)tr.GetObject(curDb.BlockTableId, AcDb.OpenMode.ForRead);
                            AcDb.BlockTableRecord modelSpace = (AcDb.BlockTableRecord)tr.GetObject(bt[AcDb.BlockTableRecord.ModelSpace], AcDb.OpenMode.ForRead);
                            AcDb.SymbolTable textStyleSourceTable = (AcDb.SymbolTable)tr.GetObject(curDb.TextStyleTableId, AcDb.OpenMode.ForRead);
                            // Placeholder so the target check below has a record to read. The copy
                            // happens only when the record found in the source is named Standard.
                            AcDb.TextStyleTableRecord textStyleSourceRecord = new AcDb.TextStyleTableRecord();
                            foreach (AcDb.ObjectId objectId in textStyleSourceTable)
                            {
                                AcDb.TextStyleTableRecord curStyle = (AcDb.TextStyleTableRecord)tr.GetObject(objectId, AcDb.OpenMode.ForRead);
                                if (curStyle.Name.ToLower() == standardLower)
                                {
                                    textStyleSourceRecord = curStyle;
                                    break;
                                }
                            }
                            AcDb.SymbolTable textStyleTargetTable = (AcDb.SymbolTable)tr.GetObject(blkDb.TextStyleTableId, AcDb.OpenMode.ForRead);
                            foreach (AcDb.ObjectId objectId in textStyleTargetTable)
                            {
                                AcDb.TextStyleTableRecord curStyle = (AcDb.TextStyleTableRecord)tr.GetObject(objectId, AcDb.OpenMode.ForWrite);
                                // Copies font, size, slant and orientation into the target's
                                // Standard style. Wblock runs later with
                                // DuplicateRecordCloning.Ignore, which keeps this adjusted record
                                // instead of the source one.
                                if (curStyle.Name.ToLower() == standardLower && textStyleSourceRecord.Name.ToLower() == standardLower)
                                {
                                    curStyle.FileName = textStyleSourceRecord.FileName;
                                    curStyle.BigFontFileName = textStyleSourceRecord.BigFontFileName;
                                    curStyle.Font = textStyleSourceRecord.Font;
                                    curStyle.ObliquingAngle = textStyleSourceRecord.ObliquingAngle;
                                    curStyle.TextSize = textStyleSourceRecord.TextSize;
                                    curStyle.IsVertical = textStyleSourceRecord.IsVertical;
                                    curStyle.IsShapeFile = textStyleSourceRecord.IsShapeFile;
                                    curStyle.Annotative = textStyleSourceRecord.Annotative;
                                    break;
                                }
                            }
                            //now get all objects to copy in the wblocked memory database
                            AcDb.LayerTable layerTable = (AcDb.LayerTable)tr.GetObject(curDb.LayerTableId, AcDb.OpenMode.ForRead);
                            AcDb.LayerTableRecord layerRec = null;
                            AcDb.ViewTable viewReps = (AcDb.ViewTable)tr.GetObject(curDb.ViewTableId, AcDb.OpenMode.ForRead);
                            // Forces the Model tab current in the source drawing, which stays
                            // switched after this method; the next test is then always true.
                            if (curDb.TileMode == false)
                            {
                                curDb.TileMode = true;
                            }
                            if (curDb.TileMode == true)
                            {
                                // Copies the active model viewport's view, snap, grid, clipping
                                // and display settings to the new database, so the saved file
                                // opens on the same view.
                                AcDb.ViewportTableRecord curView = (AcDb.ViewportTableRecord)tr.GetObject(curDb.CurrentViewportTableRecordId, AcDb.OpenMode.ForRead);
                                AcDb.ViewTable curViews = (AcDb.ViewTable)tr.GetObject(blkDb.ViewTableId, AcDb.OpenMode.ForWrite);
                                AcDb.ViewportTableRecord newView = (AcDb.ViewportTableRecord)tr.GetObject(blkDb.CurrentViewportTableRecordId, AcDb.OpenMode.ForWrite);
                                newView.CenterPoint = curView.CenterPoint;
                                newView.Target = curView.Target;
                                newView.ViewDirection = curView.ViewDirection;
                                newView.ViewTwist = curView.ViewTwist;
                                newView.Height = curView.Height;
                                newView.Width = curView.Width;
                                newView.SnapAngle = curView.SnapAngle;
                                newView.SnapBase = curView.SnapBase;
                                newView.SnapEnabled = curView.SnapEnabled;
                                newView.SnapIncrements = curView.SnapIncrements;
                                newView.LowerLeftCorner = curView.LowerLeftCorner;
                                newView.UpperRightCorner = curView.UpperRightCorner;
                                newView.Elevation = curView.Elevation;
                                newView.CircleSides = curView.CircleSides;
                                newView.BackClipDistance = curView.BackClipDistance;
                                newView.BackClipEnabled = curView.BackClipEnabled;
                                newView.Background = curView.Background;
                                newView.Brightness = curView.Brightness;
                                newView.FrontClipAtEye = curView.FrontClipAtEye;
                                newView.FrontClipDistance = curView.FrontClipDistance;
                                newView.FrontClipEnabled = curView.FrontClipEnabled;
                                newView.LensLength = curView.LensLength;
                                newView.PerspectiveEnabled = curView.PerspectiveEnabled;
                                newView.GridAdaptive = curView.GridAdaptive;
                                newView.GridBoundToLimits = curView.GridBoundToLimits;
                                newView.GridEnabled = curView.GridEnabled;
                                newView.GridFollow = curView.GridFollow;
                                newView.GridIncrements = curView.GridIncrements;
                                newView.GridMajor = curView.GridMajor;
                                newView.GridSubdivisionRestricted = curView.GridSubdivisionRestricted;
                                newView.IconAtOrigin = curView.IconAtOrigin;
                                newView.IconEnabled = curView.IconEnabled;
                                newView.IsometricSnapEnabled = curView.IsometricSnapEnabled;
                                newView.SnapPair = curView.SnapPair;
                                newView.ToneOperatorParameters = curView.ToneOperatorParameters;
                                newView.UcsSavedWithViewport = curView.UcsSavedWithViewport;
                            }
                            
                            // Remembers the source's current annotation scale and empties the
                            // target's scale list as far as removal succeeds. It then makes
                            // current the target scale with the same name; if no such scale
                            // remains, the target keeps its own.
                            AcDb.AnnotationScale curScale = getCurrrentAnnotationScale(curDb);//save current annocationScale
                            removeAnnotationScales(blkDb);
                            setCurrrentAnnotationScale(blkDb, curScale);
                            
                            foreach (AcDb.ObjectId entityId in modelSpace)
                            {
                                AcDb.Entity activeEnt = (AcDb.Entity)entityId.GetObject(AcDb.OpenMode.ForRead);
                                layerRec = (AcDb.LayerTableRecord)activeEnt.LayerId.GetObject(AcDb.OpenMode.ForRead);
                                bool bValid = true;
                                // Entities whose DXF class name begins with AEC are skipped, along
                                // with those on layers that are frozen, off or hidden.
                                if (layerRec.IsFrozen || layerRec.IsOff || layerRec.IsHidden || activeEnt.ObjectId.ObjectClass.DxfName.StartsWith("AEC"))
                                    bValid = false;
                                if (bValid )
                                    idCol.Add(entityId);
                            }
                            // Copies the chosen objects, with the table records they need, into
                            // the target at the origin. DuplicateRecordCloning.Ignore keeps
                            // records already there, such as the adjusted Standard style.
                            curDb.Wblock(blkDb, idCol, new AcGe.Point3d(0, 0, 0), AcDb.DuplicateRecordCloning.Ignore);

                            tr.Commit();
                        }
                        // Saved after the source transaction commits, while blkDb is still alive.
                        done = SaveToDwg(blkDb, sFileName, iVersion);
                    }
                }
                return done;
            }
            catch (System.Exception ex)
            {
                WriteExceptionLog("WblockObjectsToNewDb", ex);

                // Fallback: the full current database is saved in the requested format, including
                // the entities the filter above would leave out.
                return SaveToDwg(curDb, sFileName, iVersion);
            }
        }

        /// <summary>
        /// Lists the AnnotationScale entries of the database's annotation scale context collection;
        /// any failure returns what was found so far.
        /// </summary>
        private static List<AcDb.AnnotationScale> getAnnotationScales(AcDb.Database db)
        {
            List<AcDb.AnnotationScale> listScale = new List<AcDb.AnnotationScale>();
            try
            {
                AcDb.ObjectContextManager ocm = db.ObjectContextManager;
                if (ocm != null)
                {
                    AcDb.ObjectContextCollection contexts = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
                    if (contexts != null)
                    {
                        foreach (AcDb.ObjectContext item in contexts)
                        {
                            if (item is AcDb.AnnotationScale)
                            {
                                AcDb.AnnotationScale scale = (AcDb.AnnotationScale)item;
                                listScale.Add(scale);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {

            }
            return listScale;
        }
        /// <summary>
        /// Returns db.Cannoscale when the annotation scale collection exists, otherwise a new empty
        /// AnnotationScale; errors are swallowed.
        /// </summary>
        private static AcDb.AnnotationScale getCurrrentAnnotationScale(AcDb.Database db)
        {
            AcDb.AnnotationScale curScale = new AcDb.AnnotationScale();
            try
            {
                AcDb.ObjectContextManager ocm = db.ObjectContextManager;
                if (ocm != null)
                {
                    AcDb.ObjectContextCollection contexts = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
                    if (contexts != null)
                    {
                        curScale = db.Cannoscale;
                    }
                }

            }
            catch (System.Exception)
            {
            }
            return curScale;
        }

        /// <summary>
        /// Makes current the scale in db whose name equals aCurScale.Name. The match is by name
        /// because the given scale object may come from another database. No match leaves
        /// Cannoscale unchanged.
        /// </summary>
        private static void setCurrrentAnnotationScale(AcDb.Database db, AcDb.AnnotationScale aCurScale)
        {
            try
            {
                AcDb.ObjectContextManager ocm = db.ObjectContextManager;
                if (ocm != null)
                {
                    AcDb.ObjectContextCollection contexts = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
                    if (contexts != null)
                    {

                        foreach (AcDb.ObjectContext item in contexts)
                        {
                            if (item is AcDb.AnnotationScale)
                            {
                                AcDb.AnnotationScale scale = (AcDb.AnnotationScale)item;
                                if (scale.Name == aCurScale.Name)
                                {
                                    db.Cannoscale = scale;
                                    break;
                                }
                            }
                        }
                    }
                }

            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Adds a fresh AnnotationScale for each listed scale, with the same name and units. A
        /// scale whose AddContext call throws is skipped, and the rest are still added.
        /// </summary>
        private static void addAnnotationScales(AcDb.Database db, List<AcDb.AnnotationScale> listScales)
        {
            try
            {
                using (AcDb.Transaction tm = db.TransactionManager.StartTransaction())
                {
                    AcDb.ObjectContextManager ocm = db.ObjectContextManager;
                    if (ocm != null)
                    {
                        AcDb.ObjectContextCollection contexts = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
                        foreach (AcDb.AnnotationScale scale in listScales)
                        {
                            try
                            {
                                AcDb.AnnotationScale newScale = new AcDb.AnnotationScale();
                                newScale.Name = scale.Name;
                                newScale.PaperUnits = scale.PaperUnits;
                                newScale.DrawingUnits = scale.DrawingUnits;
                                contexts.AddContext(newScale);
                            }
                            catch { }
                        }
                    }

                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Removes annotation scales from db by name. Removals that throw are ignored, and those
        /// scales stay.
        /// </summary>
        private static void removeAnnotationScales(AcDb.Database db)
        {
            try
            {
                AcDb.ObjectContextManager ocm = db.ObjectContextManager;
                if (ocm != null)
                {
                    AcDb.ObjectContextCollection contexts = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
                    if (contexts != null)
                    {
                        foreach (AcDb.ObjectContext item in contexts)
                        {
                            if (item is AcDb.AnnotationScale)
                            {
                                AcDb.AnnotationScale scale = (AcDb.AnnotationScale)item;
                                try
                                {
                                    contexts.RemoveContext(scale.Name);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// LOCALROOTPREFIX, the host's per-user local root folder, always returned with a trailing
        /// backslash.
        /// </summary>
        public static string C3DLocalAppPath
        {
            get
            {
                object value = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("LOCALROOTPREFIX");
                string sRet = Convert.ToString(value).Trim();
                if (!sRet.EndsWith(SlashChar))
                    sRet += SlashChar;
                return sRet;
            }
        }

        /// <summary>
        /// Lists DWG files under sourceFolder, scanning the top folder first so its read-only check
        /// runs before anything else. Returns null when the user cancels the export on a read-only
        /// folder, and an empty list for a missing folder. selectAnotherSourceFolder is set only
        /// when the large-folder prompt was declined; the list is then empty.
        /// </summary>
        public static List<string> GetAllDrawingsInFolder(string sourceFolder, bool includeSubFolder, ref bool selectAnotherSourceFolder)
        {
            List<string> _allDrawingsInFolder = new List<string>();
            _canceledByUserOnGettingAllDrawingsInFolder = null;
            _currentSourceFolder = sourceFolder;
            if (Directory.Exists(sourceFolder))
            {
                // A bare drive such as D: becomes D:\, because Windows reads D: as the current
                // directory on that drive.
                if (sourceFolder.EndsWith(":"))
                    sourceFolder += "\\";
                var curSourceFolderDrawings = GetAllDrawingsInTopFolder(sourceFolder);
                if (_sourceFolderReadOnly_CancelExport)
                    return null;
                // With subfolders, the top folder is scanned again inside
                // GetAllDrawingsIncludeSubFolders. The first scan's list is used only when
                // subfolders are excluded.
                if (includeSubFolder)
                {
                    _allDrawingsInFolder = GetAllDrawingsIncludeSubFolders(sourceFolder);
                }
                else
                    _allDrawingsInFolder = curSourceFolderDrawings;
            }
            // Only a true cancel from the prompt asks for another folder; null (never prompted)
            // and false (continued) both leave it false.
            selectAnotherSourceFolder = true == _canceledByUserOnGettingAllDrawingsInFolder;
            return _allDrawingsInFolder;
        }
        /// <summary>
        /// Returns the .dwg files directly in sourceFolder, or an empty list once listing has been
        /// cancelled. When the folder holds drawings but is not writable, its drawings are dropped
        /// and the read-only dialog shows the first time in the run. Choosing cancel there sets
        /// _sourceFolderReadOnly_CancelExport. Folders without access are skipped silently.
        /// </summary>
        private static List<String> GetAllDrawingsInTopFolder(string sourceFolder)
        {
            List<String> curSourceFolderDrawings = new List<string>();
            if (_canceledByUserOnGettingAllDrawingsInFolder == true || _sourceFolderReadOnly_CancelExport)
                return curSourceFolderDrawings;
            try
            {
                string[] dwgFiles = Directory.GetFiles(sourceFolder, "*" + DwgFileSuffix, SearchOption.TopDirectoryOnly);
                curSourceFolderDrawings.AddRange(dwgFiles);
                bool hasWriteAcess = true;
                // The write test runs only when there are drawings, so an empty read-only folder
                // is passed over without any dialog.
                if (curSourceFolderDrawings.Count > 0)
                {
                    hasWriteAcess = HasWriteAccessToFolder(sourceFolder);
                }
                if (!hasWriteAcess)
                {
                    curSourceFolderDrawings.Clear();
                    if (!_hasPop_SourceFolderReadOnlyTaskDialog)
                    {
                        _hasPop_SourceFolderReadOnlyTaskDialog = true;
                        var readOnlyFolderTaskDialog = new View.SourceFolderReadOnlyTaskDialog(sourceFolder);

                        var readOperationSelect = readOnlyFolderTaskDialog.ShowDialog();
                        // Only the CancelExport choice stops the export; any other choice just
                        // leaves this folder's drawings out.
                        _sourceFolderReadOnly_CancelExport = (readOperationSelect == View.SourceFolderReadOnlyTaskDialog.FolderReadonlyOption.CancelExport);
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                //doesn't had right to access this folder, ignore it
            }
            catch (System.Exception)
            {
            }
            return curSourceFolderDrawings;
        }

        /// <summary>
        /// Works depth-first: the folder's own drawings come first, then each subfolder's full
        /// result in the order Directory.GetDirectories returns them. Every addition goes through
        /// DrawingsAddRange, so the count prompt can fire deep in the tree, and a cancel clears the
        /// gathered list. Returns null once the user cancels the export on a read-only folder; a
        /// subfolder without access contributes nothing.
        /// </summary>
        private static List<string> GetAllDrawingsIncludeSubFolders(string sourceFolder)
        {
            List<string> lstRet = new List<string>();
            if (_canceledByUserOnGettingAllDrawingsInFolder == true || _sourceFolderReadOnly_CancelExport)
                return lstRet;

            var curSourceFolderDrawings = GetAllDrawingsInTopFolder(sourceFolder);
            if (_sourceFolderReadOnly_CancelExport)
                return null;
            try
            {
                string[] subFolders = Directory.GetDirectories(sourceFolder);
                if (subFolders.Length > 0)
                {
                    DrawingsAddRange(lstRet, curSourceFolderDrawings);
                    foreach (string strSubFolder in subFolders)
                    {
                        DrawingsAddRange(lstRet, GetAllDrawingsIncludeSubFolders(strSubFolder));
                    }
                }
                else
                {
                    DrawingsAddRange(lstRet, curSourceFolderDrawings);
                }
            }
            catch (UnauthorizedAccessException)
            {
                //doesn't had right to access this folder, ignore it
            }
            catch (System.Exception)
            {
            }
            return lstRet;
        }

        /// <summary>
        /// Appends drawings and prompts once the total passes ManyDrawingsAlertCount. For example,
        /// 150 from the top folder plus 60 from a subfolder makes 210, so the user is asked.
        /// Continue sets the flag to false, and later additions go on without asking. Declining
        /// clears the list and sets the flag to true; after that, each call clears the target and
        /// returns. A null list from a cancelled subfolder adds nothing.
        /// </summary>
        private static void DrawingsAddRange(List<string> sourceDrawings, List<string> drawingsTobeAdded)
        {
            if (_canceledByUserOnGettingAllDrawingsInFolder == true)
            {
                //  canceled, should not continue adding 
                sourceDrawings.Clear();
                return;
            }
            if (drawingsTobeAdded == null)
                return;
            sourceDrawings.AddRange(drawingsTobeAdded);
            // The prompt is shown once per listing, because the flag is no longer null after the
            // first answer.
            if (_canceledByUserOnGettingAllDrawingsInFolder == null && sourceDrawings.Count > ManyDrawingsAlertCount)
            {
                bool continueIt = IsContinueUseCurSourceFolder();
                if (continueIt)
                    _canceledByUserOnGettingAllDrawingsInFolder = false; //continue to add 
                else
                {
                    sourceDrawings.Clear();
                    _canceledByUserOnGettingAllDrawingsInFolder = true; //cancel the listing
                }
            }
        }

        //try to create dir 
        public static bool CreateDirIfNotExists(string destFile)
        {
            // Creates the parent folder of the file path when it is missing. Returns false only
            // when the lookup or the creation throws.
            try
            {
                if (!Directory.Exists(System.IO.Path.GetDirectoryName(destFile)))
                {
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(destFile));
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// try to create folder 
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public static bool CreateFolderIfNotExists(string folderName)
        {
            // Creates the folder and any missing parents. Returns true also when it already
            // existed, and false if creation throws.
            try
            {
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// is the file writeable or not
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool FileNotWriteable(string filePath)
        {
            return !FileWriteable(filePath);
        }

        /// <summary>
        /// is the file writeable or not
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool FileWriteable(string filePath)
        {
            // A file that does not exist counts as writable. An existing one is writable only if
            // it can be opened for read and write with no sharing, so a file open in another
            // program or marked read-only gives false. Any other error also gives false.
            bool bWriteable = false;

            try
            {
                FileInfo fInfo = new FileInfo(filePath);
                if (!fInfo.Exists)
                {
                    bWriteable = true;
                }
                else
                {
                    FileStream fStream = null;
                    try
                    {
                        // The stream is closed straight away in finally; only the ability to open
                        // matters.
                        fStream = fInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                        bWriteable = true;
                    }
                    catch (Exception)
                    {
                        bWriteable = false;
                    }
                    finally
                    {
                        if (fStream != null)
                            fStream.Close();
                    }
                }
            }
            catch (Exception)
            {
                bWriteable = false;
            }
            return bWriteable;
        }


        internal static string GetSeedFilePath()
        {
            // Template\AutoCAD Template under C3DLocalAppPath, with no trailing backslash.
            return C3DLocalAppPath + @"Template\AutoCAD Template";
        }

        internal static string GetDgnMappingFilePath()
        {
            // DGNMAPPINGPATH with a backslash added when needed, followed by the DgnSetups.ini
            // name.
            String sRet = (String)(AutoCAD.ApplicationServices.Application.GetSystemVariable("DGNMAPPINGPATH"));
            return sRet + (sRet.EndsWith(@"\") ? "" : @"\" )+ "DgnSetups.ini";
        }

        internal static void GetDgnMappingSetupsFromIniFile(out List<string> lstNames, bool forceReadIniFile)
        {
            // Uses the shared DgnSetupsIniFile instance. Reset is called first when
            // forceReadIniFile is set, and the names come from its ExportMappingSetups.
            DgnSetupsIniFile DGNSetupsIni = DgnSetupsIniFile.GlobalDgnSetupsIniFile;
            if (forceReadIniFile)
                DGNSetupsIni.Reset();
            lstNames = DGNSetupsIni.ExportMappingSetups;
        }

        /// <summary>
        /// Asks the running instance to quit through msApi.pApp. With waitQuit, it polls once a
        /// second for up to 100 seconds and then waits 3 more, so the call can block about 103
        /// seconds. Nothing is done when no running instance is found.
        /// </summary>
        internal static void QuitMicroStation(MsApi msApi, bool waitQuit)
        {
            if (Source.Utils.IsMicrostationRunning())
            {
                msApi.pApp.Quit();
                if (waitQuit)
                {
                    int maxSecondsWaitingMsQuit = 100;
                    int i = 0;
                    for (; Source.Utils.IsMicrostationRunning() && i < maxSecondsWaitingMsQuit; i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    // This extra wait follows the poll even when the process disappeared at once.
                    System.Threading.Thread.Sleep(3000);
                }
            }
        }
    }
}
