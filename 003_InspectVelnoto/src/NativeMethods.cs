/*
 * Declares the Win32 structures and user32 signatures the view handling calls through P/Invoke.
 * RECT holds window edges and converts to a Size. TITLEBARINFO receives a window's title bar
 * rectangle and its state flags. NativeMethods covers window enumeration, lookup, placement and
 * queries. Both structs use sequential layout so their fields marshal in the order the Win32
 * definitions expect.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace InspectVelnoto
{
    // Win32 rectangle (screen pixels).
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Copies the four edges of another rectangle.
        /// </summary>
        public RECT(RECT rect)
        {
            Left = rect.Left;
            Top = rect.Top;
            Right = rect.Right;
            Bottom = rect.Bottom;
        }

        /// <summary>
        /// Explicit because the position is dropped. Example: Left 100, Right 900, Top 50, Bottom
        /// 650 gives 800 x 600.
        /// </summary>
        public static explicit operator System.Drawing.Size(RECT rect)
        {
            return new System.Drawing.Size(rect.Right - rect.Left, rect.Bottom - rect.Top);
        }
    }

    /// <summary>
    /// The Win32 contract requires cbSize to be set to the marshalled size of this struct before
    /// GetTitleBarInfo is called. rgstate receives six state values, for the title bar and its
    /// buttons.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TITLEBARINFO
    {
        public uint cbSize;
        public RECT rcTitleBar;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public int[] rgstate;
    }

    // The user32 calls ViewHandler uses to find, place and check the Tekla view windows (Windows only).
    internal static class NativeMethods
    {
        /// <summary>
        /// Win32 enumeration keeps going while the callback returns nonzero and stops when it
        /// returns zero.
        /// </summary>
        public delegate int EnumCallBackDelegate(IntPtr hwnd, int lParam);
        public delegate int EnumThreadWindowsCallback(IntPtr hwnd, int lParam);

        [DllImport("user32.dll")]
        public static extern int EnumWindows(EnumCallBackDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int EnumChildWindows(IntPtr hWndParent, EnumCallBackDelegate lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern bool EnumThreadWindows(int dwThreadId, EnumThreadWindowsCallback lpfn, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(int hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// This overload lets a message write text into a buffer the caller allocates.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(int hWnd, int msg, int wParam, StringBuilder lParam);

        /// <summary>
        /// nMaxCount should not exceed the capacity of the StringBuilder passed in.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(int hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// The rectangle is in screen coordinates and includes the window frame.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        [DllImport("user32.dll")]
        public static extern bool GetTitleBarInfo(IntPtr hwnd, ref TITLEBARINFO pti);
    }
}
