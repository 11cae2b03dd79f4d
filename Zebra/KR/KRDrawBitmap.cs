/*
 * Renders a printer configuration sheet into a bitmap, and turns any bitmap into one-bit raster
 * rows for the printer. DrawParameterAndConfigToBitmap sizes the page from millimetre settings at
 * 203 dots per inch. It swaps in a 220 mm context height while drawing and restores the original
 * afterwards, drawing text and embedded images top to bottom by moving drawingArea.Y down.
 * PrintBitmap reads the pixels as 24-bit RGB and sizes the buffers from the width with
 * AllocateBuffers. It then passes each row through Diffuse, which packs it into bits using a gamma
 * table, random noise and error diffusion, and through RasterRow, which hands the current and
 * previous rows to the inherited AnalyzeBitmap. The error array and the two-row buffer carry state
 * between rows, so rows must run in order from the top, and BuiltStream runs only after the last
 * one.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using Zebra.KR.Common;

namespace Zebra.KR
{
    internal class KRDrawBitmap: KRCompression
    {
        /// <summary>
        /// Upper bound for the noise scaling in Diffuse; Next(1, RAND_MAX) yields 1 to 32766, so
        /// the scaled noise stays below the distance between the level and the threshold.
        /// </summary>
        private const int RAND_MAX = 32767;
        /// <summary>
        /// Index 0 is the most significant bit, so the first pixel of each group of eight lands in
        /// the leftmost bit of its byte.
        /// </summary>
        private static int[] BitMask = new int[] { 0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01 };

        /// <summary>
        /// Gray levels run from 0 (white) to MAX_14 (full black); MAX_13, half of that, is the
        /// threshold a diffused level must pass to print a dot.
        /// </summary>
        private const int MAX_8 = 255;
        private const int MAX_14 = 8192;
        private const int MAX_13 = 4096;
        private const double GAMMA_K = 1.4;
        private const double DOT_K = 1.3;
        /// <summary>
        /// Index of the row being dithered; its parity picks the scan direction in Diffuse, and it
        /// is passed to AnalyzeBitmap.
        /// </summary>
        private int    iRow;
        /// <summary>
        /// Amount subtracted from a level when a dot prints, set in AllocateBuffers.
        /// </summary>
        private int     iDotK;
        private short[] pK;
        /// <summary>
        /// Error carried into the next row, one entry per pixel; Diffuse reads and rewrites it on
        /// every row.
        /// </summary>
        private short[] pEK;
        private byte[]  pSK;
        /// <summary>
        /// Lookup from inverted 8-bit luminance to a 0..MAX_14 gray level.
        /// </summary>
        private short[] pGK;
        /// <summary>
        /// Two packed rows: the previous row at offset 0 and the current row at offset
        /// WidthOfRasterAreaInBytes.
        /// </summary>
        private byte[]  pImage;
        /// <summary>
        /// A row of zero bytes passed to AnalyzeBitmap with the two-row buffer.
        /// </summary>
        private byte[]  bytBlankLine;

        public Bitmap ConfigBitmap;
        public Graphics ConfigGraphic;
        public Font drawingFont;
        public Brush drawingBrush;
        public Rectangle drawingArea;
        /// <summary>
        /// Left margin in pixels; images are also kept this far from the right edge.
        /// </summary>
        int xLeftMargin = 30;
        public float boldFontHeightInPoints = 15;
        public float regularFontHeightInPoints = 13;
        public int lineSpaceInPoints = 3;
        public SizeF stringSize;
        public string drawingString;
        private string selectedfontToDrawWith = "Tahoma";
        public string fontToDrawWith;
        /// <summary>
        /// Height of one text line in the current font, truncated to whole pixels; it must be
        /// re-measured after every font change.
        /// </summary>
        private int cyLineHeight;

        /// <summary>
        /// Set by both public methods; AllocateBuffers sizes every buffer from the width.
        /// </summary>
        private int bitmapHeightInPixel;
        private int bitmapWidthInPixel;


        private int WidthOfRasterAreaInBytes;

        private Printer PrinterToPrintTo;

        // One generator for all rows, so that rows diffused in the same tick get other noise.
        private Random LRND = new Random();

        public KRDrawBitmap(Printer Printer) : base(Printer) 
        {
            fontToDrawWith = selectedfontToDrawWith;
            this.PrinterToPrintTo = Printer;
        }   
       
        /// <summary>
        /// Name and value share one rectangle, one aligned near and one far, so both land on the
        /// same line. The rectangle is passed by ref so the caller's Y moves down one line.
        /// </summary>
        private void drawNameAndValueTextWithNewLineToBitmap(string name, string value, ref Rectangle drawingArea) 
        {
            Brush drawingBrush = new SolidBrush(Color.Black);
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Near;
            ConfigGraphic.DrawString(name, drawingFont, drawingBrush, drawingArea, stringFormat);
            stringFormat.Alignment = StringAlignment.Far;
            ConfigGraphic.DrawString(value, drawingFont, drawingBrush, drawingArea, stringFormat);
            drawingArea.Y += cyLineHeight;
            drawingBrush.Dispose();
        }

        /// <summary>
        /// parameters must hold at least 23 entries and configItems at least 3. The settings height
        /// is restored in the finally block even if drawing throws.
        /// </summary>
        public Bitmap DrawParameterAndConfigToBitmap(int[] parameters, string[] configItems) 
        {
            KRSettings krSettings = new KRSettings();
            krSettings.Load();
            
            int origHeight = krSettings.GetSetting(KRSettings.ContextHeight).NumericValue();
            int configSheetHeight = 220;
            // 220 mm at 203 dpi is 220 * 203 / 25.4 = 1758.26, truncated to 1758 pixels; an 80 mm
            // width likewise gives 639.
            bitmapHeightInPixel = (int)(configSheetHeight * 203.0 / 25.4);
            bitmapWidthInPixel = (int)(krSettings.GetSetting(KRSettings.ContextWidth).NumericValue() * 203.0 / 25.4);
            // The saved context height is replaced by the sheet height while the sheet is drawn;
            // origHeight is written back afterwards.
            krSettings.UpdateAndSave(KRSettings.ContextHeight, configSheetHeight);

            ConfigBitmap = new Bitmap(bitmapWidthInPixel, bitmapHeightInPixel); 
            ConfigGraphic = Graphics.FromImage(ConfigBitmap); 
            ConfigGraphic.Clear(Color.White); 
            drawingArea = new Rectangle(xLeftMargin, 0 , bitmapWidthInPixel - xLeftMargin, bitmapHeightInPixel);
            StringFormat stringFormat = new StringFormat();
            // The brush is disposed at the end of the page, so each page draws with a new one.
            drawingBrush = new SolidBrush(Color.Black);
            try 
            {   
                drawingString = "KR203 Kiosk Printer";
                stringFormat.Alignment = StringAlignment.Center;
                drawingFont = new Font(fontToDrawWith, boldFontHeightInPoints, FontStyle.Bold); 
                stringSize = ConfigGraphic.MeasureString(drawingString , drawingFont); 
                cyLineHeight = (int)stringSize.Height; 
                ConfigGraphic.DrawString(drawingString , drawingFont, drawingBrush, drawingArea, stringFormat); 
                // The bold title is followed by a blank line, so Y advances by two of its line
                // heights.
                drawingArea.Y += cyLineHeight * 2;
                drawingFont.Dispose();
                drawingFont = new Font(fontToDrawWith, regularFontHeightInPoints, FontStyle.Regular); 
                // The line height is measured again so later lines use the regular font's spacing.
                stringSize = ConfigGraphic.MeasureString(drawingString , drawingFont); 
                cyLineHeight = (int)stringSize.Height; 

                //Draw the Zebra Face Image
                Assembly a = Assembly.GetExecutingAssembly();
                // GetManifestResourceStream returns null for a missing name, and building the
                // Bitmap then fails; the finally block still restores the height.
                Stream s = a.GetManifestResourceStream("KRConfig.zebraHead.png");
                Bitmap bitmap = new Bitmap(s);
                // The image keeps its own width unless it exceeds the page less both margins. With
                // 639 pixels the limit is 579, so a wider image is squeezed to 579 and centred at
                // X = 319 - 289 = 30.
                drawingArea.Width = (bitmapWidthInPixel - 2*xLeftMargin>=bitmap.Width)? bitmap.Width : (bitmapWidthInPixel - 2*xLeftMargin);
                drawingArea.X = bitmapWidthInPixel / 2 - drawingArea.Width / 2;
                drawingArea.Height = bitmap.Height;
                Rectangle sourceArea = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
                ConfigGraphic.DrawImage(bitmap, drawingArea, sourceArea, GraphicsUnit.Pixel);
                // Restores the text rectangle to the left margin and full width after the image
                // step.
                drawingArea.X = xLeftMargin;
                drawingArea.Y += bitmap.Height + cyLineHeight;  
                drawingArea.Width = bitmapWidthInPixel - xLeftMargin;
                bitmap.Dispose();
                s.Dispose();

                // The image step shrank the height to the picture's, so it is reset before more
                // text is drawn.
                drawingArea.Height = bitmapHeightInPixel;
                drawingString = "Manufacturer: " + "ZEBRA";
                stringFormat.Alignment = StringAlignment.Center;
                ConfigGraphic.DrawString(drawingString, drawingFont, drawingBrush, drawingArea, stringFormat);
                drawingArea.Y += cyLineHeight;
                drawingString = "WWW.ZEBRA.COM" ;
                ConfigGraphic.DrawString(drawingString, drawingFont, drawingBrush, drawingArea, stringFormat);
                drawingArea.Y += cyLineHeight * 2;
                drawNameAndValueTextWithNewLineToBitmap("Serial Number: ", configItems[0] , ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Firmware Version: ",configItems[1] , ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Boot Block Version: ",configItems[2] , ref drawingArea);
                drawingFont.Dispose();
                drawingFont = new Font(fontToDrawWith, regularFontHeightInPoints, FontStyle.Bold); 
                // Only the height matters here: drawingString still holds the web address,
                // measured in the bold font for the heading's spacing.
                stringSize = ConfigGraphic.MeasureString(drawingString , drawingFont); 
                cyLineHeight = (int)stringSize.Height; 
                drawingString = "Parameters (Default Tray):";
                stringSize = ConfigGraphic.MeasureString(drawingString, drawingFont);
                stringFormat.Alignment = StringAlignment.Near;
                ConfigGraphic.DrawString(drawingString, drawingFont, drawingBrush, drawingArea, stringFormat); 
                drawingArea.Y += cyLineHeight;  
                drawingFont.Dispose();
                drawingFont = new Font(fontToDrawWith, regularFontHeightInPoints, FontStyle.Regular); 
                stringSize = ConfigGraphic.MeasureString(drawingString , drawingFont); 
                cyLineHeight = (int)stringSize.Height; 
                drawNameAndValueTextWithNewLineToBitmap("Name","Value" , ref drawingArea);
                // Each index is a fixed slot in the parameters array, so rows are not drawn in
                // index order.
                drawNameAndValueTextWithNewLineToBitmap("Seconadry Darkness", parameters[0].ToString(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Primary Darkness", parameters[1].ToString(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Max Print Speed", parameters[2].ToString(), ref drawingArea);
                // This value comes from the saved settings rather than from parameters.
                drawNameAndValueTextWithNewLineToBitmap("Partial Cut Width", krSettings.GetSetting(KRSettings.PartialCutWidth).Value(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Presenter Loop Length", parameters[3].ToString(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Media Guide Width", parameters[16].ToString(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Presenter Length Addition", parameters[10].ToString(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Presenter Timeout", parameters[9].ToString(), ref drawingArea);
                string mediaTrackingString;
                // Codes 0, 1 and 2 map to names; any other value prints Invalid.
                switch (parameters[4].ToString()) {
                    case "0":
                        mediaTrackingString = "Continuous";
                        break;
                    case "1":
                        mediaTrackingString = "Variable Length";
                        break;
                    case "2":
                        mediaTrackingString = "Mark Sensing";
                        break;
                    default:
                        mediaTrackingString = "Invalid"; break;
                }   
                drawNameAndValueTextWithNewLineToBitmap("Media Tracking", mediaTrackingString , ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Black Mark Height", parameters[6].ToString(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Min Black Mark Width", parameters[7].ToString(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Black Mark Offset", parameters[8].ToString(), ref drawingArea); 
                drawNameAndValueTextWithNewLineToBitmap("Page Length", parameters[5].ToString() , ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Print Width", parameters[11].ToString() , ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Status Mode", parameters[13].ToString() , ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Status Protocol", parameters[14].ToString() , ref drawingArea);
                string cause;
                // Reset causes are coded in tens from 10 to 80; anything else prints Invalid.
                switch (parameters[18].ToString()) {
                    case "10": cause = "Power Loss"; break;
                    case "20": cause = "By Command"; break;
                    case "30": cause = "Enter Boot Request"; break;
                    case "40": cause = "Brownout"; break;
                    case "50": cause = "Software Watchdog"; break;
                    case "60": cause = "OS Error"; break;
                    case "70": cause = "Bad Interrupt"; break;
                    case "80": cause = "Memory Allocation Failure"; break;
                    default: cause = "Invalid"; break;
                }
                drawNameAndValueTextWithNewLineToBitmap("Last Reset Cause", cause, ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("TOF Market Sensitivity", parameters[12].ToString(), ref drawingArea); 
                drawNameAndValueTextWithNewLineToBitmap("End of Paper Threshold", parameters[15].ToString(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Present Sensor Gain", parameters[17].ToString(), ref drawingArea); 
                drawNameAndValueTextWithNewLineToBitmap("Power Out Odometer", parameters[19].ToString(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Length Odometer", parameters[20].ToString(), ref drawingArea); 
                drawNameAndValueTextWithNewLineToBitmap("Cut Odometer", parameters[21].ToString(), ref drawingArea);
                drawNameAndValueTextWithNewLineToBitmap("Uptime (seconds)", parameters[22].ToString(), ref drawingArea); 

                //Draw Pixel Block
                drawingArea.Y += cyLineHeight; 
                stringFormat.Alignment = StringAlignment.Center ;
                drawingString = "Pixel Test Block";
                ConfigGraphic.DrawString(drawingString, drawingFont, drawingBrush, drawingArea, stringFormat);
                drawingArea.Y += cyLineHeight * 2;  

                //Draw the black bar image
                a = Assembly.GetExecutingAssembly();
                s = a.GetManifestResourceStream("KRConfig.blackBar.png");
                bitmap = new Bitmap(s);
                drawingArea.Width = (bitmapWidthInPixel - 2*xLeftMargin>=bitmap.Width)? bitmap.Width : (bitmapWidthInPixel - 2*xLeftMargin);
                drawingArea.X = bitmapWidthInPixel / 2 - drawingArea.Width / 2;
                drawingArea.Height = bitmap.Height;
                sourceArea = new Rectangle(0, 0, bitmap.Width , bitmap.Height);
                ConfigGraphic.DrawImage(bitmap, drawingArea, sourceArea, GraphicsUnit.Pixel);
                drawingArea.X = xLeftMargin;
                drawingArea.Y += bitmap.Height + cyLineHeight;  
                drawingArea.Width = bitmapWidthInPixel - xLeftMargin;
                bitmap.Dispose();
                s.Dispose();

                //Draw Close Parameters
                drawingArea.Height = bitmapHeightInPixel;
                stringFormat.Alignment = StringAlignment.Center ;
                drawingString = "Configuration Page Complete";
                ConfigGraphic.DrawString(drawingString, drawingFont, drawingBrush, drawingArea, stringFormat);
                drawingFont.Dispose();
                drawingBrush.Dispose();
           
             }       
            finally
            {
                // Runs whether or not drawing succeeded, so the override height never stays saved.
                krSettings.UpdateAndSave(KRSettings.ContextHeight, origHeight); /*save the orig height for future printing ops*/
            }
            return ConfigBitmap;
        }

        /// <summary>
        /// Must run after bitmapWidthInPixel is set. It reallocates every buffer, so each new
        /// bitmap starts with zero carried error and a zero previous row.
        /// </summary>
        private void AllocateBuffers()
        {
            // Bytes per raster row: a width of 639 gives 79, plus 1 for the 7 pixels left over, for
            // 80.
            WidthOfRasterAreaInBytes = bitmapWidthInPixel / 8;

            if (bitmapWidthInPixel % 8 != 0) WidthOfRasterAreaInBytes++;

            pImage = new byte[WidthOfRasterAreaInBytes * 2];
            bytBlankLine = new byte[WidthOfRasterAreaInBytes];

            pK = new Int16[bitmapWidthInPixel];
            pEK = new Int16[bitmapWidthInPixel]; // short
            pSK = new Byte[WidthOfRasterAreaInBytes]; // char
            pGK = new Int16[256]; // short

            // 203 dpi gray map. Compensates for dot growth with high gammas
            pGK[0] = pGK[1] = 0;
            int iC;
            // Scales so 255 maps to MAX_14: pGK[iC] = 8192 * (iC / 255)^1.4. An input of 128 gives
            // about 3121, lighter than the linear 4112.
            double MAX_RGB_14 = Math.Pow(MAX_8, GAMMA_K) / MAX_14;
            for (iC = 2; iC < MAX_8; iC++)
            {
                pGK[iC] = (Int16)(Math.Pow(iC, GAMMA_K) / MAX_RGB_14 + 0.5);
            }
            // Set exactly so full black compares equal to MAX_14 in Diffuse.
            pGK[MAX_8] = MAX_14;

            // 8192 * 1.3 + 0.5 = 10650.1, truncated to 10650.
            iDotK = (Int16)(MAX_14 * DOT_K + 0.5);
        }

        /// <summary>
        /// When AnalyzeBitmap runs, the first half of pImage still holds the previous row, all zero
        /// for the first row. The second copy moves the current row there for the next call.
        /// </summary>
        private bool RasterRow(byte[] Row)
        {
            bool bRet = true;

            Array.Copy(Row, 0, pImage, WidthOfRasterAreaInBytes, WidthOfRasterAreaInBytes);

            bRet = AnalyzeBitmap(pImage, bytBlankLine, WidthOfRasterAreaInBytes, iRow);

            Array.Copy(Row, 0, pImage, 0, WidthOfRasterAreaInBytes);

            return bRet;
        }

        /// <summary>
        /// Row holds 3 bytes per pixel in blue, green, red order, as Format24bppRgb lays out in
        /// memory. Error is updated in place, and the result is RasterRow's.
        /// </summary>
        private bool Diffuse(byte[] Row, ref Int16[] Error, int Dot)
        {

            int h, i, LR, Pix, HE, Temp, HEOld, Err1, Err3, Err5;

            // Padded by one cell on each side, so spreading error to h - 1 and h + 1 at the edges
            // stays in range.
            Int16[] NewError = new Int16[bitmapWidthInPixel + 2];
            Byte[] newRow = new Byte[WidthOfRasterAreaInBytes];

            Int16[] pGK21 = new Int16[bitmapWidthInPixel];
            newRow = SetByteArrayToZero(WidthOfRasterAreaInBytes);

            HEOld = 0;
            HE = 0;

            // Serpentine scan: even rows run left to right and odd rows right to left, so error
            // does not always drift the same way.
            if ((iRow & 1) == 0)
            {
                i = 0;
                LR = 0;
                h = 0;
                Pix = 1;
            }
            else
            {
                // Odd rows start at the last pixel; a width of 639 gives byte 79, bit 6, pixel
                // 638.
                i = WidthOfRasterAreaInBytes - 1;
                LR = (bitmapWidthInPixel - 1) % 8;
                h = bitmapWidthInPixel - 1;
                Pix = (-1);
            }

            for (int iC = 0; iC < bitmapWidthInPixel; iC++)
            {
                // Values from LUT
                pGK21[h] = pGK[MAX_8 - (((Row[h * 3] * 28) + (Row[h * 3 + 1] * 151) + (Row[h * 3 + 2] * 76)) >> 8)];
                // Luminance weights are blue 28, green 151 and red 76, summing to 255. White gives
                // 254, index 1 and level 0; black gives index 255 and level MAX_14.
                if (pGK21[h] == MAX_14)
                {
                    // Full black always prints and passes its incoming error on without adding any
                    // of its own.
                    newRow[i] |= (byte)(BitMask[LR]);
                    Temp = Error[h] + HEOld;
                }
                else
                {
                    // Dither it
                    Temp = (LRND.Next(1, RAND_MAX) * (pGK21[h] - MAX_13)) / RAND_MAX;

                    // Noise can reach the level's distance from MAX_13 and is zero at mid gray.
                    // Its sign is flipped whenever it matches the previous noise, so successive
                    // values alternate.
                    if (HE > 0 && Temp > 0 || HE < 0 && Temp < 0)
                    {
                        Temp = -Temp;
                    }

                    HE = Temp;
                    // Adds the error carried from the row above and from the previous pixel in
                    // this row.
                    pGK21[h] += (Int16)(Error[h] + HEOld);

                    if (pGK21[h] + HE > MAX_13)
                    {
                        newRow[i] |= (byte)(BitMask[LR]);

                        // Subtracting Dot, larger than MAX_14, makes each printed dot remove more
                        // than a full black level from the error.
                        Temp = pGK21[h] - Dot;
                    }
                    else
                    {
                        Temp = pGK21[h];
                    }
                }

                if (Temp != 0)
                {
                    // Splits the error 1/16, 5/16 and 3/16 to the row below and keeps the rest for
                    // the next pixel; 1600 gives 100, 500, 300 and 700.
                    Err1 = Temp / 16;
                    Err3 = (Temp * 3) / 16;
                    Err5 = (Temp * 5) / 16;
                    HEOld = Temp - Err1 - Err3 - Err5;
                    // NewError is offset by 1: Err1 goes ahead diagonally, Err5 straight below and
                    // Err3 behind diagonally, all relative to the scan direction.
                    NewError[1 + h + Pix] += (Int16)Err1;
                    NewError[1 + h] += (Int16)Err5;
                    NewError[1 + h - Pix] += (Int16)Err3;
                }
                else
                {
                    HEOld = 0;
                }

                // Past bit 7 the bit position wraps to the next byte's bit 0, and below bit 0 to
                // the previous byte's bit 7.
                LR += Pix;
                if (LR > 7)
                {
                    LR = 0;
                    ++i;
                }
                else if (LR < 0)
                {
                    LR = 7;
                    --i;
                }
                h += Pix;
            }
            // Drops the two padding cells, so error pushed past either edge is discarded.
            Array.Copy(NewError, 1, Error, 0, bitmapWidthInPixel);

            return RasterRow(newRow);
        }

        /// <summary>
        /// Returns 0 on success and 1 if any row fails; the bits are unlocked on both paths.
        /// </summary>
        public int PrintBitmap(Bitmap bitmapToPrint) 
        {

            int iRet = 0;

            //Method to save bitmap, for verification of content only
            MemoryStream buf = new MemoryStream();
            bitmapToPrint.Save(buf, System.Drawing.Imaging.ImageFormat.Bmp);
            byte[] img = buf.GetBuffer();

            Rectangle bmpRect = new Rectangle(0, 0, bitmapToPrint.Width, bitmapToPrint.Height);
            // Locking as Format24bppRgb gives 3 bytes per pixel, which the h * 3 indexing in
            // Diffuse relies on.
            System.Drawing.Imaging.BitmapData bmpData = bitmapToPrint.LockBits(bmpRect,
                System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bitmapWidthInPixel  = bitmapToPrint.Width;
            bitmapHeightInPixel = bitmapToPrint.Height;
            bitmapHeight        = bitmapHeightInPixel;
            IntPtr ptr          = bmpData.Scan0;
            // The stride can exceed width * 3 because rows are padded; Diffuse reads only the
            // first width * 3 bytes of each row.
            int bytes           = Math.Abs(bmpData.Stride) * bitmapToPrint.Height;
            int stride          = bmpData.Stride;

            byte[] rgbValues    = new byte[bytes];
            byte[] rOneLine     = new byte[stride];
            System.Runtime.InteropServices.Marshal.Copy(ptr, rgbValues, 0, bytes);
            
            //here I will analyze the height, and allocate the buffers size base on the height
            AllocateBuffers(); 
            SetTypelineArray(bitmapHeightInPixel);

            // Reset so the first row is scanned left to right and AnalyzeBitmap sees row 0 first.
            iRow = 0;
            for (int i = 0; i < bitmapToPrint.Height; i++)
            {
                Array.Copy(rgbValues, i * stride, rOneLine, 0, stride);    
                if(!Diffuse(rOneLine, ref pEK, iDotK))
                {
                    bitmapToPrint.UnlockBits(bmpData);
                    return 1; //error out
                }
                iRow++;
            }
            
            BuiltStream(0); //Build entire Image stream in the paged buffer, before trasnferring the entire file (allows running stream). 
            bitmapToPrint.UnlockBits(bmpData);
            
            return iRet;
        
        }

    }
}
