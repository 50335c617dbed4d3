/*
 * Backs the export dialog: it holds the user's choices, stores them through Properties.Settings
 * and builds the layout tree the dialog binds to. Setting UseDrawingsInFolder, IncludeSubFolders
 * or SourceFolder calls BuildLayouts, which fills ExportLayoutsRawData from the current document
 * or from the source folder. Assigning that raw data rebuilds ExportLayoutsForBind, a copy shaped
 * by IncludeSheets. BuildLayouts does nothing until all three nullable flags have been assigned
 * once. Destination paths join folder, prefix, drawing name, layout name and suffix, and mirror
 * subfolders in folder mode. ProgressViewModel holds progress text, button states and a static
 * failed-file list, and passes cancellation on to its ExportViewModel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;
using Autodesk.Civil.AeccExportToDwgDgn.Source;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Civil.AeccExportToDwgDgn.ViewModel
{
    public class ExportViewModel : ViewModelBase
    {
        private bool _canceledByUser; // 是否用户点击Cancel按钮而取消界面
        /// <summary>
        /// Static, so one ProgressViewModel is shared by every ExportViewModel; each constructor
        /// calls Reset, which points it at the newest instance.
        /// </summary>
        private static ProgressViewModel _pregressInfo = new ProgressViewModel(); // 进度条信息
        /// <summary>
        /// Assign through the ExportLayoutsRawData property rather than this field, because only
        /// the setter rebuilds the bound copy and raises its notification.
        /// </summary>
        private ExportLayoutsViewModel _exportLayoutsRawData; // _exportLayouts中存有“原始图纸列表信息”，用于构建_exportLayoutsForBind
        private ExportLayoutsViewModel _exportLayoutsForBind; // _exportLayoutsForBind中主要用于绑定，用于显示若干图纸列表
        private bool _expandAllLayouts = true;// 图纸文件树控件（ExportLayoutsTree）是否展开
        private bool _CollapseAllLayouts; // 图纸文件树控件（ExportLayoutsTree）是否折叠
        public static List<string> DocsShouldBeClosed = new List<string>(); // 记录需要关闭的文档路径，进行导出前记录，导出过程中所有产生的文档都会被全部关闭，因而如果没有预记录将导致删除原始文档

        /// <summary>
        /// The item sources are filled before LoadSettings runs, because the settings pick
        /// selections from them. LoadSettings goes through the property setters, so the first
        /// layout build happens during construction once all three nullable flags are set.
        /// </summary>
        public ExportViewModel()
        {
            ItemsSourceExportFileType exportFileTypes = new ItemsSourceExportFileType();
            ItemsExportFileType = exportFileTypes;
            // The selection is set before the items are appended, and LoadSettings later replaces
            // it with the saved value.
            SelectedExportFileType = ViewModelEnum.ExportFileType.ExAutoCAD;
            exportFileTypes.Append(Properties.Resources.ExportFileTypeDWG, ViewModelEnum.ExportFileType.ExAutoCAD);
            exportFileTypes.Append(Properties.Resources.ExportFileTypeDGN, ViewModelEnum.ExportFileType.ExDgn);

            ItemsSourceXrefOption xrefOptions = new ItemsSourceXrefOption();
            ItemsXrefOption = xrefOptions;
            SelectedXrefOption = ViewModelEnum.XREFOption.Bind;
            xrefOptions.Append(Properties.Resources.XrefOptionIgnore, ViewModelEnum.XREFOption.Ignore);
            xrefOptions.Append(Properties.Resources.XrefOptionBind, ViewModelEnum.XREFOption.Bind);
            xrefOptions.Append(Properties.Resources.XrefOptionBindAndExplode, ViewModelEnum.XREFOption.BindExplode);
            xrefOptions.Append(Properties.Resources.XrefOptionBindAndInsert, ViewModelEnum.XREFOption.BindInsert);
            xrefOptions.Append(Properties.Resources.XrefOptionBindInsertAndExplode, ViewModelEnum.XREFOption.BindInsertExplode);
            xrefOptions.Append(Properties.Resources.XrefOptionDetach, ViewModelEnum.XREFOption.Detach);

            LoadSettings();
            // Reset links the shared progress model to this instance and clears its cancel flag;
            // through that link it also sets CanceledByUser here to false.
            PregressInfo.Reset(this);
        }

        // public properties
        // 进度条信息
        public static ProgressViewModel PregressInfo
        {
            get { return _pregressInfo; }
            set { _pregressInfo = value; }
        }

        // 操作相关
        public bool CanceledByUser 
        { 
            get { return _canceledByUser; } 
            // ProgressViewModel.CanceledByUser writes into this property, so a cancel in the
            // progress window shows up here; notification fires only on a real change.
            set
            {
                if (_canceledByUser != value)
                {
                    _canceledByUser = value;
                    NotifyPropertyChanged("CanceledByUser");
                }
            }
        }

        public ExportLayoutsViewModel ExportLayoutsRawData
        {
            get { return _exportLayoutsRawData; }
            set 
            {
                if (_exportLayoutsRawData != value)
                {
                    _exportLayoutsRawData = value;

                    // Rebuilding here keeps the bound tree in step with the raw data; a null value
                    // gives an empty bound list rather than null.
                    GetExportLayoutsForBind();

                    // Only ExportLayoutsForBind is announced, since the tree binds to the copy and
                    // not to the raw data.
                    NotifyPropertyChanged("ExportLayoutsForBind");
                }
            }
        }

        public ExportLayoutsViewModel ExportLayoutsForBind
        {
            get { return _exportLayoutsForBind; }
            set
            {
                if (_exportLayoutsForBind != value)
                {
                    _exportLayoutsForBind = value;

                    NotifyPropertyChanged("ExportLayoutsForBind");
                }
            }
        }
        
        // tree相关
        public bool ExpandAllLayouts
        {
            get { return _expandAllLayouts; }
            set
            {
                if (value != _expandAllLayouts)
                {
                    _expandAllLayouts = value;
                    NotifyPropertyChanged("ExpandAllLayouts");
                }
            }
        }

        /// <summary>
        /// This flag is independent of ExpandAllLayouts; setting one does not reset the other.
        /// </summary>
        public bool CollapseAllLayouts
        {
            get { return _CollapseAllLayouts; }
            set
            {
                if (value != _CollapseAllLayouts)
                {
                    _CollapseAllLayouts = value;
                    NotifyPropertyChanged("CollapseAllLayouts");
                }
            }
        }

        /// <summary>
        /// 全部选择或全部清除图纸列表中的父节点
        /// </summary>
        /// <param name="isSelected">true为全部选择，false为全部清除</param>
        public void SelectOrClearAll(bool isSelected)
        {
            // Returns quietly while no tree has been built. Only the top-level items are set here,
            // and their children are not visited.
            if (ExportLayoutsForBind == null)
            {
                return;
            }

            foreach (ExportTreeViewItem layout in ExportLayoutsForBind.ExportLayouts)
            {
                layout.IsChecked = isSelected;
            }
        }

        // 导出相关
        private ViewModelEnum.ExportFileType _selectedExportFileType; // 导出文件类型
        public ViewModelEnum.ExportFileType SelectedExportFileType
        {
            get { return _selectedExportFileType; }
            set 
            {
                if (value != _selectedExportFileType)
                {
                    _selectedExportFileType = value;
                    NotifyPropertyChanged("SelectedExportFileType");
                }
            }
        }

        /// <summary>
        /// 导出文件类型的下拉列表，包含两个选项。
        /// </summary>
        public ItemsSourceExportFileType ItemsExportFileType { get; set; }

        private ViewModelEnum.XREFOption _selectedXrefOption = ViewModelEnum.XREFOption.Bind; // 外部引用的处理方式
        public ViewModelEnum.XREFOption SelectedXrefOption
        {
            get { return _selectedXrefOption; }
            set
            {
                if (value != _selectedXrefOption)
                {
                    _selectedXrefOption = value;
                    NotifyPropertyChanged("SelectedXrefOption");
                }
            }
        }

        /// <summary>
        /// 外部引用的处理方式
        /// </summary>
        public ItemsSourceXrefOption ItemsXrefOption { get; set; }

        /// <summary>
        /// The three commands are assigned from outside; this class only stores them and raises a
        /// change on every assignment, even when the command is the same.
        /// </summary>
        public ICommand ExportCommand
        {
            get { return _exportCommmand; }
            set
            {
                _exportCommmand = value;
                NotifyPropertyChanged("ExportCommand");
            }
        }
        private ICommand _exportCommmand;

        public ICommand HelpCommand
        {
            get { return _helpCommand; }
            set
            {
                _helpCommand = value;
                NotifyPropertyChanged("HelpCommand");
            }
        }
        private ICommand _helpCommand;

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                _closeCommand = value;
                NotifyPropertyChanged("CloseCommand");
            }
        }
        private ICommand _closeCommand;

        private bool? _useDrawingsInFolder = null; // 标记选项（使用文件夹中的图纸），并产生相应操作

        /// <summary>
        /// 设置是否使用文件夹中的图纸的属性。
        /// Null: 未初始化。
        /// true: “使用文件夹中的图纸”选项已经选中。
        /// false: 当前文档中的数据。
        /// </summary>
        public bool UseDrawingsInFolder
        {
            get
            {
                // An unset flag reads as false.
                return _useDrawingsInFolder.GetValueOrDefault() && _useDrawingsInFolder != null;
            }
            set
            {
                // The null test makes the first assignment always store its value and notify, even
                // when the value is false. BuildLayouts can then see the flag as initialized.
                if (_useDrawingsInFolder.GetValueOrDefault() != value || _useDrawingsInFolder == null)
                {
                    _useDrawingsInFolder = value;
                    NotifyPropertyChanged("UseDrawingsInFolder");
                    BuildLayouts();
                }
            }
        }

        private bool? _includeSubFolders = null; // 是否遍历子文件夹中的数据
        public bool IncludeSubFolders
        {
            // Follows the same first-assignment rule as UseDrawingsInFolder, including the call to
            // BuildLayouts.
            get { return _includeSubFolders.GetValueOrDefault() && _includeSubFolders != null; }
            set
            {
                if (_includeSubFolders.GetValueOrDefault() != value || _includeSubFolders == null)
                {
                    _includeSubFolders = value;
                    NotifyPropertyChanged("IncludeSubFolders");
                    BuildLayouts();
                }
            }
        }

        private bool? _includeSheets = null; // 是否包含子图
        public bool IncludeSheets
        {
            get { return _includeSheets.GetValueOrDefault() && _includeSheets != null; }
            set
            {
                // isChangeValue is taken before the assignment, so it is false on the first
                // assignment from LoadSettings and true afterwards. Only later changes rebuild the
                // bound copy. No reload through BuildLayouts is needed, because sheets are
                // filtered when GetExportLayoutsForBind copies the raw data.
                bool isChangeValue = _includeSheets != null;
                if (_includeSheets.GetValueOrDefault() != value || _includeSheets == null)
                {
                    _includeSheets = value;
                    NotifyPropertyChanged("IncludeSheets");
                    if (isChangeValue) // 当通过界面操作改变该值时，需要重新通知数据绑定，否则在默认值改变时（首次加载dwg文件）不需要执行。
                        NotifyExportLayoutsForBindChanged();
                }
            }
        }

        /// <summary>
        /// Rebuilds the bound copy from the raw data already held, without scanning drawings again,
        /// and announces it.
        /// </summary>
        public void NotifyExportLayoutsForBindChanged()
        {
            GetExportLayoutsForBind();
            NotifyPropertyChanged("ExportLayoutsForBind");
        }

        private string _sourceFolder = string.Empty; // 源文件夹，默认为空
        public string SourceFolder
        {
            get
            {
                return _sourceFolder;
            }
            set
            {
                // The input is normalized first and then accepted only if it differs and the
                // directory exists. A missing folder is ignored without a message and the old
                // value stays; for example, "D:\Plans\\" is stored as "D:\Plans".
                string tmpSourceFolder = HandleInputFolderName(value);
                if (_sourceFolder != tmpSourceFolder && Directory.Exists(tmpSourceFolder))
                {
                    _sourceFolder = tmpSourceFolder;
                    NotifyPropertyChanged("SourceFolder");
                    BuildLayouts();
                }
            }
        }

        /// <summary>
        /// 对输入的文件夹向后处理
        /// </summary>
        private static string HandleInputFolderName(string value)
        {
            // A null value throws at Trim. All trailing backslashes are removed, so "D:\a\\"
            // becomes "D:\a". A bare drive such as "C:\" becomes "C:" and then gets its slash back
            // as "C:\", because "C:" alone would mean the drive's current directory.
            string folder = value;

            folder = folder.Trim();
            while (folder.EndsWith(@"\"))
            {
                folder = folder.Substring(0, folder.Length - 1);
            }

            // 用户仅输入某一个文件夹的盘符的情形：c:
            if (folder.Length == 2 && folder.EndsWith(":"))
            {
                folder += @"\";
            }
            return folder;
        }

        private string _destinationFolder = string.Empty;
        public string DestinationFolder
        {
            get
            {
                return _destinationFolder;
            }
            set
            {
                // A changed value must look like a drive path (it contains ':') or a UNC path (it
                // starts with \\), and it must be creatable and writable. If it fails the create
                // or write check, a Windows Forms warning is shown and the old value stays. A
                // value that fails the path-shape test is dropped without any message.
                string tmpDestinationFolder = HandleInputFolderName(value);

                if (_destinationFolder != tmpDestinationFolder)
                {
                    if ((tmpDestinationFolder.Contains(":")) || 
                        (tmpDestinationFolder.StartsWith(@"\\")))
                    {
                        bool canUseFolder = Utils.CreateFolderIfNotExists(tmpDestinationFolder);
                        if (canUseFolder)
                        {
                            canUseFolder = Utils.HasWriteAccessToFolder(tmpDestinationFolder);
                        }
                        if (!canUseFolder)
                        {
                            // 不能通过TaskDialog支持，因为影响到Cancel后关闭窗口，并且本来就是System.Windows.Form的。
                            System.Windows.Forms.MessageBox.Show(
                                Properties.Resources.TaskDialogDestinationFolderContentText,
                                Properties.Resources.TaskDialogDestinationFolderCaption, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                        }
                        else
                        {
                            _destinationFolder = tmpDestinationFolder;
                            NotifyPropertyChanged("DestinationFolder");
                        }
                    }
                }
                // This runs even when the new value was rejected or unchanged. While nothing is
                // stored, the destination falls back to SourceFolder, which may itself be empty.
                if (string.IsNullOrEmpty(_destinationFolder)) // 如果为空则使用源文件夹，这完全是为了配合界面操作
                {
                    _destinationFolder = SourceFolder;
                    NotifyPropertyChanged("DestinationFolder");
                }
            }
        }

        private string _fileNamePrefix = string.Empty; // 导出文件的前缀，默认为空
        public string FileNamePrefix
        {
            get
            {
                return _fileNamePrefix;
            }
            set
            {
                if (_fileNamePrefix != value)
                {
                    _fileNamePrefix = value;
                    NotifyPropertyChanged("FileNamePrefix");
                }
            }
        }

        private string _fileNameSuffix = string.Empty; // 导出文件的后缀，默认为空
        public string FileNameSuffix
        {
            get
            {
                return _fileNameSuffix;
            }
            set
            {
                if (_fileNameSuffix != value)
                {
                    _fileNameSuffix = value;
                    NotifyPropertyChanged("FileNameSuffix");
                }
            }
        }

        // methods

        /// <summary>
        /// 获取某DWG文件的目标DWG文件名
        /// </summary>
        /// <param name="layoutName">已经经ResovleName过了</param>
        public string GetDetinationDwgFileName(string curDocFileName, string layoutName)
        {
            // For a DWG export the result is the final path, keeping the source file's own
            // extension. For a DGN export the DWG is only an intermediate, so a temporary name
            // from Utils is returned and layoutName is unused.
            if (SelectedExportFileType == ViewModelEnum.ExportFileType.ExAutoCAD)
            {
                return GetDetinationFileName(curDocFileName, layoutName, Path.GetExtension(curDocFileName));
            }
            else
            {
                return Utils.GetNotExistingTempDwgFile(curDocFileName);
            }
        }

        /// <summary>
        /// 获取某DGN文件的目标DGN文件名
        /// </summary>
        /// <param name="layoutName">已经经ResovleName过了</param>
        public string GetDetinationDgnFileName(string curDocFileName, string layoutName)
        {
            return GetDetinationFileName(curDocFileName, layoutName, ".dgn");
        }

        /// <summary>
        /// Example: prefix "P_", suffix "_S", file "C:\src\sub\Road.dwg", layout "L1", destination
        /// "D:\out", source folder "C:\src", extension ".dwg". Folder mode gives
        /// "D:\out\sub\P_Road-L1_S.dwg", and current-document mode gives "D:\out\P_Road-L1_S.dwg".
        /// </summary>
        private string GetDetinationFileName(string curDocFileName, string layoutName, string fileExtension)
        {
            const string layoutSeparator = "-";

            string drawingName = Path.GetFileNameWithoutExtension(curDocFileName);
            string normalExportFileName = FileNamePrefix + drawingName + layoutSeparator + layoutName + FileNameSuffix + fileExtension;
            string directoryName = Path.GetDirectoryName(curDocFileName);

            string tmpDestination = DestinationFolder;
            // An empty destination falls back to the saved SourceFolder setting, not to the
            // current SourceFolder property.
            if (string.IsNullOrEmpty(tmpDestination))
            {
                tmpDestination = Properties.Settings.Default.SourceFolder;
            }
            // Trailing backslashes are stripped so the joins below add exactly one separator;
            // "C:\" becomes "C:" and then "C:\name".
            while (tmpDestination.EndsWith(@"\"))
            {
                tmpDestination = tmpDestination.Substring(0, tmpDestination.Length - 1);
            }

            if (UseDrawingsInFolder)
            {
                // GetSubFolderString throws unless the file's directory lies under SourceFolder.
                // The mirrored part it returns is lowercased.
                string folder = GetSubFolderString(SourceFolder, directoryName);
                string retString = tmpDestination + folder;
                if (!retString.EndsWith(@"\"))
                {
                    retString = retString + @"\";
                }
                retString = retString + normalExportFileName;
                return retString;
            }
            else
            {
                return tmpDestination + @"\" + normalExportFileName;
            }
        }

        /// <summary>
        /// 从sourceFolder和dirName得到两者的差别，得到剩余的部分
        /// </summary>
        private static string GetSubFolderString(string sourceFolder, string dirName)
        {
            // Both paths are lowercased, so the match ignores case and the remainder comes back
            // lowercase with a leading backslash; for example, "C:\Src" and "C:\Src\A\B" give
            // "\a\b". Equal paths give an empty string, and a dirName that does not start with
            // sourceFolder throws.
            sourceFolder = sourceFolder.ToLower().Trim();
            dirName = dirName.ToLower().Trim();
            while (sourceFolder.EndsWith(@"\"))
            {
                sourceFolder = sourceFolder.Substring(0, sourceFolder.Length - 1);
            }

            if (dirName.StartsWith(sourceFolder))
            {
                if (dirName == sourceFolder)
                {
                    return string.Empty;
                }
                else
                {
                    return dirName.Substring(sourceFolder.Length);
                }
            }
            else
            {
                throw new System.Exception("Error parameters in the GetSubFolderString method");
            }
        }

        /// <summary>
        /// 进入Dialog时或图纸选项发生变化时调用，执行一次重新构建图纸列表（树）的操作
        /// </summary>
        internal void BuildLayouts()
        {
            // Returns without building until the main window and its DataContext exist and all
            // three nullable flags have been assigned once. LoadSettings assigns IncludeSubFolders
            // last of the three, so that assignment starts the first real build.
            if (ExtensionApplication.mainWind == null || ExtensionApplication.mainWind.DataContext == null
                || !_useDrawingsInFolder.HasValue || !_includeSubFolders.HasValue || !_includeSheets.HasValue)
                return;
            
            if (!UseDrawingsInFolder) // 使用当前文档
            {
                ExportLayoutsRawData = Utils.GetCurDocLayouts(this, true);
            }
            else // 使用文件夹中的图纸
            {
                BuildLayoutsTreeBySourceFolder();
            }
        }

        /// <summary>
        /// 使用“_sourceFolder”构建ExportLayoutsRawData，包括遍历文件夹、图纸等。
        /// 注意：
        /// 如果发生文件转化失败的情形，则不显示，如果某文件转化失败，则直接不用该文件进行构建。
        /// 如果某文件正在被打开，也会发生转化失败的情形，需要避免该情形。（对不正在被打开的文件不处理也不报告，正在打开的文件产生多个实例）
        /// </summary>
        private void BuildLayoutsTreeBySourceFolder()
        {
            // Clearing the raw data first empties the bound tree, so a failed, cancelled or empty
            // scan leaves no stale layouts. When Utils reports an empty or read-only folder, the
            // window's source-folder handler is called and nothing is assigned.
            ExportLayoutsRawData = null;
            bool emptyOrReadOnly = false;
            ExportLayoutsViewModel retViewModel = Utils.GetFolderLayouts(this, _sourceFolder, IncludeSubFolders, true, ref emptyOrReadOnly);
            if (emptyOrReadOnly && ExtensionApplication.mainWind != null)
            {
                ExtensionApplication.mainWind.ClickSelectSourceFolder(); // 发送MessageBox
                return;
            }
            if (retViewModel != null)
            {
                // When this static Utils flag is set, the scan result is thrown away and the tree
                // stays empty.
                if (!Utils._sourceFolderReadOnly_CancelExport)
                {
                    ExportLayoutsRawData = retViewModel;
                }
                else
                {
                    ExportLayoutsRawData = null;
                }
            }
        }

        /// <summary>
        /// 得到ExportLayoutsForBind，该变量主要用于Data Binding，主要从ExportLayouts写出。
        /// </summary>
        private void GetExportLayoutsForBind()
        {
            // The bound list is always replaced with a new list, even when there is no raw data,
            // so bindings never see null. The field is written directly, so callers raise the
            // ExportLayoutsForBind notification themselves.
            _exportLayoutsForBind = new ExportLayoutsViewModel();
            _exportLayoutsForBind.ExportLayouts = new List<ExportTreeViewItem>();
            _exportLayoutsForBind.ExportLayouts.Clear();

            if (ExportLayoutsRawData == null || ExportLayoutsRawData.ExportLayouts == null)
            {
                return;
            }

            foreach (ExportTreeViewItem curExportLayout in ExportLayoutsRawData.ExportLayouts)
            {
                // Each top-level item is copied with the current IncludeSheets value.
                // SetParentForChildren then links the copied children back to that copy.
                ExportTreeViewItem appendingExportLayout =new ExportTreeViewItem(curExportLayout, IncludeSheets);
                appendingExportLayout.SetParentForChildren();
                _exportLayoutsForBind.ExportLayouts.Add(appendingExportLayout);
            }
        }

        public string GetLayoutName(string originalLayoutName)
        {
            return originalLayoutName;
        }

        /// <summary>
        /// 加载配置信息。
        /// </summary>
        public void LoadSettings()
        {
            // Every value goes through its property setter, so each setter's checks and side
            // effects apply. A saved source folder that no longer exists is ignored, a bad
            // destination can show a warning, and the flag setters call BuildLayouts.
            Properties.Settings settingsInstance = Properties.Settings.Default;
            SelectedExportFileType = (ViewModelEnum.ExportFileType)(settingsInstance.ExportFileTypeEnum);
            SelectedXrefOption = (ViewModelEnum.XREFOption)(settingsInstance.XrefOptionEnum);
            SourceFolder = settingsInstance.SourceFolder;
            DestinationFolder = settingsInstance.DestinationFolder;
            UseDrawingsInFolder = settingsInstance.UseDrawingsInFolder;

            // When the current document is the source, the source folder comes from the open
            // drawing instead of the saved one. The destination follows it only if no destination
            // was saved.
            if (!settingsInstance.UseDrawingsInFolder)
            {
                if (AcApi.CurDatabase != null)
                {
                    // Any exception while reading the database file names is swallowed, and the
                    // saved folders stay in place.
                    try
                    {
                        string fileName = AcApi.CurDatabase.Filename;
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            string fileDir = Path.GetDirectoryName(fileName);
                            if (Path.GetExtension(AcApi.CurDatabase.Filename) != ".dwg") // 没有打开dwg文件，可能只是打开了dst文件等，并未打开dwg
                            {
                                fileDir = Path.GetDirectoryName(AcApi.CurDatabase.OriginalFileName);
                            }
                            SourceFolder = fileDir;
                            if (string.IsNullOrEmpty(settingsInstance.DestinationFolder))
                            {
                                DestinationFolder = SourceFolder;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                
            }
            
            // IncludeSheets comes before IncludeSubFolders, because its first assignment only
            // records the value. IncludeSubFolders is the last nullable flag set, so BuildLayouts
            // runs with every option known.
            IncludeSheets = settingsInstance.IncludeSheets;
            IncludeSubFolders = settingsInstance.IncludeSubFolders;
            FileNamePrefix = settingsInstance.FileNamePrefix;
            FileNameSuffix = settingsInstance.FileNameSuffix;
        }

        /// <summary>
        /// 保存配置信息。
        /// </summary>
        public void SaveSettings()
        {
            // Writes each option back and calls Save so the values are reused next time. Flags
            // that were never set are stored as false.
            Properties.Settings settingsInstance = Autodesk.Civil.AeccExportToDwgDgn.Properties.Settings.Default;
            settingsInstance.ExportFileTypeEnum = (int)SelectedExportFileType;
            settingsInstance.XrefOptionEnum = (int) SelectedXrefOption;
            settingsInstance.UseDrawingsInFolder = UseDrawingsInFolder;
            settingsInstance.IncludeSubFolders = IncludeSubFolders;
            settingsInstance.IncludeSheets = IncludeSheets;
            settingsInstance.SourceFolder = SourceFolder;
            settingsInstance.DestinationFolder = DestinationFolder;
            settingsInstance.FileNamePrefix = FileNamePrefix;
            settingsInstance.FileNameSuffix = FileNameSuffix;
            settingsInstance.Save();
        }

        /// <summary>
        /// 获得最终需要输出的个数，处理父节点全部选择和子节点全部未选择的情形。
        /// </summary>
        public int GetTotalOutputFileNum()
        {
            // Counts checked children under parents that are checked or indeterminate (null), and
            // skips unchecked parents. It then subtracts one for each resolved name in
            // Utils.OriginalNameResolvedName_Map that is empty. For example, A checked with 3
            // children checked, B indeterminate with 1 of 2 checked, and one empty resolved name
            // gives 3 + 1 - 1 = 3. It throws if ExportLayoutsForBind is null.
            List<ExportTreeViewItem> layouts = ExportLayoutsForBind.ExportLayouts;
            int totalNum = 0;

            foreach (ExportTreeViewItem layout in layouts) // 父节点   
            {
                if (layout.IsChecked == true || layout.IsChecked == null) // 对于父节点全部选择或半选的情形
                {
                    foreach (ExportTreeViewItem layoutItem in layout.Children) // 子节点
                    {
                        if (layoutItem.IsChecked == true) // 子节点中被选择的
                        {
                            totalNum++;
                        }
                    }
                }
            }

            foreach (string item in Utils.OriginalNameResolvedName_Map.Values)
            {
                if (item == "")
                {
                    totalNum--;
                }
            }

            return totalNum;
        }
    }

    /// <summary>
    /// Holds progress state for the export window. Reset ties it to an ExportViewModel, so a cancel
    /// flag set here is copied to that view model.
    /// </summary>
    public class ProgressViewModel : ViewModelBase
    {
        private ExportViewModel _notifyExportViewModel;
        public void Reset(ExportViewModel exVM)
        {
            _notifyExportViewModel = exVM;
            CanceledByUser = false;
        }

        public ExportViewModel NotifyExportViewModel
        {
            get
            {
                return _notifyExportViewModel;
            }
            set 
            {
                _notifyExportViewModel = value;
            }
        }

        #region PropertyName
        public string Info1 
        {
            get { return _info1; }
            set
            {
                _info1 = value;
                NotifyPropertyChanged("Info1");
            }
        }

        public string Info2 
        {
            get { return _info2; }
            set
            {
                _info2 = value;
                NotifyPropertyChanged("Info2");
            }
        }

        public string Info3
        {
            get { return _info3; }
            set
            {
                _info3 = value;
                NotifyPropertyChanged("Info3");
            }
        }
        private bool _canceledByUser;
        public bool CanceledByUser
        {
            get { return _canceledByUser; }
            set
            {
                if (_canceledByUser != value)
                {
                    _canceledByUser = value;
                    NotifyPropertyChanged("CanceledByUser");
                }

                // The owner is updated on every assignment, even when this flag did not change,
                // which keeps the two flags in step.
                if (NotifyExportViewModel != null)
                {
                    NotifyExportViewModel.CanceledByUser = value;
                }
            }
        }

        private double _progressValue;
        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                NotifyPropertyChanged("ProgressValue");
            }
        }

        private bool _okButtonIsEnabled;
        public bool OKButtonIsEnabled
        {
            get { return _okButtonIsEnabled; }
            set
            {
                _okButtonIsEnabled = value;
                NotifyPropertyChanged("OKButtonIsEnabled");
            }
        }

        private bool _cancelButtonIsEnabled = true;
        public bool CancelButtonIsEnabled
        {
            get { return _cancelButtonIsEnabled; }
            set
            {
                _cancelButtonIsEnabled = value;
                NotifyPropertyChanged("CancelButtonIsEnabled");
            }
        }

        private bool _errorInfoIsVisible;
        public bool ErrorInfoIsVisible
        {
            get { return _errorInfoIsVisible; }
            set
            {
                _errorInfoIsVisible = value;
                NotifyPropertyChanged("ErrorInfoIsVisible");
            }
        }
        #endregion // PropertyName

        /// <summary>
        /// No property has this name. NotifyCloseProgressWindow raises a change under it, so a
        /// listener watching for the name can react.
        /// </summary>
        public static readonly string CloseProgressWindowPropertyName = "CloseProgressWindow";

        public ProgressViewModel()
        {
        }
        public void NotifyCloseProgressWindow()
        {
            NotifyPropertyChanged(CloseProgressWindowPropertyName);
        }

        /// <summary>
        /// Static, so failures build up across instances until ClearFailedFileList runs. The getter
        /// returns a copy and the setter ignores assignments, so the list changes only through
        /// AddFailedFile and ClearFailedFileList.
        /// </summary>
        private static List<string> _exportFailedFileList = new List<string>();
        public List<string> ExportFailedFileList
        {
            get
            {
                List<string> failedFiles = new List<string>();
                failedFiles.AddRange(_exportFailedFileList);
                return failedFiles;
            }
            set { }
        }

        /// <summary>
        /// 清除导出失败的文件，每次导出时都需要执行这一步
        /// </summary>
        public void ClearFailedFileList()
        {
            _exportFailedFileList.Clear();
            NotifyPropertyChanged("ExportFailedFileList");
        }

        /// <summary>
        /// 添加导出失败的文件
        /// </summary>
        public void AddFailedFile(string failedFile)
        {
            _exportFailedFileList.Add(failedFile);
            NotifyPropertyChanged("ExportFailedFileList");
        }

        internal int ExportFailedFileListCount
        {
            get
            {
                return _exportFailedFileList.Count;
            }
        }
        #region Private Variables
        /// <summary>
        /// Info1 starts as the ProgressingFileInfo resource formatted with an empty file name.
        /// </summary>
        private string _info1 = string.Format(Properties.Resources.ProgressingFileInfo, string.Empty);
        private string _info2 = string.Empty;
        private string _info3 = string.Empty;
        #endregion // Private Variables
    }
}
