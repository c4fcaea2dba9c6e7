/*
 * Saves and restores a window's position and show state through the Win32 GetWindowPlacement and
 * SetWindowPlacement calls. The three structs repeat the native layouts field for field in
 * sequential order so they marshal directly. GetPlacement fills one from a window handle, and
 * SetPlacement writes one back after setting its size field, clearing its flags and turning a
 * minimized state into a normal one.
 */
using System;
using System.Runtime.InteropServices;

namespace talnelor.Helpers {
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT {
        public RECT(int left, int top, int right, int bottom) {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT {
        public int X;
        public int Y;
    }

    /// <summary>
    /// The Win32 window placement; all zero when no placement was saved.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    public static class WindowPlacement {
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);
        public static void SetPlacement(IntPtr windowHandle, WINDOWPLACEMENT placement) {
            // Win32 requires length to hold the structure's size before SetWindowPlacement reads
            // it.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags = 0;
            // A saved minimized state is restored as normal: showCmd 2 becomes 1, while any other
            // value, such as 3, passes through unchanged.
            placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
            SetWindowPlacement(windowHandle, ref placement);
        }

        public static WINDOWPLACEMENT GetPlacement(IntPtr windowHandle) {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            GetWindowPlacement(windowHandle, out placement);
            return placement;
        }
    }
}
