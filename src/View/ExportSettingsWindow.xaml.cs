/*
 * Code-behind for the export settings dialog, whose DataContext is used as an
 * ExportSettingsViewModel. On load it rewrites parts of the layout found by Uid: it renames the
 * DWS label, swaps the color book label for a code-built check box, adds an edit-mapping button,
 * and binds these and the color book combo box to view model properties, with the check box
 * enabling the other two. The browse handlers write chosen paths into the view model, OK saves the
 * view model into Settings.Default, and the mapping button runs the DgnMapping command and then
 * reloads the setup list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

using Autodesk.Civil.AeccExportToDwgDgn.Properties;

using AcIntr = Autodesk.AutoCAD.Interop;

namespace Autodesk.Civil.AeccExportToDwgDgn.View
{
    public partial class ExportSettingsWindow : Window, INotifyPropertyChanged
    {
        #region Events

        //######################################################################
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion //Events

        #region Constructors

        //######################################################################
        public ExportSettingsWindow()
        //######################################################################
        {
            // The handler is wired before InitializeComponent but runs later, once the visual tree
            // exists, which FindElementByUid needs because it walks only the visual tree.
            Loaded += new RoutedEventHandler(ExportSettingsWindow_Loaded);

            InitializeComponent();
        }
        #endregion //Constructors

        #region Members

		private const string _StrAutoCAD = "AutoCAD";
		private const string _StrBlankSpace = " ";

		/// <summary>
		/// Created in code rather than in markup; the Loaded handler inserts it in place of the
		/// Label_8 label, and its IsChecked drives the enabled state of the mapping button and the
		/// color book combo box.
		/// </summary>
		public CheckBox _checkBoxForRemapColorBook = new CheckBox();
		#endregion //Members

        #region Methods

        //######################################################################
        private void ExportSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        //######################################################################
        {
           
			// Replace "AutoCAD" with "MicroStation" in label of combobox "DWS file"
			var key = "Label_9";
			UIElement element = FindElementByUid(this, key);

			Label label;
			string strForLabel;

            if (element != null)
            {
                label = element as Label;
                if (label != null)
                {
                    strForLabel = label.Content.ToString();
                    // Every occurrence of AutoCAD is replaced; a label without it gets a fixed
                    // text instead, so the label always ends up naming MicroStation.
                    if (strForLabel.Contains(_StrAutoCAD))
                    {
                        strForLabel = strForLabel.Replace(_StrAutoCAD, "MicroStation");
                        label.Content = strForLabel;
                    }
                    else
                    {
                        label.Content = "MicroStation .DWS";
                    }
                }
            }

            //Binding shared by the remap color book check box and the controls depending on it
            Binding binding = new Binding("RemapColorBookToIndexChecked");
            // One Binding object is applied to three targets below, and each SetBinding creates
            // its own expression; TwoWay lets the check box write its state back to
            // RemapColorBookToIndexChecked, while the button and combo box take their IsEnabled
            // from it.
            binding.Mode = BindingMode.TwoWay;

			// Insert _checkBoxForRemapColorBook into StackPanel
			element = FindElementByUid(this, "Label_8");
			Label labelRemapColorBook = element as Label;
			StackPanel stackpanelHostCheckBox;
			Label labelAboveCheckBox;

			if (labelRemapColorBook != null)
			{
				// The label's parent StackPanel is where the new controls go; if the label is
				// missing or sits in another panel type, none of the check box or button setup
				// happens, though the combo box bindings further down still apply.
				stackpanelHostCheckBox = labelRemapColorBook.Parent as StackPanel;
				if (stackpanelHostCheckBox != null)
				{
					//insert a space between cbExportType and remap check box
					labelAboveCheckBox = new Label();
					// An empty label 8 units high serves only as vertical space.
					labelAboveCheckBox.Height = 8.0;

					// An exact match on the English label text gets a fixed English caption; any
					// other text is treated as localized, and the caption is built from the label
					// text plus STRING_USE_ACAD_COLOR_INDEX with every "AutoCAD " removed, joined
					// by a space.
					if (labelRemapColorBook.Content.ToString() == "AutoCAD color book:")
					{
						_checkBoxForRemapColorBook.Content = "Remap AutoCAD color book to color index";
					}
					else
					{
						string newContent = Properties.Resources.STRING_USE_ACAD_COLOR_INDEX;
						newContent = newContent.Replace(_StrAutoCAD + _StrBlankSpace, string.Empty);
						
						_checkBoxForRemapColorBook.Content = labelRemapColorBook.Content + _StrBlankSpace + newContent;
					}

					// Both inserts use index 0, so the spacer inserted second lands above the
					// check box; the two end up first in the panel, ahead of the existing
					// children, and then the original label is taken out.
					stackpanelHostCheckBox.Children.Insert(0, _checkBoxForRemapColorBook);
					stackpanelHostCheckBox.Children.Insert(0, labelAboveCheckBox);
					stackpanelHostCheckBox.Children.Remove(labelRemapColorBook);

					//set binding for _checkBoxForRemapColorBook
					_checkBoxForRemapColorBook.SetBinding(CheckBox.IsCheckedProperty, binding);

					//Create a button "Edit mapping setup" to let user click for opening EditDgnMappingSetup UI
					element = FindElementByUid(this, "btnCreateEditMappingSetup");
					// The markup button only lends its caption; a new button with its own Click
					// handler is appended to the end of the panel, and the markup button is left
					// where it is.
					Button btnEditMappingSetup = element as Button;

					if (btnEditMappingSetup != null)
					{
						//insert a space between cbDgnMappingSetup and "Edit mapping setup" button
						labelAboveCheckBox = new Label();
						labelAboveCheckBox.Height = 8.0;
						stackpanelHostCheckBox.Children.Add(labelAboveCheckBox);

						Button newBtnEditMappingSetup = new Button();
						newBtnEditMappingSetup.Content = btnEditMappingSetup.Content;
						newBtnEditMappingSetup.Click += new RoutedEventHandler(CreateEditMappingSetupButton_Click);
						newBtnEditMappingSetup.Width = 300;
						stackpanelHostCheckBox.Children.Add(newBtnEditMappingSetup);

						//set binding for newBtnEditMappingSetup
						newBtnEditMappingSetup.SetBinding(Button.IsEnabledProperty, binding);
					}
				}

			}
			
			// Insert ComboBox of AutoCAD color book with checkbox _checkBoxForRemapColorBook
			ComboBox existingCoombobox = this.FindElementByUid(this, "cbDgnAutoCADColorBook") as ComboBox;
            // These bindings run whether or not the check box was inserted: the combo box is
            // enabled by the same remap flag, lists ItemsDgnMappingSetup, and keeps its selected
            // value in SelectedDgnMappingSetup, both two-way.
            if (existingCoombobox != null)
            {
                //binding checkbox _checkBoxForRemapColorBook with ComboBox cbDgnAutoCADColorBook
                existingCoombobox.SetBinding(ComboBox.IsEnabledProperty, binding);

                Binding bindingDgnMappingSetup = new Binding("ItemsDgnMappingSetup");
                bindingDgnMappingSetup.Mode = BindingMode.TwoWay;
                existingCoombobox.SetBinding(ComboBox.ItemsSourceProperty, bindingDgnMappingSetup);

                Binding bindingSelectedDgnMappingSetup = new Binding("SelectedDgnMappingSetup");
                bindingSelectedDgnMappingSetup.Mode = BindingMode.TwoWay;
                existingCoombobox.SetBinding(Selector.SelectedValueProperty, bindingSelectedDgnMappingSetup);
            }
        }

        //######################################################################
        protected void NotifyPropertyChanged(string info)
        //######################################################################
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(info);            
            // With no subscribers PropertyChanged is null and nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        //######################################################################
        private void BrowseSeedFileButton_Click(object sender, RoutedEventArgs e)
        //######################################################################
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            // The two resource filters are joined with the pipe character that the dialog uses
            // between filter entries, so the DGN filter is offered first and all files second.
            fileDialog.Filter = Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_DGN_FILTER + "|" + Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_ALL_FILES_FILTER;

            // The current path is read from whichever of the two seed file text boxes matches
            // Source.Utils.IsMicroStationInstalled.
            string seedFile = Source.Utils.IsMicroStationInstalled ? tbSeedFileWithMicrostation.Text : tbSeedFileWithoutMicrostation.Text;
            
            if(System.IO.File.Exists(seedFile))
            {
                //After seed file data has been selected by user at the first time, 
                // open seed file data folder will be the actual folder where those selected file located at.
                fileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(seedFile);
            }
            else
            {
                //The first time to select seed file, open seed file data folder will be default position
                fileDialog.InitialDirectory = Source.Utils.GetSeedFilePath();
            }
            fileDialog.DefaultExt = "dgn";

            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ViewModel.ExportSettingsViewModel viewModel = this.DataContext as ViewModel.ExportSettingsViewModel;
                // The chosen path goes to the view model's SeedFile, not to the text box;
                // cancelling the dialog changes nothing.
                viewModel.SeedFile = fileDialog.FileName;
            }
        }

        //######################################################################
        private void BrowseRemappingFileButton_Click(object sender, RoutedEventArgs e)
        //######################################################################
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_CSV_FILTER + "|" + Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_ALL_FILES_FILTER;

            string remappingFile = tbRemappingFile.Text; 
            // Unlike the seed and DWS handlers there is no fallback folder here, so with no
            // existing file the dialog opens in its own default location.
            if(System.IO.File.Exists(remappingFile))
            {
                fileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(remappingFile);
            }
            fileDialog.DefaultExt = "csv";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ViewModel.ExportSettingsViewModel viewModel = this.DataContext as ViewModel.ExportSettingsViewModel;
                viewModel.RemappingFile = fileDialog.FileName;
            }
        }

        //######################################################################
        private void BrowseDWSFileButton_Click(object sender, RoutedEventArgs e)
        //######################################################################
        {
            System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Filter = Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_DWS_FILTER + "|" + Autodesk.Civil.AeccExportToDwgDgn.Properties.Resources.STRING_ALL_FILES_FILTER ;

            string dwsFile = tbDwsFile.Text;  
            if (System.IO.File.Exists(dwsFile))
            {
                fileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(dwsFile);
            }
            else
            {
                // With no existing DWS file the dialog starts in the folder given by
                // Source.Utils.GetDefaultDwsFilePath.
                fileDialog.InitialDirectory = Source.Utils.GetDefaultDwsFilePath();
            }
            fileDialog.DefaultExt = "dws";
            
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ViewModel.ExportSettingsViewModel viewModel = this.DataContext as ViewModel.ExportSettingsViewModel;
                viewModel.DwsFile = fileDialog.FileName;
            }
        }

        //######################################################################
        private void OKButton_Click(object sender, RoutedEventArgs e)
        //######################################################################
        {
            ViewModel.ExportSettingsViewModel viewModel = this.DataContext as ViewModel.ExportSettingsViewModel;
            if (viewModel != null)
            {
                // Settings are stored only here; Cancel closes without writing to
                // Settings.Default.
                viewModel.SaveSettings(Settings.Default);
            }
            this.Close();
        }

        //######################################################################
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        //######################################################################
        {
            this.Close();
        }

        //######################################################################
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        //######################################################################
        {
            Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, "IDH_AECC_EXPORT_AUTOCAD_CIVIL_3D_DRAWING_SETTINGS_DLG"); 
        }

		/// <summary>
		/// Open DgnMapping.Net dialog for editing Mapping setups;
		/// Display mapping setups for selection.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		//######################################################################
		private void CreateEditMappingSetupButton_Click(object sender, RoutedEventArgs e)
		//######################################################################
		{
			//Open DgnMapping dialog
			var document = AcApi.CurDoc;
			// Without a current document nothing happens, not even the reload of the setup list.
			if (document != null)
			{
				AcIntr.IAcadDocument acDoc = (AcIntr.IAcadDocument)Autodesk.AutoCAD.ApplicationServices.DocumentExtension.GetAcadDocument(document);
				
				// The trailing newline ends the command as Enter would at the command line, so
				// _DgnMapping runs.
				acDoc.SendCommand("_DgnMapping" + "\n");

				ViewModel.ExportSettingsViewModel viewModel = this.DataContext as ViewModel.ExportSettingsViewModel;

				//Read user selected mapping setup to list
				string initialSelectedMappingSetup = viewModel.SelectedDgnMappingSetup;

				//Read all mapping setups from ini file again after user has visited DgnMapping dialog box
				var dgnMappingSetupItems = new ViewModel.ItemsSourceDgnMappingSetup();
				List<string> lstdgnMappingSetups;
				Source.Utils.GetDgnMappingSetupsFromIniFile(out lstdgnMappingSetups, true);
				lstdgnMappingSetups.ForEach(
				        delegate(string setup)
				        {
							// Each setup is appended to a fresh ItemsSourceDgnMappingSetup, which
							// then replaces the view model's collection instance rather than
							// editing the old one.
							dgnMappingSetupItems.Append(setup);
			            });
			
				viewModel.ItemsDgnMappingSetup = dgnMappingSetupItems;

				// The earlier selection survives only if it is still in the reloaded list;
				// otherwise the selection falls back to the DGNMappingSetupStandard resource name.
				viewModel.SelectedDgnMappingSetup = lstdgnMappingSetups.Contains(initialSelectedMappingSetup) ? initialSelectedMappingSetup : Properties.Resources.DGNMappingSetupStandard;
			}
		}

        //######################################################################
		internal System.Windows.UIElement FindElementByUid(DependencyObject parent, string uid)
        //######################################################################
        {
            // Depth-first, pre-order search: each child is compared before its subtree is
            // searched, so the first match in child order is returned and parent itself is never
            // compared.
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            if (count == 0)
                return null;
            for (int i = 0; i < count; i++)
			{
				var el = System.Windows.Media.VisualTreeHelper.GetChild(parent, i) as UIElement;
				// Children that are not UIElements are skipped together with everything below
				// them.
				if (el != null)
                {
                    if (el.Uid == uid)
                        return el;
                    el = FindElementByUid(el, uid);
                    if (el != null)
                        return el;
                }
            }
            return null;
        }
        #endregion //Methods
    }
}
