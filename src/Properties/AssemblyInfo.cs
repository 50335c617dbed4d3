using System.Reflection;
using System.Runtime.CompilerServices;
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

// No ThemeInfo: an assembly attribute of a WPF type stops Mono, where the tests run, from reading
// InternalsVisibleTo. LayoutsSelection.xaml merges Themes/Generic.xaml instead.
[assembly: InternalsVisibleTo("AeccExportToDwgDgn.Tests")]
