/*
 * Code-behind for a progress window whose DataContext is a ProgressViewModel. Closing the window
 * or pressing Cancel sets CanceledByUser on the model. Cancel also subscribes once to the model's
 * PropertyChanged, so the window closes itself when the model raises its close-window property
 * name. Closing removes that subscription, and Copy Info puts the failed file names on the
 * clipboard.
 */
#pragma warning disable 1591

namespace Autodesk.Civil.AeccExportToDwgDgn.View
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    
    /// <summary>
    /// ProgressWindow
    /// </summary>
    public partial class ProgressWindow : System.Windows.Window
    {
        /// <summary>
        /// Set only after CancelButton_Click subscribes to PropertyChanged; it prevents a second
        /// subscription and tells Closing whether to unsubscribe.
        /// </summary>
        private bool _addPropertyChangedEvent;

        public ProgressWindow()
        {
            this.InitializeComponent();

            this.Closing += new System.ComponentModel.CancelEventHandler(this.ProgressWindow_Closing);
        }

        private void ProgressWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Autodesk.Civil.AeccExportToDwgDgn.ViewModel.ProgressViewModel progress = this.DataContext as Autodesk.Civil.AeccExportToDwgDgn.ViewModel.ProgressViewModel;

            if (progress != null)
            {
                // Closing the window by any means counts as a user cancel.
                progress.CanceledByUser = true;
                if (this._addPropertyChangedEvent)
                {
                    // Dropping the handler stops a later close signal from reaching a window that
                    // is already closing.
                    progress.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.progress_PropertyChanged);
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Autodesk.Civil.AeccExportToDwgDgn.ViewModel.ProgressViewModel progress = this.DataContext as Autodesk.Civil.AeccExportToDwgDgn.ViewModel.ProgressViewModel;
            if (progress != null)
            {
                progress.CanceledByUser = true;
                if (!this._addPropertyChangedEvent)
                {
                    progress.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.progress_PropertyChanged);
                    this._addPropertyChangedEvent = true;
                }
            }
            this.CancelButton.IsEnabled = false;
        }

        private void progress_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Autodesk.Civil.AeccExportToDwgDgn.ViewModel.ProgressViewModel.CloseProgressWindowPropertyName)
            {
                this.CloseProgressWindow();
            }
        }

        // Thread safe close window.
        private void CloseProgressWindow()
        {
            // Close must run on the window's dispatcher thread; from another thread, Invoke
            // re-enters this method on that thread, where CheckAccess then passes.
            if (this.Dispatcher.CheckAccess())
            {
                this.Close();
            }
            else
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ProgressWindowDispatcherInvoker(this.CloseProgressWindow));
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CopyInfoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Autodesk.Civil.AeccExportToDwgDgn.ViewModel.ProgressViewModel progress = this.DataContext as Autodesk.Civil.AeccExportToDwgDgn.ViewModel.ProgressViewModel;
                if (progress == null)
                {
                    return;
                }

                string fileName = string.Empty;
                List<string> failedList = progress.ExportFailedFileList;

                int i = 0;
                foreach(string name in failedList)
                {
                    // A newline goes before every name except the first, so names A and B produce
                    // A, NewLine, B.
                    if (i++ > 0)
                    {
                        fileName += Environment.NewLine;
                    }
                    fileName += name;
                }
                // Passing true keeps the text on the clipboard after the application exits.
                Clipboard.SetDataObject(fileName, true);
            }
            catch
            {
                // Swallow any Windows exceptions.
            }
        }

        /// <summary>
        /// Parameterless delegate that lets Dispatcher.Invoke call CloseProgressWindow.
        /// </summary>
        private delegate void ProgressWindowDispatcherInvoker();
    }
}

#pragma warning restore 1591
