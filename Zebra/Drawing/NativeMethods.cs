using System;
using System.Runtime.InteropServices;

namespace Zebra.Drawing
{
    // global functions in Native Heap
    public class NativeHeap
    {
        /// <summary>
        /// LocalAlloc memory is outside the garbage collector. Each block must be released with
        /// LocalFree exactly once. LocalFree returns NULL on success and the same handle on
        /// failure.
        /// </summary>
        public const int LPTR = 0x0040; // (LMEM_FIXED | LMEM_ZEROINIT)

        // allocates memory from the native heap
        //      0 UINT uFlags : flags
        //      1 UINT uBytes : size of bytes to allocate
        // return value
        //      An IntPtr to the newly allocated block
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LocalAlloc(Int32 uFlags, Int32 uBytes);

        // frees the specified local memory object and invalidates its handle
        //      0 IntPtr hMem : A handle - allocated previously by calling LocalAlloc - to the local memory object to be freed
        // return value
        //      IntPtr - for success, the return value is NULL. For failure, the return value is equal to handle hMem
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr LocalFree(IntPtr hMem);
    }

    /// <summary>
    /// Focus calls act on the calling thread. SetFocus returns NULL when the window belongs to
    /// another thread's message queue.
    /// </summary>
    public class WinFocus
    {
        // gets the handle to window which has the keyboard focus
        [DllImport("coredll.dll")]
        public static extern IntPtr GetFocus();

