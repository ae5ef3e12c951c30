using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Valvavel.Core.Presentation.VectorGraphics.WinGdi
{
    /// <summary>
    /// gdi32 functions the text nodes use for kerning, letter spacing and glyph outlines
    /// (Windows only; where gdi32 is missing the calls throw and the text code takes its
    /// GraphicsPath.AddString way).
    /// </summary>
    public static class GdiImport
    {
        public const int GCP_USEKERNING = 0x0008;

        /// <summary>
        /// GetCharacterPlacement reads lStructSize to learn the layout, so set it to
        /// Marshal.SizeOf(typeof(GCP_RESULTS)) before each call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct GCP_RESULTS
        {
            public int lStructSize;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpOutString;
            public IntPtr lpOrder;
            /// <summary>
            /// lpDx and the other pointers must be unmanaged buffers the caller allocates, sized
            /// for at least nCount entries, and frees after the call.
            /// </summary>
            public IntPtr lpDx;
            public IntPtr lpCaretPos;
            public IntPtr lpClass;
            public IntPtr lpGlyphs;
            public int nGlyphs;
            public int nMaxFit;
        }

        /// <summary>
        /// Returns the object that was selected before; select it back before DeleteObject on the
        /// font that was put in.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// With the Unicode entry point, cbString counts characters, not bytes.
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern bool GetTextExtentPoint32(IntPtr hdc, string lpString, int cbString, out Size lpSize);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetCharacterPlacement(IntPtr hdc, string lpString, int nCount, int nMaxExtent,
            ref GCP_RESULTS lpResults, int dwFlags);

        [DllImport("gdi32.dll")]
        public static extern bool BeginPath(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern bool EndPath(IntPtr hdc);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern bool ExtTextOut(IntPtr hdc, int X, int Y, uint fuOptions, ref Rectangle lprc,
            string lpString, int cbCount, int[] lpDx);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        public static extern bool TextOut(IntPtr hdc, int nXStart, int nYStart, string lpString, int cbString);

        [DllImport("gdi32.dll")]
        public static extern int SetTextCharacterExtra(IntPtr hdc, int nCharExtra);

        /// <summary>
        /// Called with nSize 0, it returns the number of points in the path, which gives the size
        /// of the arrays for the second call.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int GetPath(IntPtr hdc, Point[] lpPoints, byte[] lpTypes, int nSize);
    }
}
