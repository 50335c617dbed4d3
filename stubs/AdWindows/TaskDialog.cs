// Stand-in for the CAD host's task-dialog library (AdWindows). Not the host's code: a plain
// Windows Forms dialog with the content text, one button per TaskDialogButton and an optional
// verification check box.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.Windows
{
    public class TaskDialogButton
    {
        public TaskDialogButton()
        {
        }

        public TaskDialogButton(int id, string text)
        {
            Id = id;
            Text = text;
        }

        public int Id { get; set; }
        public string Text { get; set; }
    }

    public class TaskDialog
    {
        /// <summary>Id given to the "continue" button of a dialog made by CreateFromFile.</summary>
        private const int FileDialogYesId = 1001;
        private const int FileDialogNoId = 1002;

        public TaskDialog()
        {
            Buttons = new Collection<TaskDialogButton>();
        }

        public string ContentText { get; set; }

        /// <summary>Text of the verification check box; no box is shown while it is empty.</summary>
        public string VerificationText { get; set; }

        /// <summary>
        /// Holds a Collection of TaskDialogButton. Typed IList with a setter, which the markup
        /// compiler here needs before it lets XAML fill it.
        /// </summary>
        public IList Buttons { get; set; }

        /// <summary>
        /// The host's dialog resources are not here, so the named dialog becomes a plain one with
        /// the key as its text, a Yes (continue) and a No (1002) button.
        /// </summary>
        public static TaskDialog CreateFromFile(Uri resource, string key, Dictionary<string, string> keyValues)
        {
            TaskDialog dialog = new TaskDialog();
            dialog.ContentText = key;
            dialog.Buttons.Add(new TaskDialogButton(FileDialogYesId, "Yes"));
            dialog.Buttons.Add(new TaskDialogButton(FileDialogNoId, "No"));
            return dialog;
        }

        public int Show(IntPtr owner)
        {
            bool verificationChecked;
            int radioResult;
            return Show(owner, out verificationChecked, out radioResult);
        }

        /// <summary>
        /// Returns the id of the button pressed, or 0 when the dialog is closed without one.
        /// </summary>
        public int Show(IntPtr owner, out bool verificationChecked, out int radioResult)
        {
            int result = 0;
            using (Form form = new Form())
            {
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
                panel.Controls.Add(new Label { Text = ContentText, AutoSize = true, MaximumSize = new Size(480, 0) });
                CheckBox verification = new CheckBox { Text = VerificationText, AutoSize = true };
                foreach (TaskDialogButton button in Buttons)
                {
                    Button control = new Button { Text = button.Text, AutoSize = true };
                    int id = button.Id;
                    control.Click += (sender, args) => { result = id; form.Close(); };
                    panel.Controls.Add(control);
                }
                if (!string.IsNullOrEmpty(VerificationText))
                {
                    panel.Controls.Add(verification);
                }
                form.Controls.Add(panel);
                if (owner != IntPtr.Zero)
                {
                    form.ShowDialog(new NativeOwner(owner));
                }
                else
                {
                    form.ShowDialog();
                }
                verificationChecked = verification.Checked;
            }
            radioResult = 0;
            return result;
        }

        private class NativeOwner : IWin32Window
        {
            public NativeOwner(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
