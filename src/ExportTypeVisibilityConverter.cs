/*
 * Three WPF value converters turn the selected export file type into a Visibility, so the dialog
 * shows only the panel for that type. The DWG converter checks the type alone. The two DGN
 * converters also split on Utils.IsMicroStationInstalled, so exactly one of them is Visible when
 * the type is DGN. Every non-match yields Hidden, which still reserves layout space, and all three
 * are one-way because ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;
using Autodesk.Civil.AeccExportToDwgDgn.Source;

namespace Autodesk.Civil.AeccExportToDwgDgn
{
    class ExportTypeToDwgVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The unboxing cast accepts a boxed int or the boxed enum, but a null value makes it
            // throw.
            return ((int)value == (int)ViewModelEnum.ExportFileType.ExAutoCAD) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class ExportTypeToDgnWithMSVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return ((int)value == (int)ViewModelEnum.ExportFileType.ExDgn && Utils.IsMicroStationInstalled) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class ExportTypeToDgnWithoutMSVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return ((int)value == (int)ViewModelEnum.ExportFileType.ExDgn && !Utils.IsMicroStationInstalled) ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
