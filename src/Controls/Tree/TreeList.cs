using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace Autodesk.Civil.AeccExportToDwgDgn.Controls.Tree
{
    /// <summary>
    /// A list that shows the nodes of an ITreeModel as rows, each indented by its level; opening a
    /// row (its RowExpander) inserts its children below it, closing it removes them.
    /// </summary>
    public class TreeList : ListBox
    {
        private readonly ObservableCollection<TreeNode> _rows = new ObservableCollection<TreeNode>();
        private ITreeModel _model;

        public TreeList()
        {
            ItemsSource = _rows;
        }

        /// <summary>
        /// Setting the model shows its top-level nodes closed; null empties the list.
        /// </summary>
        public ITreeModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                _rows.Clear();
                if (value != null)
                {
                    foreach (object child in value.GetChildren(null))
                    {
                        _rows.Add(new TreeNode(this, child, 0));
                    }
                }
            }
        }

        /// <summary>
        /// True opens every row down to the leaves, false closes them all.
        /// </summary>
        public void ExpandOrCollapseAll(bool expand)
        {
            // Opening a row inserts its children right after it, so the loop reaches them too.
            for (int i = 0; i < _rows.Count; i++)
            {
                if (expand || _rows[i].Level == 0)
                {
                    _rows[i].IsExpanded = expand;
                }
            }
        }

        internal void Expand(TreeNode node)
        {
            int index = _rows.IndexOf(node);
            foreach (object child in _model.GetChildren(node.Tag))
            {
                _rows.Insert(++index, new TreeNode(this, child, node.Level + 1));
            }
        }

        internal void Collapse(TreeNode node)
        {
            int index = _rows.IndexOf(node) + 1;
            while (index < _rows.Count && _rows[index].Level > node.Level)
            {
                _rows.RemoveAt(index);
            }
        }

        internal bool HasChildren(object tag)
        {
            return _model != null && _model.HasChildren(tag);
        }
    }

    /// <summary>
    /// One row of a TreeList: the model's node (Tag), its level and whether it is open.
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        private const double IndentPerLevel = 16;
        private readonly TreeList _tree;
        private bool _isExpanded;

        internal TreeNode(TreeList tree, object tag, int level)
        {
            _tree = tree;
            Tag = tag;
            Level = level;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Tag { get; private set; }
        public int Level { get; private set; }

        public double Indent
        {
            get { return Level * IndentPerLevel; }
        }

        public bool HasChildren
        {
            get { return _tree.HasChildren(Tag); }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded || !HasChildren)
                {
                    return;
                }
                _isExpanded = value;
                if (value)
                {
                    _tree.Expand(this);
                }
                else
                {
                    _tree.Collapse(this);
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsExpanded"));
                }
            }
        }
    }
}
