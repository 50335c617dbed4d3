using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop;
using Autodesk.Civil.AeccExportToDwgDgn.Source;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;

namespace Autodesk.Civil.AeccExportToDwgDgn
{
    /// <summary>
    /// The add-in's access to the host's documents: the current one, opening, activating and
    /// saving drawings. File names are compared ignoring case.
    /// </summary>
    internal static class AcApi
    {
        internal static Document CurDoc
        {
            get { return Application.DocumentManager.MdiActiveDocument; }
        }

        internal static Database CurDatabase
        {
            get { return CurDoc == null ? null : CurDoc.Database; }
        }

        internal static void SetCurDocument(Document doc)
        {
            if (doc != null)
            {
                Application.DocumentManager.MdiActiveDocument = doc;
            }
        }

        internal static Document GetTheOpenedDocument(string fileName)
        {
            foreach (Document doc in Application.DocumentManager)
            {
                if (string.Compare(doc.Database.Filename, fileName, true) == 0)
                {
                    return doc;
                }
            }
            return null;
        }

        internal static bool ActivateTheDrawingIfOpened(string fileName)
        {
            Document doc = GetTheOpenedDocument(fileName);
            SetCurDocument(doc);
            return doc != null;
        }

        /// <summary>
        /// A drawing that this opens is listed in ExportViewModel.DocsShouldBeClosed, so the
        /// export closes it again.
        /// </summary>
        internal static bool OpenTheDrawingAndSetCurrent(string fileName)
        {
            if (ActivateTheDrawingIfOpened(fileName))
            {
                return true;
            }
            try
            {
                SetCurDocument(Application.DocumentManager.Open(fileName, false));
                ExportViewModel.DocsShouldBeClosed.Add(fileName);
                return true;
            }
            catch (System.Exception ex)
            {
                Utils.WriteExceptionLog(string.Format("OpenTheDrawingAndSetCurrent file is {0}", fileName), ex);
                return false;
            }
        }

        internal static bool SaveCurDocAs(string fileName)
        {
            return Utils.SaveToDwg(CurDatabase, fileName, ViewModelEnum.DwgVersion.Current);
        }

        /// <summary>Saves the current drawing in its own format, through its COM object.</summary>
        internal static void SaveCurDoc()
        {
            ((IAcadDocument)CurDoc.GetAcadDocument()).Save();
        }
    }
}
