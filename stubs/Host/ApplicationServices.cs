// Stand-in for the CAD host's application services: the document manager, system variables,
// help and the document's COM object. Not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        private static readonly DocumentCollection _documents = new DocumentCollection();

        public static DocumentCollection DocumentManager
        {
            get { return _documents; }
        }

        /// <summary>
        /// DWGTITLED and DBMOD come from the active document; LOCALROOTPREFIX and DGNMAPPINGPATH
        /// from the environment variables of the same names, else the stand-in's folder under the
        /// user's local application data.
        /// </summary>
        public static object GetSystemVariable(string name)
        {
            Document doc = _documents.MdiActiveDocument;
            switch (name.ToUpperInvariant())
            {
                case "DWGTITLED":
                    return (short)(doc != null && !string.IsNullOrEmpty(doc.Database.Filename) ? 1 : 0);
                case "DBMOD":
                    return (short)(doc != null && doc.Database.Modified ? 1 : 0);
                case "LOCALROOTPREFIX":
                case "DGNMAPPINGPATH":
                    return Environment.GetEnvironmentVariable(name.ToUpperInvariant())
                        ?? Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CadHostStandIn")).FullName;
                default:
                    throw new ArgumentException("Unknown system variable " + name);
            }
        }

        /// <summary>No help viewer here: the topic is written to standard output.</summary>
        public static void InvokeHelp(string helpFile, string topic)
        {
            Console.WriteLine("Help: {0}", topic);
        }
    }

    public class DocumentCollection : IEnumerable
    {
        private readonly List<Document> _documents = new List<Document>();

        public Document MdiActiveDocument { get; set; }

        /// <summary>Opens a drawing as a new document and makes it the active one.</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            Database db = new Database(false, true);
            db.ReadDwgFile(fileName, FileShare.Read, false, null);
            Document doc = new Document(db);
            _documents.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }

        public IEnumerator GetEnumerator()
        {
            return _documents.ToArray().GetEnumerator();
        }

        internal void Close(Document doc)
        {
            _documents.Remove(doc);
            if (MdiActiveDocument == doc)
            {
                MdiActiveDocument = _documents.Count > 0 ? _documents[_documents.Count - 1] : null;
            }
        }
    }

    public class Document
    {
        internal Document(Database db)
        {
            Database = db;
        }

        public Database Database { get; private set; }

        public DocumentLock LockDocument()
        {
            return new DocumentLock();
        }
    }

    public sealed class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public static class DocumentExtension
    {
        /// <summary>
        /// The document's COM object. There is no COM here: a transparent proxy answers any
        /// interface cast, Save saves the drawing in its own version and SendCommand runs the
        /// commands at once.
        /// </summary>
        public static object GetAcadDocument(this Document doc)
        {
            return new AcadDocumentProxy(doc).GetTransparentProxy();
        }

        public static void CloseAndDiscard(this Document doc)
        {
            Application.DocumentManager.Close(doc);
        }

        private class AcadDocumentProxy : RealProxy, IRemotingTypeInfo
        {
            private readonly Document _doc;

            public AcadDocumentProxy(Document doc) : base(typeof(Interop.Common.IAcadDatabase))
            {
                _doc = doc;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInterface;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                if (call.MethodName == "SendCommand")
                {
                    ExtensionLoader.Run((string)call.Args[0]);
                }
                else if (call.MethodName == "Save")
                {
                    _doc.Database.SaveAs(_doc.Database.Filename, _doc.Database.Version);
                }
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        private static readonly Windows.Window _mainWindow = new Windows.Window();

        public static Windows.Window MainWindow
        {
            get { return _mainWindow; }
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>The host's main window; there is none here, so its handle is zero.</summary>
    public class Window
    {
        public IntPtr Handle
        {
            get { return IntPtr.Zero; }
        }
    }
}

namespace Autodesk.AutoCAD.Interop.Common
{
    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("5C7B0A61-2F4E-4C7D-9E0B-3A1D6B8F4E21")]
    public interface IAcadDatabase
    {
    }
}
