/*
 * Drives the export dialog, where the user picks source and destination folders and the drawing
 * layouts to export. Export_Click first checks the DGN settings when DGN output is selected. It
 * then lists one output path per checked layout and settles clashes with existing or duplicate
 * paths through a conflict dialog, writing the outcome to Utils.OriginalNameResolvedName_Map. Only
 * then does it run the view model's export command. A progress window runs on a separate STA
 * thread, bound to the static ExportViewModel.PregressInfo, and is closed through its own
 * dispatcher. An attached property lets a bound element push its binding to the source when Enter
 * is pressed.
 */
#pragma warning disable 1591

namespace Autodesk.Civil.AeccExportToDwgDgn
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Runtime.CompilerServices;
  using System.Threading;
  using System.Windows;
  using System.Windows.Data;
  using System.Windows.Input;
  using Autodesk.Civil.AeccExportToDwgDgn.Source;
  using Autodesk.Civil.AeccExportToDwgDgn.View;
  using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;

  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window, INotifyPropertyChanged
  {
    #region Class Members
    /// <summary>
    /// Attached property whose value is itself a DependencyProperty: it names which bound property
    /// of the element to push to the source on Enter. Setting it to a non-null value hooks
    /// PreviewKeyUp, and clearing it unhooks the handler.
    /// </summary>
    public static readonly DependencyProperty
    UpdatePropertySourceWhenEnterPressedProperty =
    DependencyProperty.RegisterAttached(
    name: "UpdatePropertySourceWhenEnterPressed",
    propertyType: typeof(DependencyProperty),
    ownerType: typeof(MainWindow),
    defaultMetadata: new PropertyMetadata(OnUpdatePropertySourceWhenEnterPressedPropertyChanged));

    /// <summary>
    /// Created on the progress thread and set back to null when the window closes; Export_Click
    /// polls it to know when the window object exists.
    /// </summary>
    private ProgressWindow _ProgressWindow;
    /// <summary>
    /// STA thread that hosts the progress window's modal message loop, separate from this window's
    /// thread.
    /// </summary>
    private Thread _progressWindowThread;
    #endregion // Class Members

    #region Object Creation
    /// <summary>
    /// Constructor.
    /// </summary>
    public MainWindow()
    {
      this.InitializeComponent();
    }
    #endregion // Object Creation

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The event args are built before the null check, so they are allocated even when nobody
    /// listens.
    /// </summary>
    protected void NotifyPropertyChanged(String info)
    {
      PropertyChangedEventArgs arg = new PropertyChangedEventArgs(info);
      if (PropertyChanged != null)
      {
        PropertyChanged(this, arg);
      }
    }

    #endregion

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Order matters: settings are saved, DGN prerequisites are checked, any old progress window is
    /// closed, and this window is disabled. Then output names are collected, conflicts are resolved
    /// into the shared map, and the export command runs. Every path out of the try block re-enables
    /// the window in finally.
    /// </summary>
    private void Export_Click(object sender, RoutedEventArgs e)
    {
      ExportViewModel vm = this.DataContext as ExportViewModel;
      vm.SaveSettings();

      /// Check the DGN if need to do sth
      /// 1. Check if Microstation is opened
      /// 2. Seed file/Callout file/remapping file,etc are available
      var settingsVM = new ExportSettingsViewModel();
      // The && short-circuits, so the DGN checks and their message boxes only run when DGN is the
      // selected type.
      if (vm.SelectedExportFileType == ViewModelEnum.ExportFileType.ExDgn &&
          this.CheckExportToDgnSettings(settingsVM) == false)
      {
        return;
      }

      /// close progress window if it is still alive
      /// this usually happens when user export again without exiting program
      this.CloseProgressWindow();

      /// disable self
      this.IsEnabled = false;

      List<string> outputFileNames = MainWindow.GetOutputFileNames(vm);

      // A fresh map for each export. Keys are the planned output paths and values are the names to
      // actually write; an empty value means skip that file.
      Utils.OriginalNameResolvedName_Map = new Dictionary<string, string>();

      /// check if exist dwg/dgn file with the same name in dest folder and ask the overwrite.
      /// "overwrite all" also works within the layout of Drawings
      List<string> dstFileConflictNames = new List<string>();
      // A path counts as a conflict if it already exists on disk or another layout already
      // produced the same path in this run. Example: two layouts both mapping to out\A.dwg put the
      // second one in the conflict list even when nothing is on disk yet.
      foreach (var outputFile in outputFileNames)
      {
        if (File.Exists(outputFile) == false && Utils.OriginalNameResolvedName_Map.ContainsValue(outputFile) == false)
        {
          Utils.OriginalNameResolvedName_Map[outputFile] = outputFile;
        }
        else
        {
          dstFileConflictNames.Add(outputFile);
        }
      }

      #region FileConflictsTaskDialog
      bool fileConflictsOptionsIsEnabled = false;
      // ExportAndReplace is only the starting value. Once the user ticks "do for all", the chosen
      // option replaces it and is reused without asking for every later conflict.
      var fileConflictsOptionForAll = FileConflictsTaskDialog.FileConflictsOption.ExportAndReplace;
      foreach (var eachNewFilePath in dstFileConflictNames)
      {
        var fileConflictsOption = fileConflictsOptionForAll;

        /// `doAll` can also works within the layout of a drawing.
        /// (`Export and replace` for file xxx.dwg,
        /// `Export and replace for all the file`.
        /// So fileConflictsOption.ExportAndReplace is the auto-respond
        /// for further file xyz.dwg)
        if (fileConflictsOptionsIsEnabled == false)
        {
          string folderOfConflictedFile = Path.GetDirectoryName(eachNewFilePath);
          string nameOfConflictedFile = Path.GetFileNameWithoutExtension(eachNewFilePath);
          string extensionOfConflictedFile = Path.GetExtension(eachNewFilePath);
          string resolvedNameOfExportingFile = string.Empty;
          // Finds the first free numbered name to show in the dialog. Example: if out\A.dwg and
          // out\A(1).dwg exist, the suggestion is out\A(2).dwg.
          for (int idx = 1; idx > 0; idx++)
          {
            resolvedNameOfExportingFile = folderOfConflictedFile + "\\" + nameOfConflictedFile + "(" + idx.ToString() + ")" + extensionOfConflictedFile;
            if (File.Exists(resolvedNameOfExportingFile) == false)
            {
              break;
            }
          }
          // Length is 0 when the conflict comes from a duplicate path with no file on disk yet.
          FileInfo fileInfo = new FileInfo(eachNewFilePath);
          var fileConflictsInfoWindow = new FileConflictsTaskDialog(eachNewFilePath,
                                    (fileInfo.Exists ? fileInfo.Length : 0).ToString() + "Byte",
                                    fileInfo.LastWriteTime.ToString(),
                                    resolvedNameOfExportingFile,
                                    true);

          /// Pops up a Dialog of File Conflict
          fileConflictsOption = fileConflictsInfoWindow.ShowDialog(
                            out fileConflictsOptionsIsEnabled);

          if (fileConflictsOptionsIsEnabled)
          {
            fileConflictsOptionForAll = fileConflictsOption;
          }
        }

        // This switch runs for every conflict, whether the option came from the dialog or from the
        // remembered "for all" choice.
        switch (fileConflictsOption)
        {
          // Only this entry is cleared. The loop still goes on to the next conflict.
          case FileConflictsTaskDialog.FileConflictsOption.DonotExport:
            Utils.OriginalNameResolvedName_Map[eachNewFilePath] = string.Empty;
            break;
          // Nothing is exported.
          case FileConflictsTaskDialog.FileConflictsOption.CancelExport:
            this.IsEnabled = true;
            return;
          case FileConflictsTaskDialog.FileConflictsOption.ExportAndReplace:
            Utils.OriginalNameResolvedName_Map[eachNewFilePath] = eachNewFilePath;
            break;
          // The free name is searched again here because the suggestion computed for the dialog is
          // scoped to the if block and is not kept when the option comes from "for all".
          case FileConflictsTaskDialog.FileConflictsOption.ExportKeepBoth:
            string folderOfConflictedFile = Path.GetDirectoryName(eachNewFilePath);
            string nameOfConflictedFile = Path.GetFileNameWithoutExtension(eachNewFilePath);
            string extensionOfConflictedFile = Path.GetExtension(eachNewFilePath);
            string resolvedNameOfExportingFile = string.Empty;
            for (int idx = 1; idx > 0; idx++)
            {
              resolvedNameOfExportingFile =
              folderOfConflictedFile + "\\" +
              nameOfConflictedFile + "(" + idx.ToString() + ")" +
              extensionOfConflictedFile;

              if (File.Exists(resolvedNameOfExportingFile) == false)
              {
                break;
              }
            }
            Utils.OriginalNameResolvedName_Map[eachNewFilePath] = resolvedNameOfExportingFile;
            break;
        }
      }

      #endregion FileConflictsTaskDialog

      try
      {
        /// Start export in a while, start progress window
        /// start the progress window at the very beginning to avoid the situation that the export is complete
        /// while the progress window is just about to be showed
        this.StartProgressWindowThread();

        if (this.ExportCommand == null)
        {
          // Returning here still runs finally, but the progress thread has already been started.
          return;
        }

        /// wait up to 10 seconds for the progress window to be showed
        int waitCount = 0;
        // Polls at most 100 times, 100 ms apart, for about 10 seconds. The loop ends once
        // ShowProgressWindow has assigned the field on the other thread, which happens just before
        // the window is shown. The sleep blocks this window's thread meanwhile.
        while (this._ProgressWindow == null && waitCount < 100)
        {
          waitCount++;
          Thread.Sleep(100);
        }

        if (this.ExportCommand.CanExecute(null))
        {
          this.ExportCommand.Execute(sender);
        }
      }
      catch (Exception ex)
      {
        // Any exception from the export is logged, the progress window is closed, and the message
        // is shown in an error box.
        Utils.WriteExceptionLog("Export_Click", ex);
        this.CloseProgressWindow();
        System.Windows.Forms.MessageBox.Show(ex.Message, Properties.Resources.STRING_EXPORT_CIVIL_3D_DRAWING,
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);
      }
      finally
      {
        /// enable self
        this.IsEnabled = true;
      }
    }

    /// <summary>
    /// close progress window
    /// </summary>
    public void CloseProgressWindow()
    {
      // Safe to call from any thread. Off the progress window's thread, it re-invokes itself
      // synchronously on that window's dispatcher, where CheckAccess then succeeds and the close
      // happens.
      if (this._ProgressWindow != null)
      {
        if (this._ProgressWindow.Dispatcher.CheckAccess() == true)
        {
          // Close raises Closing, whose handler already clears the field; clearing it again here
          // keeps the null state explicit.
          this._ProgressWindow.Close();
          this._ProgressWindow = null;
        }
        else
        {
          this._ProgressWindow.Dispatcher.Invoke(
              System.Windows.Threading.DispatcherPriority.Normal,
              new ProgressWindowDispatcherInvoker(this.CloseProgressWindow));
        }
      }
    }

    /// <summary>
    /// open progress window
    /// </summary>
    private void ShowProgressWindow()
    {
      // Runs on the progress thread. The flags on the shared PregressInfo are set before it
      // becomes the DataContext, so the window opens with OK disabled, Cancel enabled and errors
      // hidden.
      this._ProgressWindow = new ProgressWindow();

      ExportViewModel.PregressInfo.OKButtonIsEnabled = false;
      ExportViewModel.PregressInfo.CancelButtonIsEnabled = true;
      ExportViewModel.PregressInfo.ErrorInfoIsVisible = false;

      this._ProgressWindow.DataContext = ExportViewModel.PregressInfo;

      this._ProgressWindow.Closing += new CancelEventHandler(_ProgressWindow_Closing);

      // show progress window
      this._ProgressWindow.Topmost = true;
      // ShowDialog blocks this thread and runs its message loop until the window closes, which
      // keeps the thread alive for the window's lifetime.
      this._ProgressWindow.ShowDialog();
    }

    /// <summary>
    /// Clearing the field on close lets Export_Click and CloseProgressWindow see that no window is
    /// alive any more.
    /// </summary>
    void _ProgressWindow_Closing(object sender, CancelEventArgs e)
    {
      this._ProgressWindow = null;
    }

    private void StartProgressWindowThread()
    {
      // Resets the shared progress state against the current view model before the new window
      // binds to it.
      ExportViewModel.PregressInfo.Reset(this.DataContext as ExportViewModel);

      this._progressWindowThread = new Thread(this.ShowProgressWindow);
      // WPF windows need an STA thread, so this must be set before Start.
      this._progressWindowThread.SetApartmentState(ApartmentState.STA);
      this._progressWindowThread.Name = "ProgressWindowThread";
      this._progressWindowThread.Start();
    }

    /// <summary>
    /// Display the help file.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void Help_Click(object sender, RoutedEventArgs e)
    {
      if (this.HelpCommand == null)
      {
        return;
      }

      if (this.HelpCommand.CanExecute(null))
      {
        this.HelpCommand.Execute(null);
      }
    }

    /// <summary>
    /// Only raises a flag on the layouts control; the expanding itself happens in that control.
    /// </summary>
    private void ExpandAll_Click(object sender, RoutedEventArgs e)
    {
      this._layoutsSelection.ExpandAllBind = true;
    }

    private void CollapseAll_Click(object sender, RoutedEventArgs e)
    {
      this._layoutsSelection.CollapseAllBind = true;
    }

    private void SelectAll_Click(object sender, RoutedEventArgs e)
    {
      this.SelectOrClearAll(true);
    }

    private void ClearAll_Click(object sender, RoutedEventArgs e)
    {
      this.SelectOrClearAll(false);
    }

    /// <summary>
    /// Does nothing when DataContext is not an ExportViewModel.
    /// </summary>
    private void SelectOrClearAll(bool isSelected)
    {
      if (!(this.DataContext is ExportViewModel vm))
        return;

      vm.SelectOrClearAll(isSelected);
    }

    /// <summary>
    /// This and the two properties below return null unless DataContext is an ExportViewModel, so
    /// every caller checks for null first.
    /// </summary>
    public ICommand ExportCommand
    {
      get
      {
        if (this.DataContext != null)
        {
          if (this.DataContext is ExportViewModel vm)
          {
            return vm.ExportCommand;
          }
        }

        return null;
      }
    }

    public ICommand HelpCommand
    {
      get
      {
        if (this.DataContext != null)
        {
          if (this.DataContext is ExportViewModel vm)
          {
            return vm.HelpCommand;
          }
        }

        return null;
      }
    }

    public ICommand CloseCommand
    {
      get
      {
        if (this.DataContext != null)
        {
          if (this.DataContext is ExportViewModel vm)
          {
            return vm.CloseCommand;
          }
        }

        return null;
      }
    }

    #region SettingsButton and SelectFolderButton handlers

    /// <summary>
    /// Shows the window of "More Settings".
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ExportSettings_Click(object sender, RoutedEventArgs e)
    {
      // Each opening builds a new settings view model; only the export file type is copied from
      // the main view model.
      var exportSettingsWindow = new ExportSettingsWindow();
      exportSettingsWindow.Owner = this;

      var exportSettingsViewModel = new ExportSettingsViewModel();
      var exportViewModel = this.DataContext as ExportViewModel;

      /// update Export file type in ExportSetting window too
      exportSettingsViewModel.SelectedExportFileType = exportViewModel.SelectedExportFileType;

      exportSettingsWindow.DataContext = exportSettingsViewModel;

      /// shows the Dialog of Export Dialog.
      exportSettingsWindow.ShowDialog();
    }

    /// <summary>
    /// Selects the source folder through a click in text box
    /// </summary>
    public void ClickSelectSourceFolder()
    {
      this.SelectSourceFolder_Click(this, null);
    }

    /// <summary>
    /// Select source folder whose drawings need to export
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void SelectSourceFolder_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new System.Windows.Forms.FolderBrowserDialog();
      dialog.Description = Properties.Resources.SelectSouceFolderDialogDesc;
      // The dialog starts from the current text. Only an OK result writes the chosen path to the
      // view model.
      dialog.SelectedPath = this.SourceFolderText.Text;
      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        var exportViewModel = this.DataContext as ExportViewModel;
        exportViewModel.SourceFolder = dialog.SelectedPath;
      }
    }

    /// <summary>
    /// Select destiantion folder
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void SelectDestFolder_Click(object sender, RoutedEventArgs e)
    {
      var dialog = new System.Windows.Forms.FolderBrowserDialog();
      dialog.SelectedPath = this.DestFolderText.Text;
      dialog.Description = Properties.Resources.SelectDestinationFolderDialogDesc;
      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        var exportViewModel = this.DataContext as ExportViewModel;
        exportViewModel.DestinationFolder = dialog.SelectedPath;
      }
    }

    /// <summary>
    /// Clean up before closed
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The instance containing the event data.</param>
    private void Window_Closed(object sender, EventArgs e)
    {
      if (this.CloseCommand != null)
      {
        if (this.CloseCommand.CanExecute(null))
        {
          this.CloseCommand.Execute(null);
        }
      }
    }

    /// <summary>
    /// Static because it is attached to any element through the attached property; it reacts to
    /// Return only.
    /// </summary>
    private static void SourceFolderText_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        DoUpdateSource(e.Source);
      }
    }

    private static void OnUpdatePropertySourceWhenEnterPressedPropertyChanged(
        DependencyObject dp, DependencyPropertyChangedEventArgs e)
    {
      var source = dp as UIElement;
      if (source == null)
      {
        return;
      }

      // Unhooking before hooking keeps a single handler when the property value is replaced with
      // another non-null value.
      if (e.OldValue != null)
      {
        source.PreviewKeyUp -= MainWindow.SourceFolderText_PreviewKeyUp;
      }

      if (e.NewValue != null)
      {
        source.PreviewKeyUp += MainWindow.SourceFolderText_PreviewKeyUp;
      }
    }

    public static void SetUpdatePropertySourceWhenEnterPressed(
        DependencyObject dp, DependencyProperty value)
    {
      dp.SetValue(MainWindow.UpdatePropertySourceWhenEnterPressedProperty, value);
    }

    public static DependencyProperty GetUpdatePropertySourceWhenEnterPressed(DependencyObject dp)
    {
      return (DependencyProperty)dp.GetValue(MainWindow.UpdatePropertySourceWhenEnterPressedProperty);
    }

    /// <summary>
    /// Reads the attached value from the element to learn which property's binding to push. It does
    /// nothing if the value is unset, the source is not a UIElement, or that property has no
    /// binding.
    /// </summary>
    private static void DoUpdateSource(object source)
    {
      DependencyProperty property =
          MainWindow.GetUpdatePropertySourceWhenEnterPressed(source as DependencyObject);
      if (property == null)
      {
        return;
      }

      var elt = source as UIElement;
      if (elt == null)
      {
        return;
      }

      BindingExpression binding = BindingOperations.GetBindingExpression(elt, property);
      if (binding != null)
      {
        binding.UpdateSource();
      }
    }
    #endregion SelectSourceFolderClick

    #region check the export settings about DGN export

    /// <summary>
    /// Checks run in a fixed order, and the first failure shows an error box and returns false. The
    /// order is: MicroStation must not be running, and the seed file must be non-empty and exist.
    /// When MicroStation is installed, a DWS file, if given, must exist, and a remapping file must
    /// exist when remapping is turned on.
    /// </summary>
    private bool CheckExportToDgnSettings(ExportSettingsViewModel settingsVM = null)
    {
      if (settingsVM == null)
      {
        // A null argument gets a new settings view model, so the method can be called without one.
        settingsVM = new ExportSettingsViewModel();
      }

      if (Utils.IsMicrostationRunning())
      {
        var strCaption = Properties.Resources.STRING_EXPORT_CIVIL_3D_DRAWING;
        var strMessage = Properties.Resources.STRING_MICROSTATION_IS_RUNNING;
        System.Windows.Forms.MessageBox.Show(strMessage, strCaption,
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);
        return false;
      }

      // check settings for export to dgn

      if (settingsVM.SeedFile == "" || File.Exists(settingsVM.SeedFile) == false)
      {
        var strCaption = Properties.Resources.STRING_EXPORT_CIVIL_3D_DRAWING;
        var strMessage = Properties.Resources.STRING_MSG_INVALID_SEED_FILE;
        System.Windows.Forms.MessageBox.Show(strMessage, strCaption,
            System.Windows.Forms.MessageBoxButtons.OK,
            System.Windows.Forms.MessageBoxIcon.Error);

        return false;
      }

      if (Utils.IsMicroStationInstalled)
      {
        // An empty DWS path passes; only a non-empty path to a missing file fails.
        if (!string.IsNullOrEmpty(settingsVM.DwsFile) && File.Exists(settingsVM.DwsFile) == false)
        {
          var msgCaption = Properties.Resources.STRING_EXPORT_CIVIL_3D_DRAWING;
          var msgText = Properties.Resources.STRING_MSG_INVALID_DWS_FILE;
          System.Windows.Forms.MessageBox.Show(msgText, msgCaption,
           System.Windows.Forms.MessageBoxButtons.OK,
           System.Windows.Forms.MessageBoxIcon.Error);
          return false;
        }

        if (settingsVM.UseRemappingFile)
        {
          if (settingsVM.RemappingFile == "" || File.Exists(settingsVM.RemappingFile) == false)
          {
            var msgCaption = Properties.Resources.STRING_EXPORT_CIVIL_3D_DRAWING;
            var msgText = Properties.Resources.STRING_MSG_INVALID_MAPPING_TABLE_FILE;
            System.Windows.Forms.MessageBox.Show(msgText, msgCaption,
             System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Error);
            return false;
          }
        }
      }

      return true;
    }

    #endregion

    /// <summary>
    /// Delegate used to marshal CloseProgressWindow onto the progress window's dispatcher.
    /// </summary>
    private delegate void ProgressWindowDispatcherInvoker();

    /// <summary>
    /// Flattens the per-drawing lists in tree order, so the conflict loop in Export_Click meets
    /// files in the same order as the tree.
    /// </summary>
    private static List<string> GetOutputFileNames(ExportViewModel viewModel)
    {
      var outputFileNames = new List<string>();
      List<ExportTreeViewItem> drawingNodes = viewModel.ExportLayoutsForBind.ExportLayouts;
      foreach (var eachDrawing in drawingNodes)
      {
        outputFileNames.AddRange(MainWindow.GetOutputFileNamesOfSingleDrawing(eachDrawing, viewModel));
      }
      return outputFileNames;
    }

    private static List<string> GetOutputFileNamesOfSingleDrawing(
        ExportTreeViewItem drawingNode,
        ExportViewModel viewModel)
    {
      var fileNames = new List<string>();
      // Only an explicit false skips the whole drawing here, while layouts below are skipped
      // unless exactly true.
      if (drawingNode.IsChecked == false)
      {
        return fileNames;
      }

      string draName = drawingNode.OriginalName;
      // The compare is case-sensitive: an OriginalName ending in ".DWG" is also rebuilt as
      // SourceLocation\DisplayName.dwg.
      if (Path.GetExtension(draName) != ".dwg")
      {
        draName = drawingNode.SourceLocation + "\\" + drawingNode.DisplayName + ".dwg";
      }

      // if this drawing doesn't exist, skip this export
      if (!File.Exists(draName))
      {
        return fileNames;
      }

      int idxChildrenMax = drawingNode.Children.Count;
      for (int idxChild = 0; idxChild < idxChildrenMax; idxChild++)
      {
        ExportTreeViewItem layout = drawingNode.Children[idxChild];
        if (layout.IsChecked != true)
        {
          continue;
        }

        // Each checked layout yields exactly one output path. The view model builds a DWG or DGN
        // destination name from the drawing path and the layout's original name.
        bool isDgn = (viewModel.SelectedExportFileType == ViewModelEnum.ExportFileType.ExDgn);
        string exportedFile;
        if (isDgn == false)
        {
          exportedFile = viewModel
              .GetDetinationDwgFileName(
                  draName,
                  layout.OriginalName);
        }
        else
        {
          exportedFile = viewModel
              .GetDetinationDgnFileName(
                  draName,
                  layout.OriginalName);
        }

        fileNames.Add(exportedFile);
      }

      return fileNames;
    }
  }
}
