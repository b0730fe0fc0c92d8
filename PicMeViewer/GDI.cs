/*
 * Declares P/Invoke entry points into gdi32.dll and Msimg32.dll, plus the constants, enums and
 * struct they take, so managed code can draw on native device contexts. These methods work on raw
 * handles: a caller usually creates a memory DC with CreateCompatibleDC, selects a bitmap, brush
 * or pen into it with SelectObject, draws or blits, and then frees what it created with
 * DeleteObject and DeleteDC. The class holds no state, and each member maps directly onto one
 * native call.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;


namespace PicMeViewer
{
    public class GDI
    {     
        /// <summary>
        /// These two values go into BLENDFUNCTION: AC_SRC_OVER is the only blend operation, and
        /// AC_SRC_ALPHA, placed in AlphaFormat, makes AlphaBlend use the source bitmap's per-pixel
        /// alpha.
        /// </summary>
        public const int AC_SRC_OVER = 0x00;
        public const int AC_SRC_ALPHA = 0x01;

        /// <summary>
        /// These are the values SetStretchBltMode accepts; STRETCH_HALFTONE averages the source
        /// pixels and gives the smoothest downscaling.
        /// </summary>
        public enum StretchMode
        {
            STRETCH_ANDSCANS = 1,
            STRETCH_ORSCANS = 2,
            STRETCH_DELETESCANS = 3,
            STRETCH_HALFTONE = 4
        }

        public enum TernaryRasterOperations
        {
            SRCCOPY = 0x00CC0020, /* dest = source                   */
            SRCPAINT = 0x00EE0086, /* dest = source OR dest           */
            SRCAND = 0x008800C6, /* dest = source AND dest          */
            SRCINVERT = 0x00660046, /* dest = source XOR dest          */
            SRCERASE = 0x00440328, /* dest = source AND (NOT dest )   */
            NOTSRCCOPY = 0x00330008, /* dest = (NOT source)             */
            NOTSRCERASE = 0x001100A6, /* dest = (NOT src) AND (NOT dest) */
            MERGECOPY = 0x00C000CA, /* dest = (source AND pattern)     */
            MERGEPAINT = 0x00BB0226, /* dest = (NOT source) OR dest     */
            PATCOPY = 0x00F00021, /* dest = pattern                  */
            PATPAINT = 0x00FB0A09, /* dest = DPSnoo                   */
            PATINVERT = 0x005A0049, /* dest = pattern XOR dest         */
            DSTINVERT = 0x00550009, /* dest = (NOT dest)               */
            BLACKNESS = 0x00000042, /* dest = BLACK                    */
            WHITENESS = 0x00FF0062  /* dest = WHITE                   */
        }

        /// <summary>
        /// Scales the source rectangle into the destination rectangle, so the two sizes may differ;
        /// how pixels are dropped or merged depends on the mode last set on hdcDest.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, 
            int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, 
            int nWidthSrc, int nHeightSrc, TernaryRasterOperations dwRop);

        /// <summary>
        /// SetLastError lets a caller read the Win32 error with Marshal.GetLastWin32Error when a
        /// zero handle comes back.
        /// </summary>
        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool SetStretchBltMode(IntPtr hdc, StretchMode iStretchMode);

        [DllImport("gdi32.dll")]
        public static extern bool FillRgn(IntPtr hdc, IntPtr hrgn, IntPtr hbr);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect,int nRightRect,int nBottomRect);

        /// <summary>
        /// crColor is a Win32 COLORREF laid out as 0x00BBGGRR, which is not the ARGB order of
        /// Color.ToArgb.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateSolidBrush(uint crColor);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        /// <summary>
        /// dwRop is a plain uint here, so a TernaryRasterOperations value must be cast before it is
        /// passed.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, 
            IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        /// <summary>
        /// Copies the source region and skips every pixel that matches clr, which is also a
        /// COLORREF; it returns nonzero on success.
        /// </summary>
        [DllImport("Msimg32.dll")]
        public static extern int TransparentBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, 
            int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, uint clr);

        /// <summary>
        /// System.Drawing.Point is two sequential ints, which matches the native POINT array
        /// layout.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool Polyline(IntPtr hdc, Point[] points, int cPoints);

        [DllImport("gdi32.dll")]
        public static extern bool LineTo(IntPtr hdc, int nXEnd, int nYEnd);

        /// <summary>
        /// lpPoint receives the previous current position, and the following LineTo draws from X,Y.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool MoveToEx(IntPtr hdc, int X, int Y, ref Point lpPoint);

        public enum PenStyle
        {
            PS_SOLID = 0,
            PS_DASH,
            PS_DOT,
            PS_DASHDOT,
            PS_DASHDOTDOT,
            PS_NULL,
            PS_INSIDEFRAME
        }

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreatePen(PenStyle fnPenStyle, int nWidth, uint crColor);

        [DllImport("gdi32.dll")]
        public static extern bool Rectangle(IntPtr hdc, int nLeftRect, int nTopRect, int nRightRect, 
            int nBottomRect);

        /// <summary>
        /// Pack = 1 keeps the struct at exactly four bytes, as the native BLENDFUNCTION requires.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        /// <summary>
        /// With AC_SRC_ALPHA set, the source bitmap must hold premultiplied 32-bit pixels.
        /// </summary>
        [DllImport("Msimg32.dll")]
        public static extern bool AlphaBlend(IntPtr hdcDest, int nXOriginDest, int nYOriginDest,
            int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc,
            int nWidthSrc, int nHeightSrc, BLENDFUNCTION blendFunction);

        /// <summary>
        /// Forces batched GDI calls on this thread to run before code reads or writes bitmap memory
        /// directly.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool GdiFlush();       
    }
}
