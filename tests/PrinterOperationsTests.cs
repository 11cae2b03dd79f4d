using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;
using Zebra.KR;

namespace Tests
{
    public class PrinterOperationsTests
    {
        /// <summary>
        /// The parameter setup that PrintBitmap sends for the default settings: secondary and
        /// primary pulse time, speed, loop length, no cut after form feed, no mark sensing, roll
        /// page length 92, presenter timeout and length addition, print width 80, advance 0.
        /// </summary>
        static readonly byte[] DefaultSetup =
        {
            0x1B, 0x26, 0x70, 0x06, 0x00, 0x78, 0x1B, 0x26, 0x70, 0x07, 0x00, 0x09, 0x1B, 0x26, 0x70, 0x08, 0x96,
            0x1B, 0x26, 0x70, 0x09, 0x01, 0xA0, 0x1B, 0x26, 0x70, 0x22, 0x00, 0x1B, 0x26, 0x70, 0x23, 0x00,
            0x1B, 0x26, 0x70, 0x25, 0x00, 0x5C, 0x1B, 0x26, 0x70, 0x2D, 0x00, 0x00, 0x1B, 0x26, 0x70, 0x2F, 0x00, 0x00,
            0x1B, 0x26, 0x70, 0x30, 0x50, 0x1B, 0x26, 0x70, 0x31, 0x00,
        };

        /// <summary>
        /// Feed 1 mm, cut, then eject 50.
        /// </summary>
        static readonly byte[] DefaultPaperHandling = { 0x1B, 0x4A, 0x60, 0x1B, 0x1E, 0x1B, 0x0C, 50 };

        public PrinterOperationsTests()
        {
            StandInRegistry.ResetSettings();
        }

        /// <summary>
        /// A white bitmap with the given rectangles black.
        /// </summary>
        static Bitmap White(int width, int height, params Rectangle[] black)
        {
            var bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                foreach (Rectangle rectangle in black)
                    graphics.FillRectangle(Brushes.Black, rectangle);
            }
            return bitmap;
        }

        static void AssertPrinted(byte[] received)
        {
            Assert.Equal(DefaultSetup, received.Take(DefaultSetup.Length));
            Assert.Equal(DefaultPaperHandling, received.Skip(received.Length - DefaultPaperHandling.Length));
        }

        /// <summary>
        /// Prints the bitmap and returns what the printer received, checked to begin with the
        /// setup and end with the paper handling.
        /// </summary>
        static byte[] Print(Bitmap bitmap)
        {
            var printer = new StandInPrinter("LPT5:");
            new KRConfig(printer.Port).PrintBitmap(bitmap);
            byte[] received = printer.Received;
            AssertPrinted(received);
            return received;
        }

        /// <summary>
        /// Prints the bitmap and returns the bytes between the setup and the paper handling.
        /// </summary>
        static byte[] Rows(Bitmap bitmap)
        {
            byte[] received = Print(bitmap);
            return received.Skip(DefaultSetup.Length).Take(received.Length - DefaultSetup.Length - DefaultPaperHandling.Length).ToArray();
        }

        [Fact]
        public void TheStatusIsThePrintersStatusByte()
        {
            var printer = new StandInPrinter("LPT5:");
            File.WriteAllBytes(Path.Combine(printer.Folder, "status"), new byte[] { 0x42 });

            Assert.Equal(0x42, new KRConfig(printer.Port).GetStatus());
        }

        [Fact]
        public void APortWithNoPrinterIsRefused()
        {
            var config = new KRConfig("LPT9:");

            Assert.Equal("Error connecting to printer", Assert.Throws<Exception>(() => config.GetStatus()).Message);
            Assert.Equal("Error connecting to printer", Assert.Throws<Exception>(() => config.getConfigSheetsXMLFromPrinter()).Message);
            Assert.Equal("Error connecting to printer", Assert.Throws<Exception>(() => config.PrintBitmap(White(8, 8))).Message);
            Assert.Equal("Error connecting to printer.", Assert.Throws<Exception>(() => config.SetBmMode()).Message);
        }

