/*
 * Value converter that maps an export tree item to a relative icon path; only the forward
 * direction is supported.
 */
using System;
using System.Windows.Data;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;

namespace Autodesk.Civil.AeccExportToDwgDgn
{
    /// <summary>
    /// Converter that provides the proper image based
    /// on the layout information.
    /// </summary>
    class LayoutImageConverter : IValueConverter
    {
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            if (o is ExportTreeViewItem)
            {
                // TopLevel is tested first, so a top-level item gets the first icon even when
                // IsModelSpace is also true; other items get the model or sheet icon.
                if ((o as ExportTreeViewItem).TopLevel)
                {
                    return "..\\Images\\AcadDWGAssoc.ico";
                }
                else if ((o as ExportTreeViewItem).IsModelSpace)
                {
                    return "..\\Images\\AcadModel.ico";
                }
                else
                {
                    return "..\\Images\\AcadSheet.ico";
                }
            }
            // Null or any non-item input yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back from an icon path to an item is not supported.
            throw new System.NotSupportedException();
        }
    }
}
