/*
 * Win32 imports for attaching to a process's console, releasing mouse capture and sending window
 * messages, plus StepState, which has five step states.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MHAutoPatchNet;

internal static class NativeMethods
{
    [DllImport("kernel32.dll")]
    public static extern bool AttachConsole(int dwProcessId);

    [DllImport("user32.dll")]
    public static extern bool ReleaseCapture();

    [DllImport("user32.dll")]
    public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
}

internal enum StepState
{
    Pending,
    Running,
    Done,
    Skipped,
    Failed,
}
