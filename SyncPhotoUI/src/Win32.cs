/*
 * Declares two user32 window functions and a sequential POINT layout that can be passed by
 * reference to ClientToScreen. One POINT constructor converts a WPF Point by rounding each
 * coordinate.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal static class Win32
{
    [DllImport("user32.dll")]
    internal static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

    [DllImport("user32.dll")]
    internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;

        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        public POINT(Point pt)
        {
            this.X = Convert.ToInt32(pt.X);
            this.Y = Convert.ToInt32(pt.Y);
        }
    }
}
