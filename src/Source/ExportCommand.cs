/*
 * Runs a batch export of checked drawings and their checked layouts to DWG or DGN files, and
 * reports progress through ExportViewModel.PregressInfo. Execute walks the drawing items and hands
 * each one to ExportOneDrawing. For each checked layout, that method opens a temp copy of the
 * source and exports model space through ExportModelSpaceToDwg or a paper layout through the
 * export layout engine, either by a direct call or by sending a command that later runs
 * ExportOneLayoutToDwg with the data left in Utils.ExportOneLayoutInfo. For DGN output, the
 * intermediate DWG is converted through MicroStation when it is installed, and otherwise through
 * ObjectExploder.ConvertDwgToDgn; in that second case the dgnsetups ini export section is
 * rewritten before the batch and restored after it. The static fields _viewModel and
 * _oldDgniniContent carry state between the static helpers, and CanceledByUser is polled between
 * steps so a cancel stops at the next check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Input;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.AeccExportToDwgDgn.Properties;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;
using Autodesk.Civil.AeccExportToDwgDgn.Source.ExportEntities;
using ExportSaveFormat = Autodesk.Civil.AeccUiMgd.ExportSaveFormat;
using ObjectExploder = Autodesk.Civil.AeccUiMgd.ObjectExploder;
using OAcad = Autodesk.AutoCAD.Interop;
using System.Runtime.InteropServices;
using ExportLayoutEngine = Autodesk.AutoCAD.ExportLayout.Engine;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source
{
    /*
    Step1. In drawing, export model space to dwg temp file, export paper layouts to dwg output files simultaneously
           We decide to let Export C3D Drawing command export model space to a temp file, 
                       and Export layout to dwg export paper layouts to dwg output file
    Step2. Export temp dwg to dgn output file
     */
    /// <summary>
    /// Export command.
    /// </summary>
    public class ExportCommand : ICommand
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewModel">ViewModel.</param>
        public ExportCommand(ExportViewModel viewModel)
        {
            // The view model is stored in a static field, so each new command replaces the one
            // that every static export helper reads. A command must be constructed before any of
            // those helpers runs.
            _viewModel = viewModel;
        }

        /// <summary>
        /// Determines whether the command can execute.
        /// Because we use the button RelayCommand,so the default value is ok.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>The boolean value indicates whether the command can execute.</returns>
        public bool CanExecute(object parameter)
        {
            // Each query raises CanExecuteChanged with null sender and args, and the method always
            // answers true, so the command is never disabled.
            if (null != _eventHandler)
            {
                _eventHandler(null, null); // force requery to be sent out
            }
            return true;
        }

        /// <summary>
        /// Private backing delegate; the public CanExecuteChanged accessors below only add and
        /// remove handlers here.
        /// </summary>
        private event EventHandler _eventHandler;

        /// <summary>
        /// CanExecuteChanged event.
        /// </summary>
        public event System.EventHandler CanExecuteChanged
        {
            add { _eventHandler += value; }
            remove { _eventHandler -= value; }
        }

        /// <summary>
        /// Executes the export.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Execute(object parameter)
        {
            // Without a bound layout list the command returns at once and leaves the progress
            // window untouched.
            if (_viewModel.ExportLayoutsForBind == null)
            {
                return;
            }

            // With zero outputs the progress is shown as finished at once. Setting ProgressValue
            // to 1 here also keeps the dExportedFilesNum / dTotalOutputFilesNum ratio used below
            // from ever dividing by zero.
            int iTotalOutputFilesNum = _viewModel.GetTotalOutputFileNum();
            if (iTotalOutputFilesNum == 0)
            {
                ExportViewModel.PregressInfo.Info1 = string.Format(Resources.ProgressingFileInfo, string.Empty);
                ExportViewModel.PregressInfo.Info2 = string.Format(Resources.ExportedFilesInfo, 0, 0);
                ExportViewModel.PregressInfo.ProgressValue = 1;
                ExportViewModel.PregressInfo.OKButtonIsEnabled = true;
                ExportViewModel.PregressInfo.CancelButtonIsEnabled = false;
                return;
            }

            // Kept as a double so the progress ratio uses floating division, e.g. 3 done of 8
            // gives 0.375 rather than the integer 0.
            double dTotalOutputFilesNum = iTotalOutputFilesNum;
            ExportViewModel.PregressInfo.ClearFailedFileList();

            // The active document and its layout are captured here and restored in the finally
            // block, because each layout export activates other documents and switches layouts.
            Document originalWorkDocument = AcApi.CurDoc;
            string currentLayoutName = LayoutManager.Current.CurrentLayout;

            // Started here and stopped in the finally block, so it is active only while the batch
            // runs.
            FindAndCloseAcadDialogs.Start();

            // The same condition is tested again in the finally block. This pairs the ini rewrite
            // below with its restore, so the ini file is only touched when the conversion goes
            // through ObjectExploder, which reads that file.
            bool bExportToDgn = _viewModel.SelectedExportFileType == ViewModelEnum.ExportFileType.ExDgn;
            if (bExportToDgn && !Utils.IsMicroStationInstalled)
            {
                HandleDgnsetupsIniFileBeforeExport();
            }
            try
            {
                Utils.WriteLog(string.Format("--- Export Start ---"));

                // Cleared so this run closes only the documents it queues itself, both after each
                // layout and again at the end.
                ExportViewModel.DocsShouldBeClosed.Clear();

                double dExportedFilesNum = 0;

                // Resets the progress display to zero of total before the first drawing; each
                // later update is made inside ExportOneDrawing.
                ExportViewModel.PregressInfo.Info1 = string.Format(Resources.ProgressingFileInfo, string.Empty);
                ExportViewModel.PregressInfo.Info2 = string.Format(Resources.ExportedFilesInfo, dExportedFilesNum, dTotalOutputFilesNum);
                int nExportFailedFileListCount = ExportViewModel.PregressInfo.ExportFailedFileListCount;
                ExportViewModel.PregressInfo.Info3 = string.Format(Resources.ExportFailInfo, nExportFailedFileListCount);
                ExportViewModel.PregressInfo.ErrorInfoIsVisible = nExportFailedFileListCount > 0 ? true : false;
                ExportViewModel.PregressInfo.OKButtonIsEnabled = false;
                ExportViewModel.PregressInfo.CancelButtonIsEnabled = true;
                ExportViewModel.PregressInfo.ProgressValue = dExportedFilesNum / dTotalOutputFilesNum;

                // Cancel is checked before each drawing; ExportOneDrawing advances
                // dExportedFilesNum through the ref argument so the count carries across drawings.
                List<ExportTreeViewItem> exportTreeViewItems = _viewModel.ExportLayoutsForBind.ExportLayouts;
                foreach (ExportTreeViewItem item in exportTreeViewItems)
                {
                    if (_viewModel.CanceledByUser)
                    {
                        break;
                    }
                    ExportOneDrawing(item, dTotalOutputFilesNum, ref dExportedFilesNum);
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and not rethrown, so the finally block below still restores
                // the workspace.
                Utils.WriteExceptionLog("ExportCommand.Execute", ex);
            }
            finally
            {
                if (bExportToDgn && !Utils.IsMicroStationInstalled)
                {
                    HandleDgnsetupsIniFileAfterExport();
                }

                FindAndCloseAcadDialogs.Stop();

                // The document is restored before the layout because SwithLayout acts on the
                // current document. Queued documents are closed before temp files are deleted so
                // no open document still holds a temp file.
                ExportViewModel.PregressInfo.OKButtonIsEnabled = true;
                ExportViewModel.PregressInfo.CancelButtonIsEnabled = false;
                AcApi.SetCurDocument(originalWorkDocument);
                SwithLayout(currentLayoutName);
                Utils.CloseDocumentsByFileNames(ExportViewModel.DocsShouldBeClosed);
                Utils.DeleteTempDwgFiles();

                // The progress window waits for this after its Cancel button.
                if (_viewModel.CanceledByUser)
                {
                    ExportViewModel.PregressInfo.NotifyCloseProgressWindow();
                }

                Utils.WriteLog(string.Format("--- Export End ---"));
            }
        }

        /// <summary>
        /// Exports every checked layout of one drawing item, each to its own output file.
        /// Per-layout failures are caught inside the loop so the next layout still runs, and the
        /// outer catch logs anything thrown before or around the loop.
        /// </summary>
        private static void ExportOneDrawing(ExportTreeViewItem item, double dTotalOutputFilesNum, ref double dExportedFilesNum)
        {
            // Declared outside the loop because the finally block judges success by whether this
            // final target exists; for DGN export it holds the .dgn name, not the intermediate
            // DWG.
            string destDwgFile = string.Empty;
            try
            {
                // IsChecked is compared by value: only an explicit false skips the whole drawing,
                // while a child layout must be exactly true to export, so partly checked drawings
                // still export their checked layouts.
                if (Object.Equals(item.IsChecked, false))
                {
                    return;
                }
                bool handlingDocOpenFailed = false;
                string sourceDwg = item.OriginalName;
                // Items whose OriginalName is not a .dwg path get a path built from folder and
                // display name, e.g. SourceLocation C:\Proj with DisplayName Site gives
                // C:\Proj\Site.dwg.
                if (Path.GetExtension(sourceDwg) != ".dwg")
                {
                    sourceDwg = item.SourceLocation + @"\" + item.DisplayName + ".dwg";
                }

                string layoutName = string.Empty;

                // A missing source does not stop the loop; the flag is acted on after the open
                // step, so each checked layout is still counted and passes through the finally
                // bookkeeping.
                if (!File.Exists(sourceDwg))
                {
                    handlingDocOpenFailed = true;
                }

                int layoutCount = item.Children.Count;
                for (int i = 0; i < layoutCount; i++)
                {
                    ExportTreeViewItem child = item.Children[i];
                    if (!Object.Equals(child.IsChecked, true))
                    {
                        continue;
                    }
                    // Start time for the PrintTimeSpanLog call after the DWG step.
                    TimeSpan startTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                    try
                    {
                        bool bExportToDgn = _viewModel.SelectedExportFileType == ViewModelEnum.ExportFileType.ExDgn;
                        layoutName = child.OriginalName;
                        // destDwg is always the DWG written by AutoCAD; when exporting to DGN it
                        // is only the intermediate file, and destDgn becomes the final target kept
                        // in destDwgFile.
                        string destDwg = _viewModel.GetDetinationDwgFileName(sourceDwg, child.OriginalName);
                        destDwgFile = destDwg;

                        string destDgn = string.Empty;
                        if (bExportToDgn)
                        {
                            destDgn = _viewModel.GetDetinationDgnFileName(sourceDwg, child.OriginalName);
                            destDwgFile = destDgn;
                        }

                        // A target found in the resolved-name map is either skipped (empty mapped
                        // value), before the progress count is incremented, or renamed; the new
                        // name replaces whichever of destDgn or destDwg is the final output.
                        if (Utils.OriginalNameResolvedName_Map.ContainsKey(destDwgFile))
                        {
                            if (Utils.OriginalNameResolvedName_Map[destDwgFile] == string.Empty)
                            {
                                continue;
                            }
                            destDwgFile = Utils.OriginalNameResolvedName_Map[destDwgFile];
                            if (bExportToDgn)
                            {
                                destDgn = destDwgFile;
                            }
                            else
                            {
                                destDwg = destDwgFile;
                            }
                        }

                        Utils.WriteLog(string.Format("[Exporting] Source file:{0}, LayoutName:{1}, Destination file:{2}", sourceDwg, layoutName, destDwgFile));

                        ExportViewModel.PregressInfo.Info1 = string.Format(Resources.ProgressingFileInfo, Path.GetFileName(destDwgFile));
                        ExportViewModel.PregressInfo.Info2 = string.Format(Resources.ExportedFilesInfo, dExportedFilesNum, dTotalOutputFilesNum);
                        int nExportFailedFileListCount = ExportViewModel.PregressInfo.ExportFailedFileListCount;
                        ExportViewModel.PregressInfo.Info3 = string.Format(Resources.ExportFailInfo, nExportFailedFileListCount);
                        ExportViewModel.PregressInfo.ErrorInfoIsVisible = nExportFailedFileListCount > 0 ? true : false;
                        ExportViewModel.PregressInfo.ProgressValue = dExportedFilesNum / dTotalOutputFilesNum;
                        // The count is raised before the export runs, so it counts attempted
                        // outputs; failed layouts also move the progress bar when the finally
                        // block refreshes it.
                        dExportedFilesNum = dExportedFilesNum + 1;

                        // An open drawing with unsaved edits is saved under a new temp name and
                        // that copy is opened, so the edits are exported without saving the
                        // source. A drawing that is closed, or open but saved, is copied to a temp
                        // file from disk and opened instead.
                        bool isDocumentActivatedFromOpenedDoc = AcApi.ActivateTheDrawingIfOpened(sourceDwg);

                        string handlingDocFileName = sourceDwg;
                        if (isDocumentActivatedFromOpenedDoc && Utils.IsCurrentDwgUnSaved())
                        {
                            handlingDocFileName = Utils.GetNotExistingTempDwgFile(sourceDwg);
                            AcApi.SaveCurDocAs(handlingDocFileName);
                            if (!AcApi.OpenTheDrawingAndSetCurrent(handlingDocFileName))
                            {
                                handlingDocOpenFailed = true;
                            }
                        }
                        else if (!OpenCopiedTempDwgFile(sourceDwg, ref handlingDocFileName))
                        {
                            handlingDocOpenFailed = true;
                        }

                        // Cancel is checked after opening and before anything is written; break
                        // still runs the finally block below.
                        if (_viewModel.CanceledByUser)
                        {
                            break;
                        }

                        // An unopenable or missing source skips the layout; the finally block
                        // records it as failed when no target file exists.
                        if (handlingDocOpenFailed)
                        {
                            continue;
                        }

                        // The old target is deleted before exporting because the finally block
                        // treats an existing target file as success; a stale file would otherwise
                        // count as this run's output.
                        if (!Utils.FileWriteable(destDwgFile))
                        {
                            continue;
                        }

                        Utils.DeleteFile(destDwgFile);

                        // The DWG format comes from the settings, except that a DGN export through
                        // MicroStation always writes the intermediate DWG as ExportSaveFormat.R21.
                        ExportSaveFormat savedDwgFormat = (ExportSaveFormat)Settings.Default.DwgFileFormat;
                        if (Utils.IsMicroStationInstalled)
                        {
                            if (bExportToDgn)
                            {
                                savedDwgFormat = ExportSaveFormat.R21;
                            }
                        }

                        // For a DWG export destDwg is the same file just checked; for DGN it is
                        // the intermediate file, which needs its own writable check and folder.
                        if (!Utils.FileWriteable(destDwg))
                        {
                            continue;
                        }

                        if (!Utils.CreateDirIfNotExists(destDwg))
                        {
                            continue;
                        }

                        // Both export paths act on the current layout, e.g. ExportPaperLayoutToDwg
                        // reads LayoutManager.Current.CurrentLayout, so the target layout must be
                        // made current first.
                        SwithLayout(layoutName);

                        if (_viewModel.CanceledByUser)
                        {
                            break;
                        }

                        // Parameters are handed over through a static field because the sent
                        // command cannot take arguments; ExportOneLayoutToDwg reads and clears it.
                        Utils.ExportOneLayoutInfo = new ExportOneLayoutInfo(sourceDwg, child.IsModelSpace,
                            bExportToDgn, destDwg, handlingDocFileName, savedDwgFormat);
                        if (child.IsModelSpace)
                        {
                            // if there are parcels, the parcel will be exploded into many lines after export;
                            // so the export is sent as a command to the application
                            HandleC3DEntBeforeExport handle = new HandleC3DEntBeforeExport(AcApi.CurDatabase);
                            if (handle.HasParcel())
                                SendExportOneLayoutToDwgCmd();
                            else
                                ExportOneLayoutToDwg();
                        }
                        else
                        {
                            // Paper layouts always go through the sent command, whether or not
                            // parcels exist.
                            SendExportOneLayoutToDwgCmd();
                        }

                        if (_viewModel.CanceledByUser)
                        {
                            break;
                        }

                        // Logs the time spent on the DWG step only; the DGN step is timed
                        // separately below.
                        Utils.PrintTimeSpanLog(startTimeSpan);

                        // DGN conversion runs only when the intermediate DWG was produced; success
                        // is then judged in the finally block by the .dgn file, not by the DWG.
                        if (bExportToDgn && File.Exists(destDwg))
                        {
                            Utils.WriteLog(string.Format("[Exporting to DGN]"));

                            TimeSpan startTimeSpanToDgn = new TimeSpan(DateTime.Now.Ticks);
                            if (!Utils.CreateDirIfNotExists(destDgn))
                            {
                                continue;
                            }
                            ExportToDgn(destDwg, destDgn);
                            Utils.PrintTimeSpanLog(startTimeSpanToDgn);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Logged here so one failing layout does not end the loop over the
                        // remaining layouts.
                        Utils.WriteExceptionLog("export one target file", ex);
                    }
                    finally
                    {
                        try
                        {
                            // Success means the final target exists on disk. A missing file is
                            // listed as failed only when the user has not cancelled, so a
                            // cancelled layout is not reported as an error.
                            if (!string.IsNullOrEmpty(destDwgFile))
                            {
                                if (File.Exists(destDwgFile) == true)
                                {
                                    // Export success
                                    Utils.WriteLog(string.Format("[Export OK] Source file:{0}, LayoutName:{1}, Destination file:{2}", sourceDwg, layoutName, destDwgFile));
                                }
                                else if (!_viewModel.CanceledByUser)
                                {
                                    ExportViewModel.PregressInfo.AddFailedFile(destDwgFile);
                                    Utils.WriteLog(string.Format("[Export  fail] Source file:{0}, LayoutName:{1}, Destination file:{2}", sourceDwg, layoutName, destDwgFile));
                                }
                            }

                            // Progress, failure count and the error indicator are refreshed after
                            // every layout, including skipped and failed ones.
                            ExportViewModel.PregressInfo.Info2 = string.Format(Resources.ExportedFilesInfo, dExportedFilesNum, dTotalOutputFilesNum);
                            int nExportFailedFileListCount = ExportViewModel.PregressInfo.ExportFailedFileListCount;
                            ExportViewModel.PregressInfo.Info3 = string.Format(Resources.ExportFailInfo, nExportFailedFileListCount);
                            ExportViewModel.PregressInfo.ErrorInfoIsVisible = nExportFailedFileListCount > 0 ? true : false;
                            ExportViewModel.PregressInfo.ProgressValue = dExportedFilesNum / dTotalOutputFilesNum;

                            // Cleanup runs after every layout rather than only at the end, so each
                            // layout's temp documents and files are released before the next
                            // layout opens new ones. The nested try keeps a cleanup error from
                            // ending the loop.
                            Utils.CloseDocumentsByFileNames(ExportViewModel.DocsShouldBeClosed);
                            Utils.DeleteTempDwgFiles();
                        }
                        catch (System.Exception ex)
                        {
                            Utils.WriteExceptionLog("finally in export one drawing", ex);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("export one drawing", ex);
            }
        }

        /// <summary>
        /// Sets Utils.ExportingOneLayoutToDwg and submits the command named by
        /// ExtensionApplication.ExportC3DCmdName through the COM document; the trailing newline
        /// makes SendCommand enter it. With no current document nothing is sent, but the flag stays
        /// set.
        /// </summary>
        public static void SendExportOneLayoutToDwgCmd()
        {
            Utils.ExportingOneLayoutToDwg = true;

            Document doc = AcApi.CurDoc;
            if (doc != null)
            {
                OAcad.IAcadDocument oAcDoc = (OAcad.IAcadDocument)doc.GetAcadDocument();
                oAcDoc.SendCommand(ExtensionApplication.ExportC3DCmdName + "\n");
            }
        }

        /// <summary>
        /// Consumes Utils.ExportOneLayoutInfo by reading it and setting it to null, so each stored
        /// request runs once; a second call with nothing stored returns false.
        /// </summary>
        public static bool ExportOneLayoutToDwg()
        {
            ExportOneLayoutInfo info = Utils.ExportOneLayoutInfo;
            Utils.ExportOneLayoutInfo = null;
            if(info == null)
                return false;
            string sourceDwg = info._originalFileName;
            bool isModelSpace = info._isModelSpace;
            bool bExportToDgn = info._isExportedToDgn;
            string destDwg = info._destDwgFile;
            string handlingDocFileName = info._handlingDocFileName;
            ExportSaveFormat savedDwgFormat = info._savedDwgFormat;

            // Model space is exported and then, for a plain DWG export only, the UCS is restored.
            // Paper layouts go to ExportPaperLayoutToDwg with the save format cast to DwgVersion,
            // and the true returned after that branch does not reflect that method's result.
            if (isModelSpace)
            {
                ExportModelSpaceToDwg(sourceDwg, handlingDocFileName, destDwg, savedDwgFormat);

                if (!File.Exists(destDwg))
                {
                    return false;
                }

                // reset the UCS of the exported dwg file to the original value
                if (!bExportToDgn)
                {
                    SetUCS(destDwg);
                }
            }
            else
            {
                ExportPaperLayoutToDwg(destDwg, (ViewModelEnum.DwgVersion)savedDwgFormat);
            }
            return true;
        }

        #region HandleDgnsetupsIniFile

        /// <summary>
        /// Saves the current ini text in the static _oldDgniniContent, or leaves it empty when the
        /// file does not exist, and then writes the file with a new export section. If the file was
        /// missing, the restore after export writes nothing because the saved content is empty, and
        /// the generated file stays in place.
        /// </summary>
        private void HandleDgnsetupsIniFileBeforeExport()
        {
            _oldDgniniContent = string.Empty;
            try
            {
                string inifile = Utils.GetDgnMappingFilePath();
                if (File.Exists(inifile))
                {
                    StreamReader fileStreamReader = File.OpenText(inifile);
                    _oldDgniniContent = fileStreamReader.ReadToEnd();
                    fileStreamReader.Close();
                }

                WriteTheDgnsetupsIniFileByReplaceExportSection();
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("HandleDgnsetupsIniFileBeforeExport", ex);
            }
        }

        /// <summary>
        /// Builds a fresh [EXPORTSECTION] block from a new ExportSettingsViewModel, so it reflects
        /// the current stored settings. Only the units, mapping setup and seed file vary; the other
        /// keys are written as fixed values.
        /// </summary>
        private static void WriteTheDgnsetupsIniFileByReplaceExportSection()
        {
            ExportSettingsViewModel exportSettingsForDgn = new ExportSettingsViewModel();
            try
            {
                string contentForExportSection = string.Empty;
                contentForExportSection += @"[EXPORTSECTION]" + Environment.NewLine;
                contentForExportSection += @"ExistingXRefOperation=0" + Environment.NewLine;
                contentForExportSection += @"ExportDgnUnderlay=1" + Environment.NewLine;
                // Master units map to IsMasterUnits=1, and any other choice maps to 0.
                if (exportSettingsForDgn.SelectedDgnConversionUnits == ViewModelEnum.DgnConversionUnits.Master)
                {
                    contentForExportSection += @"IsMasterUnits=1" + Environment.NewLine;
                }
                else
                {
                    contentForExportSection += @"IsMasterUnits=0" + Environment.NewLine;
                }
                contentForExportSection += @"MappingSetupName=" + exportSettingsForDgn.SelectedDgnMappingSetup + Environment.NewLine;
                contentForExportSection += @"SeedFileName=" + exportSettingsForDgn.SeedFile + Environment.NewLine;
                contentForExportSection += @"TranslationOption=2" + Environment.NewLine;

                string contentForInifile = GetContentByReplaceExportSection(contentForExportSection);
                WriteDgnsetupsIniFile(contentForInifile);
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("WriteTheDgnsetupsIniFile", ex);
            }
        }

        /// <summary>
        /// Splices the new section into the saved ini text. For example,
        /// "[A]a=1[EXPORTSECTION]x=0[B]b=2" keeps "[A]a=1" as head and "[B]b=2" as tail around the
        /// new section. When no later "[" follows, everything after the old header is replaced.
        /// When the header is absent, or the splice throws, only the new section is returned, so
        /// the written file holds just that section.
        /// </summary>
        private static string GetContentByReplaceExportSection(string contentForExportSection)
        {
            string sContent = _oldDgniniContent;
            try
            {
                int nIndex = sContent.IndexOf("[EXPORTSECTION]");
                if (nIndex < 0)
                {
                    return contentForExportSection;
                }

                string headContent = sContent.Substring(0, nIndex);

                string tailContent = string.Empty;
                // The search starts past the header, so any match is greater than zero and -1
                // means no following section.
                int end = sContent.IndexOf("[", nIndex + "[EXPORTSECTION]".Length);
                if (end > 0)
                {
                    tailContent = sContent.Substring(end);
                }

                return headContent + contentForExportSection + tailContent;
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("GetContentByReplaceExportSection", ex);
                return contentForExportSection;
            }
        }

        /// <summary>
        /// Writes back the text saved by HandleDgnsetupsIniFileBeforeExport; it relies on that
        /// method having run first in the same batch.
        /// </summary>
        private void HandleDgnsetupsIniFileAfterExport()
        {
            WriteDgnsetupsIniFile(_oldDgniniContent);
        }

        /// <summary>
        /// Empty content is never written, which keeps an ini file from being emptied.
        /// FileMode.Create truncates or creates the file, and Encoding.Unicode writes UTF-16 text
        /// with a byte-order mark.
        /// </summary>
        private static void WriteDgnsetupsIniFile(string contentInifile)
        {
            if (string.IsNullOrEmpty(contentInifile))
            {
                return;
            }

            try
            {
                string inifile = Utils.GetDgnMappingFilePath();
                FileStream fileStream = new FileStream(inifile, FileMode.Create, FileAccess.Write);
                StreamWriter fileStreamWriter = new StreamWriter(fileStream, Encoding.Unicode);
                fileStreamWriter.Write(contentInifile);
                fileStreamWriter.Close();
                fileStream.Close();
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("WriteDgnsetupsIniFile", ex);
            }
        }

        #endregion

        #region ExportModelSpaceToDwg

        /// <summary>
        /// Final step of a model-space export. A null db means the ObjectExploder path produced a
        /// temp file, which is copied to the target. Otherwise db is the exploded drawing: it is
        /// wblocked into a new file in the requested version when it still holds Civil 3D entities,
        /// after being reactivated or reopened in model space, and its file on disk is copied as it
        /// is when it does not.
        /// </summary>
        private static void CopyToDwgFile(Database db, string tempDwgFileBeforeFinal, string destDwgFile, ExportSaveFormat savedDwgFormat)
        {
            if (db == null)
            {
                if (File.Exists(tempDwgFileBeforeFinal))
                {
                    CopyFile(tempDwgFileBeforeFinal, ref destDwgFile);
                }
                else
                {
                    Utils.WriteLog(@"!Exception - DeleteCivilEntIfExistsForCurDoc db is null.");
                }
                return;
            }
            if (Utils.DbHasCivilEntities(db))
            {
                if (!AcApi.ActivateTheDrawingIfOpened(db.Filename))
                {
                    AcApi.OpenTheDrawingAndSetCurrent(db.Filename);
                    //after re-open doc, we should set to modelspace again
                    Utils.SwitchCurDocToModelSpace();
                }
                Utils.WblockObjectsToNewDb(destDwgFile, (ViewModelEnum.DwgVersion)savedDwgFormat);
            }
            else
            {
                CopyFile(db.Filename, ref destDwgFile);
            }
        }

        /// <summary>
        /// Overwrites any existing target and clears the read-only attribute that CopyTo carries
        /// over from the source. On success destDwgFile is updated to the full path. On failure the
        /// error is only logged, so callers check File.Exists afterwards.
        /// </summary>
        private static void CopyFile(string sourceDwgFile, ref string destDwgFile)
        {
            try
            {
                FileInfo currentFile = new FileInfo(sourceDwgFile);
                FileInfo copiedFile = currentFile.CopyTo(destDwgFile, true);
                copiedFile.IsReadOnly = false; // reset the read-only attribute
                destDwgFile = copiedFile.FullName;
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("CopyFile", ex);
            }
        }

        /// <summary>
        /// Tries two strategies. First, ObjectExploder.ConvertC3DToACAD writes a temp DWG, except
        /// when the drawing has intersections. If no temp file results, the open document is
        /// exploded in place through DoExport and DoAecObjExport. The finally block then copies or
        /// wblocks the result unless the user cancelled, including after the early false returns,
        /// and the result is whether the target file exists.
        /// </summary>
        private static bool ExportModelSpaceToDwg(string originalFileName, string handlingDocFileName, string destDwgFile,
             ExportSaveFormat savedDwgFormat)
        {
            Database exportedDb = null;
            string tempDwgFileBeforeFinal = string.Empty;

            try
            {
                try
                {
                    Database oldDb = AcApi.CurDatabase;
                    HandleC3DEntBeforeExport handle = new HandleC3DEntBeforeExport(AcApi.CurDatabase);
                    try
                    {
                        HandleC3DEntBeforeExport.C3DEntitiesType enitiesType = handle.GetEnitiesType();
                        if (enitiesType == HandleC3DEntBeforeExport.C3DEntitiesType.HasCatchmentAndCogoPoint)
                        {
                            Utils.SwitchCurDocToModelSpace();
                            // Switching to model space may leave a different database current; in
                            // that case a new handle is built so DoExport works on the database
                            // now in use.
                            if (oldDb == AcApi.CurDatabase)
                            {
                                handle.DoExport();
                            }
                            else
                            {
                                HandleC3DEntBeforeExport handle2 = new HandleC3DEntBeforeExport(AcApi.CurDatabase);
                                handle2.DoExport();
                            }
                        }

                        // if the entities contain intersections, do not convert here
                        if (enitiesType != HandleC3DEntBeforeExport.C3DEntitiesType.HasIntersection)
                        {
                            Utils.SwitchCurDocToModelSpace();
                            tempDwgFileBeforeFinal = Utils.GetNotExistingTempDwgFile(originalFileName);
                            string defaultDwgFormat;
                            ObjectExploder.ConvertC3DToACAD(handlingDocFileName, tempDwgFileBeforeFinal, _viewModel.SelectedXrefOption, savedDwgFormat,
                                out defaultDwgFormat);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Utils.WriteExceptionLog("ExportCommand.ExportModelSpace", ex);
                    }

                    if (File.Exists(tempDwgFileBeforeFinal))
                    {
                        if (_viewModel.CanceledByUser)
                        {
                            return false;
                        }
                        // A null database tells CopyToDwgFile to copy the temp file instead of
                        // reading the open document.
                        exportedDb = null;
                    }

                    else
                    {
                        Utils.WriteLog("*** Use the aecobjexplode command to export " + destDwgFile);
                        try
                        {
                            Utils.SwitchCurDocToModelSpace();
                            ObjectExploder.ReadUCSForCurDoc();

                            // Xrefs are handled only when the chosen option is not Ignore and the
                            // document has any; DoAecObjExport is then called with Ignore.
                            if (_viewModel.SelectedXrefOption != ViewModelEnum.XREFOption.Ignore)
                            {
                                if (Utils.HasXref(AcApi.CurDoc))
                                {
                                    Utils.HandleXrefs(_viewModel.SelectedXrefOption);
                                }
                            }

                            // Reuses the first handle only while its database is still the current
                            // one.
                            HandleC3DEntBeforeExport handle2 = 
                                oldDb != AcApi.CurDatabase
                                ? new HandleC3DEntBeforeExport(AcApi.CurDatabase)
                                : handle;
                            handle2.DoExport();
                            OldExAecObj.DoAecObjExport(ViewModelEnum.XREFOption.Ignore);
                            if (_viewModel.CanceledByUser)
                            {
                                return false;
                            }
                            // Handing over the current database makes the finally block copy or
                            // wblock this exploded document rather than a temp file.
                            exportedDb = AcApi.CurDatabase;
                        }
                        catch (System.Exception ex) // catch exceptions thrown by export
                        {
                            Utils.WriteExceptionLog("use the aecobjexplode command", ex);
                            return false;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Utils.WriteExceptionLog("use the aecobjexplode command", ex);
                    return false;
                }
            }
            finally
            {
                if (!_viewModel.CanceledByUser)
                {
                    CopyToDwgFile(exportedDb, tempDwgFileBeforeFinal, destDwgFile, savedDwgFormat);
                }
            }

            return File.Exists(destDwgFile);
        }

        /// <summary>
        /// Runs only when the file exists and ObjectExploder reports a UCS to restore. The filename
        /// check (case-insensitive) makes sure the UCS is written to and saved in the exported file
        /// itself, not in whatever drawing stayed current if opening failed.
        /// </summary>
        private static void SetUCS(string dwgFile)
        {
            if (File.Exists(dwgFile))
            {
                if (!ObjectExploder.IsSetUCSNeeded())
                {
                    return;
                }
                if (!AcApi.ActivateTheDrawingIfOpened(dwgFile))
                {
                    AcApi.OpenTheDrawingAndSetCurrent(dwgFile);
                }
                if (AcApi.CurDatabase != null && string.Compare(AcApi.CurDatabase.Filename, dwgFile, true) == 0)
                {
                    Utils.SwitchCurDocToModelSpace();
                    ObjectExploder.SetUCSToCurDoc();
                    AcApi.SaveCurDoc();
                }
            }
        }

        // Copies the source drawing to a temp file and opens it, so that the source file is not changed by the export
        private static bool OpenCopiedTempDwgFile(string originalFileName, ref string handlingDocFileName)
        {
            // The temp name is derived from the source, and CopyFile may change it to its full
            // path. handlingDocFileName is changed only after both the copy and the open succeed,
            // so on failure the caller keeps the source path.
            string tempDwgFileBeforeFinal = Utils.GetNotExistingTempDwgFile(originalFileName);
            CopyFile(originalFileName, ref tempDwgFileBeforeFinal);
            if (!File.Exists(tempDwgFileBeforeFinal))
            {
                return false;
            }
            if (!AcApi.OpenTheDrawingAndSetCurrent(tempDwgFileBeforeFinal))
            {
                return false;
            }
            handlingDocFileName = tempDwgFileBeforeFinal;
            return true;
        }

        #endregion

        #region ExportToDgn

        /// <summary>
        /// Gives false for a null, invalid or unwritable target, and ExportToDgn then returns
        /// without converting.
        /// </summary>
        private static bool CheckExportToDgnFiles(string toDgnFile)
        {
            if (null == toDgnFile)
            {
                return false;
            }

            if (!Utils.IsValidFile(toDgnFile))
            {
                return false;
            }

            if (Utils.FileNotWriteable(toDgnFile))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs only when at least one option is on. Reads the DWG into a side database and works
        /// on that, then saves the result to a new temp DWG in the AutoCAD 2007 format and returns
        /// its path in outputDwgFile, which stays empty on every false return.
        /// </summary>
        private static bool assignObjectPropsBeforeExToDgn(string sDwgFile, bool bAssignByLayerProps,
           bool RemapColorBookToIndexChecked, string SelectedDgnMappingSetup, out string outputDwgFile)
        {
            outputDwgFile = string.Empty;
            if (!bAssignByLayerProps && !RemapColorBookToIndexChecked)
            {
                return false;
            }

            if (_viewModel.CanceledByUser)
            {
                return false;
            }

            DgnMappingSetup dgnMappingSelected = GetSelectedDgnMappingSetup(SelectedDgnMappingSetup);
            try
            {
                using Database db = Utils.GetDbByReadDwgFile(sDwgFile);
                if (db == null)
                {
                    return false;
                }

                // A cancel inside this using block returns without Commit, so disposing the
                // transaction discards the changes. Errors in the inner try are logged and the
                // partial changes are still committed.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {
                        if (RemapColorBookToIndexChecked && !string.IsNullOrEmpty(SelectedDgnMappingSetup))
                        {
                            // Layer colors are remapped first, so layers and the entities that
                            // follow them by layer use the mapped colors.
                            LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                            foreach (ObjectId id in lt)
                            {
                                LayerTableRecord layer = (LayerTableRecord)tr.GetObject(id, OpenMode.ForWrite);
                                RemapAutoCADColorbookToColorindexForLayerTableRecord(dgnMappingSelected, layer);
                            }
                        }

                        BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord msbt = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                        // Only entities directly in model space are visited; entities inside block
                        // definitions and in paper space keep their properties.
                        foreach (ObjectId id in msbt)
                        {
                            if (_viewModel.CanceledByUser)
                            {
                                return false;
                            }
                            Entity ent = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                            if (bAssignByLayerProps)
                            {
                                LayerTableRecord layer = (LayerTableRecord)ent.LayerId.GetObject(OpenMode.ForRead);
                                LinetypeTableRecord lttr = (LinetypeTableRecord)layer.LinetypeObjectId.GetObject(OpenMode.ForRead);
                                // Each property still set to BYLAYER gets the layer's actual
                                // value, so the DGN receives explicit values instead of a layer
                                // reference. Plot style and transparency failures are ignored, and
                                // the entity keeps its by-layer value.
                                if (ent.Color.ToString().ToUpper() == @"BYLAYER")
                                {
                                    ent.Color = layer.Color;
                                }
                                if (ent.Linetype.ToUpper() == @"BYLAYER")
                                {
                                    ent.Linetype = lttr.Name;
                                }
                                if (ent.LineWeight.ToString().ToUpper() == @"BYLAYER")
                                {
                                    ent.LineWeight = layer.LineWeight;
                                }
                                if (ent.PlotStyleName.ToUpper() == @"BYLAYER")
                                {
                                    try
                                    {
                                        ent.PlotStyleName = layer.PlotStyleName;
                                    }
                                    catch
                                    {
                                    }
                                }
                                if (ent.Transparency.IsByLayer)
                                {
                                    try
                                    {
                                        ent.Transparency = layer.Transparency;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            if (RemapColorBookToIndexChecked && !string.IsNullOrEmpty(SelectedDgnMappingSetup))
                            {
                                RemapAutoCADColorbookToColorindexForEntity(dgnMappingSelected, ent);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Utils.WriteExceptionLog("assignObjectPropsBeforeExToDgn 1", ex);
                    }
                    tr.Commit();
                }

                // should be saved to a different file name
                outputDwgFile = Utils.GetNotExistingTempDwgFile(sDwgFile);
                // Saved under a new temp name so the input DWG stays unchanged; ExportToDgn uses
                // this file only when it exists.
                Utils.SaveToDwg(db, outputDwgFile, ViewModelEnum.DwgVersion.AutoCAD2007);
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("assignObjectPropsBeforeExToDgn 2", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Exact, case-sensitive match on the setup name; with no match it returns null, and both
        /// remap helpers then leave colors unchanged.
        /// </summary>
        private static DgnMappingSetup GetSelectedDgnMappingSetup(string SelectedDgnMappingSetup)
        {
            DgnSetupsIniFile dgnSetupsIniFile = DgnSetupsIniFile.GlobalDgnSetupsIniFile;
            foreach (DgnMappingSetup dgnMappingSetup in dgnSetupsIniFile._dgnMappingSetups)
            {
                if (dgnMappingSetup.Name == SelectedDgnMappingSetup)
                {
                    return dgnMappingSetup;
                }
            }
            return null;
        }

        /// <summary>
        /// Remap the color_book named colors to color_indexs in a dgnsetup.ini file.
        /// </summary>
        /// <param name="dgnMappingSelected"></param>
        /// <param name="entity"></param>
        private static void RemapAutoCADColorbookToColorindexForEntity(DgnMappingSetup dgnMappingSelected, Entity entity)
        {
            try
            {
                if (dgnMappingSelected != null && entity != null)
                {
                    string colorBookName = entity.Color.BookName; // e.g AutoCAD Color Book
                    string colorName = entity.Color.ColorName; // e.g. 17-1 Road Yellow
                    string colorKey = colorBookName + MAPPING_SETUP_ITEM_NAME_SEPARATOR + colorName;
                    if (string.IsNullOrEmpty(colorBookName) || string.IsNullOrEmpty(colorName))
                    {
                        colorKey = string.Empty;
                    }

                    if (dgnMappingSelected.DwgToDgnColors.ContainsKey(colorKey))
                    {
                        entity.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci,
                            System.Int16.Parse(dgnMappingSelected.DwgToDgnColors[colorKey]));
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("Remap AutoCADColorbookToColorindex ForEntity", ex);
            }
        }

        /// <summary>
        /// Same key building and lookup as the entity version, applied to a layer's color.
        /// </summary>
        private static void RemapAutoCADColorbookToColorindexForLayerTableRecord(DgnMappingSetup dgnMappingSelected, LayerTableRecord layer)
        {
            try
            {
                if (dgnMappingSelected != null && layer != null)
                {
                    string colorBookName = layer.Color.BookName; // e.g AutoCAD Color Book
                    string colorName = layer.Color.ColorName; // e.g. 17-1 Road Yellow
                    string colorKey = colorBookName + MAPPING_SETUP_ITEM_NAME_SEPARATOR + colorName;

                    if (string.IsNullOrEmpty(colorBookName) || string.IsNullOrEmpty(colorName))
                    {
                        colorKey = string.Empty;
                    }
                    if (dgnMappingSelected.DwgToDgnColors.ContainsKey(colorKey))
                    {
                        layer.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci,
                            System.Int16.Parse(dgnMappingSelected.DwgToDgnColors[colorKey]));
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog("RemapAutoCADColorbookToColorindexForLayerTableRecord", ex);
            }
        }

        /// <summary>
        /// Acts only on colors from a color book. The ACI option keeps the color's method and
        /// index, ignoring failures; the RGB option rebuilds the color from its RGB value; any
        /// other option leaves the book color.
        /// </summary>
        private static void HandleColorBookForLayerTableRecord<T>(ViewModelEnum.AcadColorBookRemapOption iAcadColorBookRemapOption, T dbObj)
            where T : LayerTableRecord
        {
            if (!dbObj.Color.HasBookName)
            {
                return;
            }
            switch (iAcadColorBookRemapOption)
            {
                case ViewModelEnum.AcadColorBookRemapOption.UseAcadColorIndex:
                    // dgn doesn't directly recognize AutoCAD Color Book.
                    // We should convert the AutoCAD Color Book colors to ACI colors to make sure that the objects show the correct colors.
                    try
                    {
                        dbObj.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(dbObj.Color.ColorMethod, dbObj.Color.ColorIndex);
                    }
                    catch
                    {
                    }
                    break;
                case ViewModelEnum.AcadColorBookRemapOption.UseRgbColor:
                    dbObj.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(dbObj.Color.ColorValue.R, dbObj.Color.ColorValue.G, dbObj.Color.ColorValue.B);
                    break;
                default:
                    // do nothing, use AutoCAD Color Book colors.
                    break;
            }
        }

        /// <summary>
        /// Same conversion as the layer version. setEntityToRgbColor is set only in the RGB branch
        /// and otherwise keeps the caller's value.
        /// </summary>
        private static void HandleColorBookForEntity(ViewModelEnum.AcadColorBookRemapOption iAcadColorBookRemapOption, Entity dbObj,
            ref bool setEntityToRgbColor)
        {
            if (!dbObj.Color.HasBookName)
            {
                return;
            }
            switch (iAcadColorBookRemapOption)
            {
                case ViewModelEnum.AcadColorBookRemapOption.UseAcadColorIndex:
                    // dgn doesn't directly recognize AutoCAD Color Book.
                    // We should convert the AutoCAD Color Book colors to ACI colors to make sure that the objects show the correct colors.
                    try
                    {
                        dbObj.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(dbObj.Color.ColorMethod, dbObj.Color.ColorIndex);
                    }
                    catch
                    {
                    }
                    break;
                case ViewModelEnum.AcadColorBookRemapOption.UseRgbColor:
                    setEntityToRgbColor = true;
                    dbObj.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(dbObj.Color.ColorValue.R, dbObj.Color.ColorValue.G, dbObj.Color.ColorValue.B);
                    break;
                default:
                    // do nothing, use AutoCAD Color Book colors.
                    break;
            }
        }

        /// <summary>
        /// Returns silently for a rejected target or a missing source DWG. With MicroStation, an
        /// optional property prepass may produce a new DWG that is converted instead. Without it,
        /// ObjectExploder converts using the seed file, the ini file rewritten before the batch,
        /// and the chosen DGN version.
        /// </summary>
        private static void ExportToDgn(string fromDwgFile, string toDgnFile)
        {
            if (!CheckExportToDgnFiles(toDgnFile))
            {
                return;
            }

            if (File.Exists(fromDwgFile))
            {
                ExportSettingsViewModel exportSettingsForDgn = new ExportSettingsViewModel();

                if (Utils.IsMicroStationInstalled)
                {
                    string newfileName = string.Empty;
                    assignObjectPropsBeforeExToDgn(fromDwgFile, exportSettingsForDgn.ReplaceByLayerPropertiesWithLayerProperties, 
                        exportSettingsForDgn.RemapColorBookToIndexChecked, exportSettingsForDgn.SelectedDgnMappingSetup, out newfileName);
                    if (!string.IsNullOrEmpty(newfileName) && File.Exists(newfileName))
                    {
                        fromDwgFile = newfileName;
                    }
                    ExportToDgnByMicrostationAPI(fromDwgFile, toDgnFile);
                }
                else
                {
                    string dgnMappingFileName = Utils.GetDgnMappingFilePath();
                    ObjectExploder.ConvertDwgToDgn(fromDwgFile, toDgnFile, exportSettingsForDgn.SeedFile, dgnMappingFileName, (int)exportSettingsForDgn.SelectedDgnVersion);
                }
            }
        }

        /// <summary>
        /// Converts through MicroStation automation, starting with a fresh MsApi and returning when
        /// no application object is available. When the configured user is not "autodesk" and an
        /// autodesk.ucf sits next to the user configuration, MicroStation is closed, the default
        /// user .cfg is rewritten to name that user and restarted, and the original lines are
        /// written back after the save.
        /// </summary>
        private static void ExportToDgnByMicrostationAPI(string fromDwgFile, string toDgnFile)
        {
            if (_viewModel.CanceledByUser)
            {
                return;
            }

            List<string> originalContentInUserCfg = new List<string>();
            string userCfg = string.Empty;
            bool bUserCfgFileBeChanged = false;

            ExportSettingsViewModel exportSettingsForDgn = new ExportSettingsViewModel();
            MsApi msApi = new MsApi();
            if (null == msApi.pApp)
            {
                return;
            }
            try
            {
                string ustn_usercfg = msApi.pApp.ActiveWorkspace.ConfigurationVariableValue("_USTN_USERCFG");
                if (File.Exists(ustn_usercfg))
                {
                    string defaultUserName = Path.GetFileNameWithoutExtension(ustn_usercfg);
                    if (defaultUserName.ToLower() != "autodesk") // skip this branch in most cases greatly improved the performance
                    {
                        string autodeskUCF = Path.GetDirectoryName(ustn_usercfg) + @"\autodesk.ucf";
                        if (File.Exists(autodeskUCF))
                        {
                            string _USTN_DEFAULTUSER_CFG_FILE = msApi.pApp.ActiveWorkspace.ConfigurationVariableValue("_USTN_DEFAULTUSER_CFG_FILE");
                            string _USTN_HOMEPREFS = msApi.pApp.ActiveWorkspace.ConfigurationVariableValue("_USTN_HOMEPREFS");
                            userCfg = _USTN_HOMEPREFS + _USTN_DEFAULTUSER_CFG_FILE + ".cfg";
                            if (File.Exists(userCfg))
                            {
                                Utils.QuitMicroStation(msApi, true); // If MicroStation is Open then this change takes effect only after you restart MicroStation.
                                List<string> changedContent = new List<string>();
                                IEnumerable<string> lines = File.ReadLines(userCfg);
                                foreach (var line in lines)
                                {
                                    originalContentInUserCfg.Add(line);
                                    // Every line starting with _USTN_USERNAME is replaced and all
                                    // other lines are kept, while originalContentInUserCfg
                                    // collects every original line for the restore.
                                    if (line.StartsWith(@"_USTN_USERNAME"))
                                    {
                                        changedContent.Add(string.Format(@"_USTN_USERNAME = {0}", "autodesk"));
                                    }
                                    else
                                    {
                                        changedContent.Add(line);
                                    }
                                }
                                try
                                {
                                    File.WriteAllLines(userCfg, changedContent);
                                }
                                catch
                                {
                                }
                                // Set even when the write failed, so the restore below is still
                                // tried.
                                bUserCfgFileBeChanged = true;
                                msApi = new MsApi();
                            }
                        }
                    }
                }
                
                if (null == msApi.pApp)
                {
                    return;
                }
                // invoke Microstation Api to save the drawing
                msApi.pApp.ActiveWorkspace.AddConfigurationVariable("MS_TRANSEED", exportSettingsForDgn.SeedFile, false); // Define active seed file.
                msApi.pApp.OpenDesignFile(fromDwgFile, true); // Open design file. True to search for file (using MS_DGNPATH).

                if (!string.IsNullOrEmpty(exportSettingsForDgn.DwsFile) && File.Exists(exportSettingsForDgn.DwsFile))
                {
                    msApi.pApp.ActiveWorkspace.AddConfigurationVariable(@"MS_DWGSETTINGSFILE", exportSettingsForDgn.DwsFile, false);
                }

                // Registers the remapping CSV and turns on level, line style, color, weight and
                // font remapping; a failure here is logged and the save still goes ahead.
                if (exportSettingsForDgn.UseRemappingFile)
                {
                    try
                    {
                        msApi.pApp.ActiveWorkspace.AddConfigurationVariable("MS_REMAP_CSVFILE", exportSettingsForDgn.RemappingFile, false);
                        msApi.pApp.SetCExpressionValue(@"g_remapOptions.destV8.remapLevels", 1, @"REMAP");
                        msApi.pApp.SetCExpressionValue(@"g_remapOptions.destV8.remapLineStyles", 1, @"REMAP");
                        msApi.pApp.SetCExpressionValue(@"g_remapOptions.destV8.remapColors", 1, @"REMAP");
                        msApi.pApp.SetCExpressionValue(@"g_remapOptions.destV8.remapWeights", 1, @"REMAP");
                        msApi.pApp.SetCExpressionValue(@"g_remapOptions.destV8.remapFonts", 1, @"REMAP");
                    }
                    catch (Exception ex)
                    {
                        Utils.WriteExceptionLog("msApi.pApp.SetCExpressionValue", ex);
                    }
                }

                // The DGN version is V7 when V7 is chosen, and V8 otherwise.
                msApi.pApp.ActiveDesignFile.SaveAs(toDgnFile, true, exportSettingsForDgn.SelectedDgnVersion == ViewModelEnum.DgnVersion.V7 ? Bentley.Interop.MicroStationDGN.MsdDesignFileFormat.msdDesignFileFormatV7 : Bentley.Interop.MicroStationDGN.MsdDesignFileFormat.msdDesignFileFormatV8); // Save file under new name. True to overwrite existing file.
                Utils.QuitMicroStation(msApi, true);   // must quit microstation before delete tempfile
            }
            catch (Exception ex)
            {
                Utils.WriteExceptionLog("ExportToDgnByMicrostationAPI", ex);
                // MicroStation is also closed after an error, so the next layout starts with a new
                // MsApi.
                Utils.QuitMicroStation(msApi, true);
            }

            // Restores the user .cfg only if this call changed it and its original lines were
            // read; write errors are ignored.
            if (bUserCfgFileBeChanged && originalContentInUserCfg.Count > 0 && !string.IsNullOrEmpty(userCfg) && File.Exists(userCfg))
            {
                try
                {
                    File.WriteAllLines(userCfg, originalContentInUserCfg);
                }
                catch
                {
                }
            }
        }
        #endregion

        #region ExportPaperLayoutToDwg

        /// <summary>
        /// Exports the current paper layout to a dwg file.
        /// </summary>
        /// <param name="filePath">
        /// The destination dwg file.
        /// </param>
        /// <returns>
        /// Whether the dwg file was saved.
        /// </returns>
        internal static bool ExportPaperLayoutToDwg(string filePath, ViewModelEnum.DwgVersion version)
        {
            // Returns false for an unwritable target or a folder that cannot be created. The
            // current document is locked while xrefs are bound and the layout is copied into a
            // separate database, which is saved in the given version and then disposed.
            bool bRet = false;

            try
            {
                if (Utils.FileNotWriteable(filePath))
                {
                    return bRet;
                }

                if (!Utils.CreateDirIfNotExists(filePath))
                {
                    return bRet;
                }

                string currentLayoutName = LayoutManager.Current.CurrentLayout;

                DocumentLock docLock = AcApi.CurDoc.LockDocument();
                try
                {
                    // must do this, or ExportLayout() will throw the "unbufferam" error.
                    BindAndInsertAllXrefs(AcApi.CurDatabase);

                    ExportLayoutEngine exportLayoutEngine = ExportLayoutEngine.Instance();
                    using Database dbCopy = exportLayoutEngine.ExportLayout(LayoutManager.Current.GetLayoutId(currentLayoutName));
                    bRet = Utils.SaveToDwg(dbCopy, filePath, version);
                }
                finally
                {
                    // The lock is released in finally so a failed export does not leave the
                    // document locked.
                    if (docLock != null)
                    {
                        docLock.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog(string.Format("ExportPaperLayoutToDwg file is {0}", filePath), ex);
                return false;
            }

            return bRet;
        }

        /// <summary>
        /// Collects the xrefs that are resolved both in the host's xref graph and on their block
        /// record, skipping null or erased records, and binds them all in one call with the insert
        /// option. A bind error is logged and the caller goes on with the xrefs left as they are.
        /// </summary>
        internal static void BindAndInsertAllXrefs(Database db)
        {
            XrefGraph gfTopDwg = db.GetHostDwgXrefGraph(false);
            using (ObjectIdCollection oidXrefCol = new ObjectIdCollection())
            {
                using (Transaction ts = db.TransactionManager.StartTransaction())
                {
                    for (int xRefNodeIdx = 0; xRefNodeIdx < gfTopDwg.NumNodes; ++xRefNodeIdx)
                    {
                        XrefGraphNode xRefNode = gfTopDwg.GetXrefNode(xRefNodeIdx);
                        if (xRefNode.XrefStatus == XrefStatus.Resolved)
                        {
                            ObjectId btrId = xRefNode.BlockTableRecordId;
                            if (!btrId.IsNull && !btrId.IsErased)
                            {
                                BlockTableRecord btr =
                                  ts.GetObject(btrId, OpenMode.ForRead, false) as BlockTableRecord;
                                if (null != btr && btr.XrefStatus == XrefStatus.Resolved)
                                {
                                    // need to bind this one, add to collection
                                    oidXrefCol.Add(btrId);
                                }
                            }
                        }
                    }
                    // Committed only to close the read-only scan; the binding happens afterwards,
                    // outside this transaction.
                    ts.Commit();
                }

                try
                {
                    if (oidXrefCol.Count > 0)
                    {
                        db.BindXrefs(oidXrefCol, true);
                    }
                }
                catch (System.Exception ex)
                {
                    Utils.WriteLog(string.Format("!Exception here - BindInsertAllXrefs is reasonable:{0}",ex.Message));
                }
            }
        }

        /// <summary>
        /// The case-insensitive compare skips the switch when the layout is already current.
        /// Otherwise the document is locked while CurrentLayout is set.
        /// </summary>
        private static void SwithLayout(string layoutName)
        {
            if (string.Compare(LayoutManager.Current.CurrentLayout, layoutName, true) != 0)
            {
                using (DocumentLock docLock = AcApi.CurDoc.LockDocument())
                {
                    LayoutManager.Current.CurrentLayout = layoutName;
                }
            }
        }
        #endregion

        #region Members
        /// <summary>
        /// Set by the constructor and read by every static method, so all exports use the view
        /// model of the most recently created command.
        /// </summary>
        public static ExportViewModel _viewModel = null;
        /// <summary>
        /// Separator between book name and color name in DwgToDgnColors keys, e.g. "B|:C".
        /// </summary>
        private const string MAPPING_SETUP_ITEM_NAME_SEPARATOR = @"|:";
        #endregion

        #region DgnSetup.ini file Handle

        /// <summary>
        /// Holds the ini text between the rewrite before export and the restore after it; it is
        /// empty when there was no file or it could not be read.
        /// </summary>
        private static string _oldDgniniContent = string.Empty;
        #endregion

    }
}
