/*
 * Empty control whose static constructor sets its default style key to its own type, so a style
 * keyed on that type supplies its look.
 */
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.Civil.AeccExportToDwgDgn.Controls.Tree
{
    public class RowExpander : Control
    {
        static RowExpander()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RowExpander), new FrameworkPropertyMetadata(typeof(RowExpander)));
        }
    }
}
