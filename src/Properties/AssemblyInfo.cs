using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using Autodesk.Aecc;

[assembly: AssemblyTitle("AeccExportToDwgDgn")]
[assembly: AssemblyDescription(AssemblyInformation.Comments)]
[assembly: AssemblyConfiguration(AssemblyInformation.BuildTag)]
[assembly: AssemblyCompany(AssemblyInformation.CompanyName)]
[assembly: AssemblyProduct(AssemblyInformation.ProductName)]
[assembly: AssemblyCopyright(AssemblyInformation.CopyrightNotice)]
[assembly: AssemblyTrademark(AssemblyInformation.LegalTrademarks)]
[assembly: AssemblyVersion(AssemblyInformation.ProductVersion)]
[assembly: AssemblyFileVersion(AssemblyInformation.FileVersion)]
[assembly: AssemblyInformationalVersion(AssemblyInformation.ProductVersion)]

// The RowExpander style is in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: InternalsVisibleTo("AeccExportToDwgDgn.Tests")]
