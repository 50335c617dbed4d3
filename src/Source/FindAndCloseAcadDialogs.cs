using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Autodesk.Civil.AeccExportToDwgDgn.Source
{
    /// <summary>
    /// While an export runs, closes the modal pop-ups of the host (standard dialog windows of
    /// this process) that would stop the batch, checking twice a second. Where the platform calls
    /// are missing it stops and does nothing.
    /// </summary>
    internal static class FindAndCloseAcadDialogs
    {
        private const string DialogClassName = "#32770";
        private const uint WM_CLOSE = 0x0010;
        private const int IntervalMilliseconds = 500;
        private static Timer _timer;

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        internal static void Start()
        {
            Stop();
            _timer = new Timer(CloseDialogs, null, IntervalMilliseconds, IntervalMilliseconds);
        }

        internal static void Stop()
        {
            Timer timer = _timer;
            _timer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        private static void CloseDialogs(object state)
        {
            try
            {
                uint currentProcess = (uint)Process.GetCurrentProcess().Id;
                EnumWindows((hWnd, lParam) =>
                {
                    uint process;
                    GetWindowThreadProcessId(hWnd, out process);
                    StringBuilder className = new StringBuilder(256);
                    if (process == currentProcess && IsWindowVisible(hWnd)
                        && GetClassName(hWnd, className, className.Capacity) > 0 && className.ToString() == DialogClassName)
                    {
                        PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    }
                    return true;
                }, IntPtr.Zero);
            }
            catch (System.Exception)
            {
                Stop();
            }
        }
    }
}
