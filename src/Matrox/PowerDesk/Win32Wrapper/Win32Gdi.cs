using System;
using System.Runtime.InteropServices;

namespace Matrox.PowerDesk.Win32Wrapper
{
    /// <summary>
    /// Contains wrappers to Win32 API calls pertaining to gdi operations.
    /// </summary>
    public class Win32Gdi
    {
        /// <summary>
        /// Raster-operation codes for the rop argument of BitBlt and PatBlt. PatBlt accepts only
        /// those without a source: PATCOPY, PATINVERT, DSTINVERT, BLACKNESS and WHITENESS.
        /// </summary>
        public class ROP_FLAGS
        {
            public const int SRCCOPY = 0x00CC0020;	/* dest = source                   */
            public const int SRCPAINT = 0x00EE0086;	/* dest = source OR dest           */
            public const int SRCAND = 0x008800C6;	/* dest = source AND dest          */
            public const int SRCINVERT = 0x00660046;	/* dest = source XOR dest          */
            public const int SRCERASE = 0x00440328;	/* dest = source AND (NOT dest )   */
            public const int NOTSRCCOPY = 0x00330008;	/* dest = (NOT source)             */
            public const int NOTSRCERASE = 0x001100A6;	/* dest = (NOT src) AND (NOT dest) */
            public const int MERGECOPY = 0x00C000CA;	/* dest = (source AND pattern)     */
            public const int MERGEPAINT = 0x00BB0226;	/* dest = (NOT source) OR dest     */
            public const int PATCOPY = 0x00F00021;	/* dest = pattern                  */
            public const int PATPAINT = 0x00FB0A09;	/* dest = DPSnoo                   */
            public const int PATINVERT = 0x005A0049;	/* dest = pattern XOR dest         */
            public const int DSTINVERT = 0x00550009;	/* dest = (NOT dest)               */
            public const int BLACKNESS = 0x00000042;	/* dest = BLACK                    */
            public const int WHITENESS = 0x00FF0062;	/* dest = WHITE                    */
        }

        public class DT_FLAGS
        {
            /// <summary>
            /// TOP and LEFT are 0, so they are the defaults and cannot be detected with &amp;.
            /// Combine the other flags with |; for example, CENTER | VCENTER | SINGLELINE = 0x25.
            /// </summary>
            public const int TOP = 0x00000000;
            public const int LEFT = 0x00000000;
            public const int CENTER = 0x00000001;
            public const int RIGHT = 0x00000002;
            public const int VCENTER = 0x00000004;
            public const int BOTTOM = 0x00000008;
            public const int WORDBREAK = 0x00000010;
            public const int SINGLELINE = 0x00000020;
            public const int EXPANDTABS = 0x00000040;
            public const int TABSTOP = 0x00000080;
            public const int NOCLIP = 0x00000100;
            public const int EXTERNALLEADING = 0x00000200;
            /// <summary>
            /// CALCRECT only measures: rcBounds receives the text extent and nothing is drawn.
            /// </summary>
            public const int CALCRECT = 0x00000400;
            public const int NOPREFIX = 0x00000800;
            public const int INTERNAL = 0x00001000;
            public const int EDITCONTROL = 0x00002000;
            public const int PATH_ELLIPSIS = 0x00004000;
            public const int END_ELLIPSIS = 0x00008000;
            public const int MODIFYSTRING = 0x00010000;
            public const int RTLREADING = 0x00020000;
            public const int WORD_ELLIPSIS = 0x00040000;
            public const int NOFULLWIDTHCHARBREAK = 0x00080000;
            public const int HIDEPREFIX = 0x00100000;
            public const int PREFIXONLY = 0x00200000;
        }
        /// <summary>
        /// Performs a bit-block transfer of the color data corresponding to a rectangle
        /// of pixels from the specified source device context into a destination device context.
        /// This function cannot flip or stretch a bitmap
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint="BitBlt")]
        public static extern bool BitBlt(IntPtr destHdc, int destX, int destY, int destWidth,
            int destHeight, IntPtr srcHdc, int srcX, int srcY, int rop);

        /// <summary>
        /// Creates a logical brush that has the pattern specified by the specified bitmap.
        /// The brush can subsequently be selected as the current brush for any device.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint="CreatePatternBrush")]
        public static extern IntPtr CreatePatternBrush(IntPtr hBitmap);

        /// <summary>
        /// Creates a logical brush that has the specified solid color. 
        /// The brush can subsequently be selected as the current brush for any device.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint="CreateSolidBrush")]
        public static extern IntPtr CreateSolidBrush(int color);

        /// <summary>
        /// Deletes a logical pen, brush, font icon bitmap, region, or palette, 
        /// freeing all system resources associated with the object.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint="DeleteObject")]
        public static extern bool DeleteObject(IntPtr obj);
        
        /// <summary>
        /// An iTextLength of -1 means the string is null-terminated and DrawText measures it
        /// itself. Returns the text height, or 0 on failure.
        /// </summary>
        [DllImport("User32.dll", EntryPoint="DrawText", CharSet=CharSet.Auto)]
        public static extern int DrawText(IntPtr hdc, string sText, 
            int iTextLength, ref Win32.RECT rcBounds, int iFormat);

        /// <summary>
        /// Each DC from GetDC must be returned through ReleaseDC with the same hwnd.
        /// GetDC(IntPtr.Zero) gives the DC for the whole screen.
        /// </summary>
        [DllImport("User32.dll", EntryPoint="GetDC")]
        public static extern IntPtr GetDC(IntPtr hwnd);

        /// <summary>
        /// Paints the specified rectangle using the brush that is currently 
        /// selected into the specified device context. The brush color and the 
        /// surface color or colors are combined by using the specified raster operation.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint="PatBlt")]
        public static extern bool PatBlt(IntPtr hdc, int xLeft, int yTop, 
            int width, int height, int rop);

        [DllImport("User32.dll", EntryPoint="ReleaseDC")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        /// <summary>
        /// iRestoreState is a number returned by SaveDC, or a negative offset such as -1 for the
        /// most recent save.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint="RestoreDC")]
        public static extern bool RestoreDC(IntPtr hdc, int iRestoreState);

        /// <summary>
        /// Returns a positive state number, or 0 on failure.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint="SaveDC")]
        public static extern int SaveDC(IntPtr hdc);

        /// <summary>
        /// Returns the previously selected object. Select it back before calling DeleteObject,
        /// because an object still selected into a DC should not be deleted.
        /// </summary>
        [DllImport("Gdi32.dll", EntryPoint="SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);
    }
}
