/*
 * Models one node of a checkable tree of items to export, with a three-state check mark. A node
 * can be copied with its layout children left out, after which SetParentForChildren links each
 * child to its parent so that upward updates can reach it. Checking or unchecking a node gives
 * every descendant the same value, and each ancestor then recomputes its state from its children.
 */
using System.Collections.Generic;
using System.Windows;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;

namespace Autodesk.Civil.AeccExportToDwgDgn.ViewModel
{
    public class ExportTreeViewItem : ViewModelBase
    {
        /// <summary>
        /// Defaults to true; the copy constructor leaves out children marked false unless
        /// showLayouts is set.
        /// </summary>
        public bool IsModelSpace = true;

        public string OriginalName
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public string SourceLocation
        {
            get;
            set;
        }

        private bool? _isSelected = true;

        public ExportTreeViewItem(string name, string diplayname, string sourceLocation)
        {
            OriginalName = name;
            DisplayName = diplayname;
            SourceLocation = sourceLocation;
            Children = new List<ExportTreeViewItem>();
        }

        /// <summary>
        /// The children kept here are the same instances as in the source, not copies, and their
        /// parent links are not reset until SetParentForChildren is called.
        /// </summary>
        public ExportTreeViewItem(ExportTreeViewItem clone, bool showLayouts)
        {
            this.OriginalName = clone.OriginalName;
            this.DisplayName = clone.DisplayName;
            this.SourceLocation = clone.SourceLocation;
            this.IsModelSpace = clone.IsModelSpace;
            Children = new List<ExportTreeViewItem>();

            if (clone.TopLevel)
            {
                bool hasChecked = false;
                bool hasUnchecked = false;

                foreach (ExportTreeViewItem child in clone.Children)
                {
                    if (showLayouts || child.IsModelSpace)
                    {
                        Children.Add(child);

                        if (child._isSelected == true)
                            hasChecked = true;
                        else if (child._isSelected == false)
                            hasUnchecked = true;
                    }
                }

                // For example, children that are true and false give null, and children that are
                // all true give true; children that are all null, or no kept children at all, give
                // false.
                if (hasChecked)
                {
                    if (hasUnchecked)
                        _isSelected = null;
                    else
                        _isSelected = true;
                }
                else
                    _isSelected = false;
            }
            else
            {
                _isSelected = clone._isSelected;
            }
        }

        public List<ExportTreeViewItem> Children;

        public void SetParentForChildren()
        {
            if (Children != null)
            {
                foreach (ExportTreeViewItem child in Children)
                {
                    child._parent = this;
                    child.SetParentForChildren();
                }
            }
        }

        /// <summary>
        /// True when Children is null or has entries; a node with an empty list counts as a leaf.
        /// </summary>
        public bool TopLevel
        {
            get
            { return Children == null ? true : (Children.Count > 0 ? true : false); }
        }

        #region Select
        public bool? IsChecked
        {
            get { return _isSelected; }
            set { SetIsChecked(value, true, true); }
        }

        private ExportTreeViewItem _parent;

        void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == _isSelected) return;
            _isSelected = value;

            // Children are updated with updateParent off, so the parent is checked once after all
            // of them change rather than once per child; null is never pushed down.
            if (updateChildren && _isSelected.HasValue) Children.ForEach(c => c.SetIsChecked(_isSelected, true, false));
            if (updateParent && _parent != null) _parent.VerifyCheckState();

            this.NotifyPropertyChanged("IsChecked");
        }

        void VerifyCheckState()
        {
            // Children that all match give their shared value, any difference gives null, and no
            // children leaves null; the result then moves further up through SetIsChecked.
            bool? state = null;
            for (int i = 0; i < this.Children.Count; ++i)
            {
                bool? current = this.Children[i].IsChecked;
                if (i == 0) state = current;
                else if (state != current) { state = null; break; }
            }
            this.SetIsChecked(state, false, true);
        }
        #endregion
    }
}
