using System.Collections;
using System.Collections.Generic;
using Autodesk.Civil.AeccExportToDwgDgn.Controls.Tree;

namespace Autodesk.Civil.AeccExportToDwgDgn.ViewModel
{
    /// <summary>
    /// The drawings to export with their layouts; it is what the layout tree shows, the drawings
    /// at the top and each drawing's layouts below it.
    /// </summary>
    public class ExportLayoutsViewModel : ITreeModel
    {
        public List<ExportTreeViewItem> ExportLayouts { get; set; }

        public IEnumerable GetChildren(object parent)
        {
            if (parent == null)
            {
                return ExportLayouts ?? new List<ExportTreeViewItem>();
            }
            return ((ExportTreeViewItem)parent).Children;
        }

        public bool HasChildren(object parent)
        {
            ExportTreeViewItem item = parent as ExportTreeViewItem;
            return item != null && item.Children != null && item.Children.Count > 0;
        }
    }
}