        [Fact]
        public void TheConfigurationComesFromThePrinter()
        {
            var printer = new StandInPrinter("LPT5:");
            var config = new KRConfig(printer.Port);

            string xml = config.getConfigSheetsXMLFromPrinter();

            Assert.Equal(printer.Xml, xml);
            Assert.Equal("TTP2030-0001", config.GetSerialNumber());
            Assert.Equal(new[] { "TTP2030-0001", "412", "103" }, config.getConfig(xml));
            Assert.Equal(new[] { 150, 393, 150, 416, 1, 140, 4, 3, 0, 0, 0, 80, 50, 0, 1, 20, 80, 5, 10, 1200, 35000, 310, 86400 }, config.getParameters(xml));
            var missing = Assert.Throws<Exception>(() => config.getParameters(xml.Replace("id=\"68\"", "id=\"99\"")));
            Assert.StartsWith("Error reading parameters: 68.", missing.Message);
        }

        [Fact]
        public void CommandsAndBytesReachThePrinter()
        {
            var printer = new StandInPrinter("LPT5:");
            var config = new KRConfig(printer.Port);

            config.SetBmMode();
            config.SetContinuousMode();
            config.FeedOneReceipt();
            config.PrintConfigSheet();
            config.DisableActiveStatus();
            config.SaveParameter();
            config.ClearKioskPresenter();
            config.SendPrnFileToPrinter(new byte[] { 1, 2, 3 });
            Assert.True(config.WriteToPrinter(new byte[] { 0x1B, 0x05, 0x07 }, 3));
            Assert.Equal(new byte[] { 4, 12 }, config.ReadBytesFromPrinter(2));
            config.WriteToPrinter(new byte[] { 0x1B, 0x05, 0x01 }, 3);
            Assert.Equal(File.ReadAllText(Path.Combine(printer.Folder, "answer-01")), config.ReadStringFromPrinter());
            Assert.True(config.WriteStringToPrinter("AB"));

            Assert.Equal(new byte[]
            {
                0x1B, 0x26, 0x50, 0x23, 0x01, 0x1B, 0x23,
                0x1B, 0x26, 0x50, 0x23, 0x00, 0x1B, 0x23,
                0x1E, 0x5B,
                0x1B, 0x50, 0x00,
                0x1B, 0x26, 0x50, 0x41, 0x00, 0x1B, 0x26, 0x04, 0x00,
                0x1B, 0x26, 0x04, 0x00,
                0x05,
                1, 2, 3,
                0x1B, 0x05, 0x07, 0x1B, 0x05, 0x01, (byte)'A', (byte)'B',
            }, printer.Received);
        }

        [Fact]
        public void ABitmapIsSentAsSetupRowsAndPaperHandling()
        {
            byte[] rows = Rows(White(639, 40, new Rectangle(160, 10, 160, 10)));
            // 10 blank rows fed, then one stream: the bar's row (left margin 20, 20 times 0xFF)
            // repeated 9 times; the blank rows at the end are not fed.
            Assert.Equal(new byte[] { 0x1B, 0x4A, 10, 0x1B, 0x53, 5, 20, 20, 0xFF, 1, 9 }, rows);
        }

        [Fact]
        public void TheLabelIsPrintedAsABitmapFromThePrintersValues()
        {
            var printer = new StandInPrinter("LPT5:");
            var config = new KRConfig(printer.Port);
            string xml = config.getConfigSheetsXMLFromPrinter();
            int sent = printer.Received.Length;

            config.printParameterAndConfigFromBitmap(config.getParameters(xml), config.getConfig(xml));

            byte[] received = printer.Received.Skip(sent).ToArray();
            AssertPrinted(received);
            Assert.True(StandInPrinter.IndexOf(received, new byte[] { 0x1B, 0x53 }) > 0);
            Assert.Equal("150", new KRSettings().GetSetting(KRSettings.ContextHeight).Value());
        }

