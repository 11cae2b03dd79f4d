using System;
using System.Runtime.InteropServices;

namespace Zebra.Drawing
{
	public class GdiFont
	{
		public const int LF_FACESIZE = 32;
		[ DllImport( "coredll.dll" )]
		public static extern IntPtr CreateFontIndirect( IntPtr lplf );
		[ DllImport( "coredll.dll", CharSet=CharSet.Unicode )]
		public static extern int GetTextMetrics( IntPtr hdc, ref TEXTMETRIC lptm);


		/// <summary>
		/// Creates a rotated font through the Windows CE coredll entry points. The caller owns the
		/// returned handle. The LocalAlloc block is freed once the font is made.
		/// </summary>
		public static IntPtr Create( string strFace, int iSize, int degrees, int weight, IntPtr hdc ) 
		{
			//Convert pt size to pixels
			int pixelsPerInch = GdiGraphics.GetDeviceCaps( hdc, CAPS.LOGPIXELSY );
			// Converts points to pixels at 72 points per inch. For example, 10 pt at 96 dpi gives
			// 13.33 and then rounds to 13.
			float pixels = ( iSize * pixelsPerInch ) / 72.0f;
			int iHeight = (int)( pixels + 0.5 );

			LOGFONT logFont = new LOGFONT();
			logFont.lfHeight = iHeight;
			logFont.lfWidth = 0;
			// GDI escapement is in tenths of a degree, so 90 degrees becomes 900.
			logFont.lfEscapement = degrees * 10;
			logFont.lfOrientation = 0;
			// The font weight, for example 400 or 700.
			logFont.lfWeight = weight;
			logFont.lfItalic = 0;
			logFont.lfUnderline = 0;
			logFont.lfStrikeOut = 0;
			logFont.lfCharSet = 0;
			logFont.lfOutPrecision = 0;
			logFont.lfClipPrecision = 0;
			logFont.lfQuality = 0;
			logFont.lfPitchAndFamily = 0;

			int bytesForStructure = Marshal.SizeOf( logFont );
			// The face name follows the structure as LF_FACESIZE UTF-16 chars. The zero-fill in
			// LPTR keeps the name terminated, as at most LF_FACESIZE - 1 chars are copied.
			int nBytes = bytesForStructure + LF_FACESIZE * 2;
			IntPtr hLogFont = NativeHeap.LocalAlloc( NativeHeap.LPTR, nBytes);

			if( hLogFont == IntPtr.Zero)
				return IntPtr.Zero;

			Marshal.StructureToPtr( logFont, hLogFont, false );

			IntPtr hFaceName = hLogFont + bytesForStructure;
			char[] faces = strFace.ToCharArray();
			int length = Math.Min( strFace.Length, LF_FACESIZE - 1 );
			Marshal.Copy( faces, 0, hFaceName, length );
		
			IntPtr hFont = GdiFont.CreateFontIndirect( hLogFont );
			NativeHeap.LocalFree( hLogFont );
			return hFont;
		}
	}
}
