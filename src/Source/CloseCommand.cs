using System;
using System.Windows.Input;
using Autodesk.Civil.AeccExportToDwgDgn.ViewModel;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source
{
    /// <summary>
    /// The clean-up when the export window closes: stops what is left of an export, closes the
    /// drawings it opened and deletes its temp drawings. The command is always enabled.
    /// </summary>
    public class CloseCommand : ICommand
    {
        private readonly ExportViewModel _viewModel;

        public CloseCommand(ExportViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _viewModel.CanceledByUser = true;
            Utils.CloseDocumentsByFileNames(ExportViewModel.DocsShouldBeClosed);
            Utils.DeleteTempDwgFiles();
        }
    }
}
