/*
 * Abstracts hierarchical data: callers ask whether an object has children and enumerate them.
 */
using System.Collections;

namespace Autodesk.Civil.AeccExportToDwgDgn.Controls.Tree
{
    public interface ITreeModel
    {
        IEnumerable GetChildren(object parent);
        bool HasChildren(object parent);
    }
}
