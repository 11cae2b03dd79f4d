/*
 * Checks the configuration label drawn through the printer's driver. A StandInPrinter supplies the
 * configuration XML, KRConfig turns it into parameters and config items, and
 * createAndPrintConfigLabelViaDC draws them, leaving the drawn page as lines in page.txt. Both
 * tests first clear the registry settings, and both end by checking that ContextHeight reads 150,
 * whether the drawing succeeded or failed.
 */
using System;
using System.IO;
using Xunit;
using Zebra.KR;

namespace Tests
{
    public class DriverLabelTests
    {
        public DriverLabelTests()
        {
            StandInRegistry.ResetSettings();
        }

        [Fact]
        public void TheLabelIsDrawnThroughThePrintersDriver()
        {
            var printer = new StandInPrinter("LPT6:");
            var config = new KRConfig(printer.Port);
            string xml = config.getConfigSheetsXMLFromPrinter();

            config.createAndPrintConfigLabelViaDC(config.getParameters(xml), config.getConfig(xml));

            // Each page line is either a text call with x, y, alignment and string, or a bitblt;
            // right-aligned values sit at x 619 beside their labels at x 30.
            string[] page = File.ReadAllLines(Path.Combine(printer.Folder, "page.txt"));
            Assert.Equal("text 324 0 align=6 KR203 Kiosk Printer", page[0]);
            Assert.StartsWith("bitblt ", page[1]);
            Assert.Contains("text 30 208 align=0 Serial Number: ", page);
            Assert.Contains("text 619 208 align=2 TTP2030-0001", page);
            Assert.Contains("text 619 232 align=2 412", page);
            Assert.Contains("text 619 256 align=2 103", page);
            int speed = Array.IndexOf(page, "text 30 376 align=0 Max Print Speed");
            Assert.Equal("text 619 376 align=2 150", page[speed + 1]);
            Assert.Equal("150", new KRSettings().GetSetting(KRSettings.ContextHeight).Value());
        }

        [Fact]
        public void APortWithNoPrinterGivesNoDeviceContext()
        {
            var config = new KRConfig("LPT9:");

            var failed = Assert.Throws<Exception>(() => config.createAndPrintConfigLabelViaDC(new int[23], new string[3]));

            Assert.Equal("Printer communication failed.", failed.Message);
            Assert.Equal("150", new KRSettings().GetSetting(KRSettings.ContextHeight).Value());
        }
    }
}