        [Fact]
        public void FullStreamsGoOnWithTheRowThatDidNotFit()
        {
            // Rows 1 to 99 have a bar of 4 black bytes, each at another place than the row before:
            // more than one stream holds.
            byte[] received = Print(White(639, 120, Enumerable.Range(1, 99).Select(y => new Rectangle(8 * (y % 40 + 1), y, 32, 1)).ToArray()));
            // Each row's bar is one run of 0xFF.
            Assert.Equal(99, received.Count(b => b == 0xFF));
        }

        [Fact]
        public void AStreamStillOpenAtTheLastRowIsSent()
        {
            // Row 0: margin 1, a run of 4 times 0xFF; a zero byte, then row 1: margin 10, the same.
            Assert.Equal(new byte[] { 0x1B, 0x53, 7, 1, 4, 0xFF, 0, 10, 4, 0xFF },
                Rows(White(639, 2, new Rectangle(8, 0, 32, 1), new Rectangle(80, 1, 32, 1))));
        }

        [Fact]
        public void ANewStreamsFirstLineIsNotPatchedForTheLineOfTheStreamBefore()
        {
            // Row 0 ends in literal bytes (0x80: to the end of the line), row 1 is fed; row 2 ends
            // in a run, so its header stays when row 3 follows it in the same stream.
            Assert.Equal(new byte[]
            {
                0x1B, 0x53, 6, 1, 6, 0xFF, 0x80, 0, 0xFF,
                0x1B, 0x4A, 1,
                0x1B, 0x53, 9, 1, 0x81, 0x7F, 4, 0xFF, 0, 12, 4, 0xFF,
            }, Rows(White(639, 5, new Rectangle(8, 0, 48, 1), new Rectangle(64, 0, 8, 1),
                new Rectangle(9, 2, 39, 1), new Rectangle(96, 3, 32, 1))));
        }

        [Fact]
        public void ALineThatEndsALongLiteralTailsStreamOpensTheNextStreamOnce()
        {
            // Row 0: margin 1, a run of 4 times 0xFF, then 128 literal bytes 00 FF ...: too many to
            // count in the header, so row 1 (margin 10, a run) goes into a stream of its own.
            byte[] rows = Rows(White(1064, 2, Enumerable.Range(0, 64).Select(k => new Rectangle(48 + 16 * k, 0, 8, 1))
                .Concat(new[] { new Rectangle(8, 0, 32, 1), new Rectangle(80, 1, 32, 1) }).ToArray()));
            Assert.Equal(new byte[] { 0x1B, 0x53, 132, 1, 4, 0xFF, 0x80, 0, 0xFF }, rows.Take(9));
            Assert.Equal(new byte[] { 0x1B, 0x53, 3, 10, 4, 0xFF }, rows.Skip(3 + 132));
        }

        [Fact]
        public void ARepeatThatDoesNotFitSendsTheFullStreamFirst()
        {
            // Row 0 compresses to 5 bytes, rows 1 to 62 (a run, at two places in turn) to 2: the
            // stream holds 254 bytes. Row 63 repeats row 62 in a stream of its own.
            var black = new List<Rectangle> { new Rectangle(8, 0, 32, 1), new Rectangle(48, 0, 1, 1), new Rectangle(55, 0, 1, 1) };
            black.AddRange(Enumerable.Range(1, 63).Select(y => new Rectangle(8 * (2 + Math.Min(y, 62) % 2), y, 32, 1)));
            byte[] rows = Rows(White(639, 64, black.ToArray()));
            Assert.Equal(new byte[] { 0x1B, 0x53, 254, 1, 4, 0xFF, 0x82, 0, 0x81 }, rows.Take(9));
            Assert.Equal(new byte[] { 0x1B, 0x53, 3, 0, 1, 1 }, rows.Skip(3 + 254));
        }

        [Fact]
        public void ARowWhoseWidthIsNoMultipleOfEightKeepsItsLastPixels()
        {
            byte[] received = Print(White(100, 4, new Rectangle(96, 0, 4, 4)));
            Assert.Contains((byte)0xF0, received);
        }
    }
}