        // sets the keyboard focus to the specified window
        //      0 IntPtr hWnd : A handle to the window that will receive the keyboard input
        // return value
        //      IntPtr : the return value is a handle to the window that previously had the keyboard focus.
        //      If the hWnd parameter is invalid or the window is not attached to the calling thread's message queue,
        //              the return value is NULL
        [DllImport("coredll.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);
    }

    // global GDI functions for drawing on a device context
    public class GdiGraphics
    {
        // gets device-specific information for the specified device
        //      0 IntPtr hdc : A handle to the device context
        //      1 CAPS nIndex : The item to be returned
        // return value
        //      Int32 : the value of the desired item
        [DllImport("coredll.dll")]
        public static extern Int32 GetDeviceCaps(IntPtr hdc, CAPS nIndex);

        // selects an object (font, bitmap ...) into the specified device context
        // return value
        //      IntPtr : the handle of the object being replaced, NULL on failure
        [DllImport("coredll.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        // deletes a font, bitmap ... and frees all system resources associated with it
        [DllImport("coredll.dll")]
        public static extern Int32 DeleteObject(IntPtr hObject);

        // draws a string at x, y using the currently selected font and text alignment
        //      5 string lpString : the text, cbCount characters of it
        // return value
        //      Int32 : nonzero on success
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 ExtTextOut(IntPtr hdc, Int32 X, Int32 Y, Int32 fuOptions, IntPtr lprc, string lpString, Int32 cbCount, IntPtr lpDx);
    }

    // global functions for printing through a printer driver
    public class WinIO
    {
        // creates a device context for a device (printer) through its driver
        //      0 string lpszDriver : the driver's dll
        //      1 string lpszDevice : the device name
        //      2 string lpszOutput : the port, as "LPT1:"
        //      3 IntPtr lpInitData : a DEVMODE, or NULL for the driver's defaults
        // return value
        //      IntPtr : the device context, NULL on failure
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        // starts a print job, returns the job identifier (greater than zero) on success
        [DllImport("coredll.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 StartDoc(IntPtr hdc, ref DOCINFO lpdi);

        [DllImport("coredll.dll")]
        public static extern Int32 StartPage(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern Int32 EndPage(IntPtr hdc);

        [DllImport("coredll.dll")]
        public static extern Int32 EndDoc(IntPtr hdc);

        // deletes the device context, returns nonzero on success
        [DllImport("coredll.dll")]
        public static extern Int32 DeleteDC(IntPtr hdc);
    }

    /// <summary>
    /// Values for the GDI SetBkMode call: with TRANSPARENT the background is left as is behind
    /// text, with OPAQUE it is filled with the background colour.
    /// </summary>
    public enum BKMODE
    {
        TRANSPARENT = 1,
        OPAQUE      = 2
    }

    /// <summary>
    /// Index values for GDI GetDeviceCaps. The PHYSICAL entries apply to printers and are given in
    /// device units, not pixels.
    /// </summary>
    public enum CAPS
    {
        HORZRES         = 8,
        VERTRES         = 10,
        LOGPIXELSY      = 90,
        PHYSICALWIDTH	= 110,		/* Physical Width in device units */
        PHYSICALHEIGHT	= 111,		/* Physical Height in device units */
        PHYSICALOFFSETX	= 112,		/* Physical Printable Area x margin */
        PHYSICALOFFSETY	= 113,		/* Physical Printable Area y margin */
    }

    // The DEVMODE structure contains information about the initialization and environment 
    // of a printer or a display device.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DEVMODE
    {
        // The device's name, 32 chars.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;

        // Specific to the version of DEVMODE
        public Int16  dmSpecVersion;

        // driver version, it is specific to the driver.
        public Int16  dmDriverVersion;

        // sizeof(DEVMODE) - need this to track extensions
        public Int16  dmSize;

        // driver extensions with size dmDriverExtra are allocated
        public Int16  dmDriverExtra;

        // Specifies which of the remaining members in this structure have been initialized.
        public Int32 dmFields;
            
        // Printer only.
        public Int16 dmOrientation;
        /// <summary>
        /// Sequential layout makes the declared order and field sizes the marshalled layout.
        /// Reordering a field or changing its type shifts every field after it. dmFields must flag
        /// which members hold valid data.
        /// </summary>
        public Int16 dmPaperSize;
        public Int16 dmPaperLength;
        public Int16 dmPaperWidth;
        public Int16 dmScale;
        public Int16 dmCopies;
        public Int16 dmDefaultSource;
        public Int16 dmPrintQuality;

        // color or monochrome.
        public Int16 dmColor; 

        // Duplex printing mode.
        public Int16 dmDuplex; 
        public Int16 dmYResolution; // printer only
        public Int16 dmTTOption;    // printer only
        public Int16 dmCollate; 	// printer only

        // The form's name, 32 chars.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;

        // The logical number of pixels per inch.
        public Int16 dmLogPixels; 

        // The number of bits per pixel in the current mode of the display. 
        public Int32 dmBitsPerPel; 

        // The width of the display surface, in pixels. 
        public Int32 dmPelsWidth; 

        // The height of the display surface, in pixels. 
        public Int32 dmPelsHeight; 

        public Int32 dmDisplayFlags; // not for printers

        // The frequency, in hertz (cycles per second), of the display device.
        public Int32 dmDisplayFrequency;     // not for printers
    }

    /// <summary>
    /// cbSize must be set to the marshalled size of this struct before it is passed. The string
    /// pointers must stay allocated until the call that uses them returns.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DOCINFO
    {
        public Int32 cbSize;                //Specifies the size, in bytes, of this structure
        public IntPtr lpszDocName;          //Points to a null-terminated string that specifies the name of the document
        public IntPtr lpszOutput;           //Points to a null-terminated string that specifies the name of an output file
        public IntPtr lpszDatatype;         //Points to a null-terminated string that specifies the type of data used to record the print job
        public Int32 fwType;                //Specifies additional information about the print job such as ENHMETA_STOCK
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct LOGFONT
    {
        /// <summary>
        /// A negative lfHeight selects the font by character height, a positive one by cell height,
        /// and zero asks for a default size.
        /// </summary>
        public Int32 lfHeight;              //Specifies the height in logical units of the font's character cell or character.
        public Int32 lfWidth;               //Specifies the width, in logical units, of characters in the font
        public Int32 lfEscapement;          //Specifies the angle, in tenths of degrees, between the escapement vector and the x-axis of the device
        public Int32 lfOrientation;         //Specifies the angle, in tenths of degrees, between the baseline of a character and the x-axis of the device
        public Int32 lfWeight;              //Specifies the weight of the font in the range 0 through 1000
        public byte lfItalic;               //Specifies that the font uses italic characters if it is TRUE
        public byte lfUnderline;            //Specifies that the font uses underlined characters if it is TRUE
        public byte lfStrikeOut;            //Specifies that the font uses strikeout characters if it is TRUE
        public byte lfCharSet;              //Specifies the character set of the font
        public byte lfOutPrecision;         //Specifies the desired output precision. The output precision defines how closely the output must match the requested font's height, width, character orientation, escapement, pitch, and font type
        public byte lfClipPrecision;        //Specifies the desired clipping precision. The clipping precision defines how to clip characters that are partially outside the clipping region
        public byte lfQuality;              //Specifies the desired output quality. The output quality defines how carefully GDI must attempt to match the logical-font attributes to those of an actual physical font
        public byte lfPitchAndFamily;       //Specifies the pitch and family of the font. The two low-order bits specify the pitch of the font and can be any combination of the following values:
    }

    /// <summary>
    /// tmFirstChar to tmBreakChar are chars, two bytes each as in the Unicode form that
    /// GetTextMetrics fills. Keep the field order exactly as declared.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TEXTMETRIC
    {
        /** A structure that contains information about a physical font

typedef struct tagTEXTMETRIC {
	int tmHeight; Specifies the height (ascent + descent) of characters. 
	int tmAscent; Specifies the ascent (units above the baseline) of characters. 
	int tmDescent; Specifies the descent (units below the baseline) of characters. 
	int tmInternalLeading; Specifies the amount of leading (space inside the bounds set by the tmHeight member) that the application adds between rows. Since this area is in the font height, it does not add to the number of units between the baselines of lines of text. 
	int tmExternalLeading; Specifies the amount of extra leading that the application adds between rows. Since this area is outside the font height, it does contribute to the number of units between the baselines of lines of text. 
	int tmAveCharWidth; Specifies the average width of characters in the font (generally defined as the width of the letter x). This value does not include the overhang required for bold or italic characters. 
	int tmMaxCharWidth; Specifies the width of the widest character in the font. 
	int tmWeight; Specifies the weight of the font. 
	int tmOverhang; Specifies the extra width per string that may be a add to some synthesized fonts. When synthesizing some attributes, such as bold or italic, GDI or a device may have to add width to a string on both a per-character and per-string basis. For example, GDI makes a string bold by over-striking the character twice and adding 1 to the character width e.g. The overhang is the amount of extra width added to the text when an application calls the SetTextAlign function with the TA_UPDATECP flag. The overhang then shifts the basepoint for each character by a constant amount. Thus, the final width of the text will be the sum of each character width and the amount of overhang per character. 
	int tmDigitizedAspectX; Specifies the horizontal aspect of the device for which the font was designed. 
	int tmDigitizedAspectY; Specifies the vertical aspect of the device for which the font was designed. 
	BCHAR tmFirstChar; Specifies the first character in the font. 
	BCHAR tmLastChar; Specifies the last character in the font.
	BCHAR tmDefaultChar; Specifies the default character that GDI uses to substitute for characters not in the font. 
	BCHAR tmBreakChar; Specifies the character that will be used to define word breaks for text justification. 
	BYTE tmItalic; Specifies an italic font if it is nonzero. 
	BYTE tmUnderlined; Specifies an underlined font if it is nonzero. 
	BYTE tmStruckOut; Specifies a strikeout font if it is nonzero. 
	BYTE tmPitchAndFamily; Specifies the pitch and family of the font. 
	BYTE tmCharSet; Specifies the character set of the font.  
} TEXTMETRIC, FAR *LPTEXTMETRIC; 

The low four bits of the tmPitchAndFamily member define the pitch of the font. If the four bits are zero then just use the "Don't care" pitch. 

Bits 4 through 6 of the tmPitchAndFamily member define the font family.

Bits 4-6 of the tmPitchAndFamily member in the TEXTMETRIC structure can be set to the values listed in the Font Family Values table. 

Constant
Description
FF_DECORATIVE
Indicates information about the old English font style. 
FF_DONTCARE
Indicates that you don't care what kind of font you end up with. 
FF_MODERN
Indicates information about the modern font style. 
FF_ROMAN
Indicates information about the roman font style. 
FF_SWISS
Indicates information about the swiss font style.
 * **/

        public Int32 tmHeight;
        public Int32 tmAscent;
        public Int32 tmDescent;
        public Int32 tmInternalLeading;
        public Int32 tmExternalLeading;
        public Int32 tmAveCharWidth;
        public Int32 tmMaxCharWidth;
        public Int32 tmWeight;
        public Int32 tmOverhang;
        public Int32 tmDigitizedAspectX;
        public Int32 tmDigitizedAspectY;
        public char tmFirstChar;
        public char tmLastChar;
        public char tmDefaultChar;
        public char tmBreakChar;
        public byte tmItalic;
        public byte tmUnderlined;
        public byte tmStruckOut;
        public byte tmPitchAndFamily;
        public byte tmCharSet;
    }
}
