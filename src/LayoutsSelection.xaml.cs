/*
 * Hosts the tree control _tree and lets a parent bind three dependency properties to it: the model
 * the tree shows, and two flags that expand or collapse every node. Each property's change
 * callback forwards the new value to the matching CLR setter. That setter stores the value with
 * SetValue and then pushes it to _tree. The forwarding is needed because WPF bindings write
 * through SetValue and never call the CLR setter, so without the callbacks bound values would
 * never reach the tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Civil.AeccExportToDwgDgn.Controls.Tree;

namespace Autodesk.Civil.AeccExportToDwgDgn
{
    /// <summary>
    /// Interaction logic for LayoutsSelection.xaml
    /// </summary>
    public partial class LayoutsSelection : UserControl
    {
        public LayoutsSelection()
        {
            // InitializeComponent must run before anything else because every property setter
            // below uses _tree.
            InitializeComponent(); 
        }

        #region dependency properties

        public static readonly DependencyProperty ModelForBindProperty =
            DependencyProperty.Register("ModelForBind", typeof(ITreeModel),
                typeof(LayoutsSelection), new PropertyMetadata(null, IsModelForBindPropertyChanged));
        public static readonly DependencyProperty ExpandAllBindProperty =
            DependencyProperty.Register("ExpandAllBind", typeof(Boolean), 
                typeof(LayoutsSelection), new PropertyMetadata(false, IsExpandAllBindPropertyChanged));
        public static readonly DependencyProperty CollapseAllBindProperty =
            DependencyProperty.Register("CollapseAllBind", typeof(Boolean), 
                typeof(LayoutsSelection), new PropertyMetadata(false, IsCollapseAllBindPropertyChanged));

        #endregion //dependency properties

        #region properties

        /// <summary>
        /// Notifies of changes to the model
        /// </summary>
        private static void IsModelForBindPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            LayoutsSelection outerClass = sender as LayoutsSelection;
            // Calling the setter re-enters SetValue with the same value, which WPF treats as no
            // change, so the callback does not loop; the real work is the assignment to
            // _tree.Model.
            if (outerClass != null)
                outerClass.ModelForBind = args.NewValue as ITreeModel;
        }

        /// <summary>
        /// The model shown in the tree
        /// </summary>
        public ITreeModel ModelForBind
        {
            get { return (ITreeModel)GetValue(ModelForBindProperty); }
            set 
            { 
                SetValue(ModelForBindProperty, value);
                _tree.Model = value;
            }
        }

        /// <summary>
        /// Notifies of changes to the expand all flag
        /// </summary>
        private static void IsExpandAllBindPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            LayoutsSelection outerClass = sender as LayoutsSelection;
            // The callback fires only on an actual change, so a bound flag must go back to false
            // before another true can expand the tree again.
            if (outerClass != null && args.NewValue != null)
                outerClass.ExpandAllBind = (Boolean)args.NewValue;
        }

        /// <summary>
        /// Expands all tree nodes when set to true
        /// </summary>
        public Boolean ExpandAllBind
        {
            get { return (Boolean)GetValue(ExpandAllBindProperty); }
            set 
            { 
                SetValue(ExpandAllBindProperty, value);
                // Only true acts here; setting false leaves the tree as it is, and a direct call
                // with true runs the expansion again even if the flag was already true.
                if(value)
                    _tree.ExpandOrCollapseAll(true);
            }
        }

        /// <summary>
        /// Notifies of changes to the collapse all flag
        /// </summary>
        private static void IsCollapseAllBindPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            LayoutsSelection outerClass = sender as LayoutsSelection;
            if (outerClass != null && args.NewValue != null)
                outerClass.CollapseAllBind = (Boolean)args.NewValue;
        }

        /// <summary>
        /// Collapses all tree nodes when set to true
        /// </summary>
        public Boolean CollapseAllBind
        {
            get { return (Boolean)GetValue(CollapseAllBindProperty); }
            set 
            { 
                SetValue(CollapseAllBindProperty, value);
                if(value)
                    _tree.ExpandOrCollapseAll(false);
            }
        }

        #endregion //properties
    }
}
