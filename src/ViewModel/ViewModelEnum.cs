/*
 * Nested enums shared by the export view models: DGN conversion units and version, DWG output
 * versions, color-book remapping, the export file type and the xref handling option. The outer
 * ViewModelEnum is a ViewModelBase with an empty constructor and acts as the containing type, so
 * code names them as ViewModelEnum.ExportFileType and so on. ExportFileType and XREFOption values
 * are saved to settings as int and cast back by ExportViewModel, so changing their numbers changes
 * how saved choices load.
 */
namespace Autodesk.Civil.AeccExportToDwgDgn.ViewModel
{
    using MessageBox = System.Windows.MessageBox;

    public class ViewModelEnum : ViewModelBase
    {
        public ViewModelEnum()
        {

        }

        #region DgnConversionUnits Enum
        public enum DgnConversionUnits
        {
            Master, // master units of current model
            Sub    // sub units of current model
        }

        public enum DgnVersion
        {
            V7,
            V8
        }
        #endregion // DgnConversionUnits Enum



        #region DwgVersion Enum
        public enum DwgVersion
        {
            Current = 0,
            AutoCAD2013 = 11,
            AutoCAD2010 = 1,
            AutoCAD2007 = 2,
            AutoCAD2004 = 3,
            AutoCAD2000 = 4,
        }
        #endregion // DwgVersion Enum



        #region AcadColorBookRemapOption Enum
        public enum AcadColorBookRemapOption
        {
            UseAcadColorBookColor = 0,
            UseRgbColor = 1,
            UseAcadColorIndex = 2
        }
        #endregion // AcadColorBookRemapOption Enum

        #region ExportFileType
        /// <summary>
        /// 导出文件格式，包括"Export to Autocad Drawing Format (*.dwg)"和"Export to MicroStation Drawing Format (*.dgn)"。
        /// 该定义会配置在下拉列表框等与测试有关的ItemSource，因而可能调整顺序及修改说明文字。
        /// </summary>
        public enum ExportFileType
        { 
            /// <summary>
            /// ExAutoCAD is 0, the default of an unset field, and the visibility converters compare
            /// these values as ints.
            /// </summary>
            ExAutoCAD,
            ExDgn
        };
        #endregion

        #region XREFOption Enum
        public enum XREFOption
        {
            Ignore = 0,
            Detach = 1,
            Bind = 2,
            BindInsert = 3,
            BindExplode = 4,
            BindInsertExplode = 5,
            UseAecOption = 1000, // config options
        }
        #endregion // XREFOption Enum
    }
}
