using System.Reflection;

//
// Assembly Information
//
#pragma warning disable 1591
namespace Autodesk.Aecc
{
    class AssemblyInformation
    {
        /// <summary>
        /// Being const, each value is copied into the code that uses it at compile time.
        /// </summary>
        public const string BuildTag = "C3D_16SP3_Prod64_1132.0";
        public const string Comments = "";
        public const string CompanyName = "Autodesk, Inc.";
        public const string ProductName = "AutoCAD Civil 3D";
        public const string ProductVersion = "10.5.1132.0";
        public const string LegalTrademarks = "";
        public const string CopyrightNotice = "©Autodesk, Inc. 1998-2016. All rights reserved.";
        public const string FileVersion = "10.5.1132.0";
    }
}
#pragma warning restore 1591
