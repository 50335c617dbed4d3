/*
 * Embedded COM interop interface that extends the database interface with document save and
 * command-sending calls, each bound by fixed dispatch ID.
 */
namespace Autodesk.AutoCAD.Interop
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport, TypeIdentifier, Guid("87BC19A9-5004-400A-9376-B53CBDB3CA74")]
    public interface IAcadDocument : Autodesk.AutoCAD.Interop.Common.IAcadDatabase
    {
        [DispId(0x2f)]
        void Save();
        [DispId(0x3f)]
        void SendCommand([MarshalAs(UnmanagedType.BStr), In] string Command);
    }
}
