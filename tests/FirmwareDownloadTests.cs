/*
 * Tests the firmware download three ways: through the FWDownload window's controls, through the
 * program's entry point with /P and /F arguments, and through KRFirmwareLoader directly. Each test
 * writes a firmware file whose tag header names module, file type, target and version, then
 * compares what the StandInPrinter received. A file of the printer's own version only triggers the
 * version query. A file for another module, of a non-application type or without a header sends
 * nothing. A file of another version is sent in full.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using Zebra.KR;

namespace Tests
{
    public class FirmwareDownloadTests
    {
        /// <summary>
        /// The printer's version query; a download whose file matches the printer's version sends
        /// only these three bytes.
        /// </summary>
        static readonly byte[] VersionQuery = { 0x1B, 0x05, 0x07 };

        public FirmwareDownloadTests()
        {
            // The loader and the command line write their logs to the working folder.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fwdownload-tests")).FullName;
        }

        /// <summary>
        /// A firmware file: the tag header, then the image. The stand-in printer's version is 412.
        /// </summary>
        static string FirmwareFile(string mod, string type, string ver)
        {
            string path = Path.GetFullPath("fw-" + type + ver + ".bin");
            byte[] header = Encoding.ASCII.GetBytes("tagFILETYPE:" + type + ";MOD:" + mod + ";TAR:TTP2030;VER:" + ver + ";REV:A;ART:0123456789;");
            // The image is the byte values 0 to 255 in order, so a full send can be compared with
            // the file's bytes.
            File.WriteAllBytes(path, header.Concat(Enumerable.Range(0, 256).Select(i => (byte)i)).ToArray());
            return path;
        }

        [Fact]
        public void TheWindowDownloadsAndListsThePrintersVersion()
        {
            var printer = new StandInPrinter("LPT2:");
            using (var form = new FWDownload.FWDownload())
            {
                form.Show();
                var port = (ComboBox)form.Controls["printerPort"];
                // The port box starts on LPT1:, so the test adds and selects its own port.
                Assert.Equal("LPT1:", port.Text);
                port.Items.Add(printer.Port);
                port.SelectedItem = printer.Port;
                form.Controls["firmwareName"].Text = FirmwareFile("TTP 20x0", "APP", "412");

                ((Button)form.Controls["downloadFirmware"]).PerformClick();

                Assert.Equal(new[] { "Loading Firmware to Printer.", "This may take 60 seconds.", "Finished!", "Printer Firmware version 412" },
                    ((ListBox)form.Controls["downloadInfo"]).Items.Cast<object>().Select(item => item.ToString()));
            }
            // The printer already has the file's version: it is only asked for it.
            Assert.Equal(VersionQuery, printer.Received);
        }

        [Fact]
        public void TheWindowChecksThePortAndTheFirmware()
        {
            using (var form = new FWDownload.FWDownload())
            {
                form.Show();
                var port = (ComboBox)form.Controls["printerPort"];
                var info = (ListBox)form.Controls["downloadInfo"];

                ((Button)form.Controls["downloadFirmware"]).PerformClick();
                // With no firmware file chosen, the click reports the missing firmware.
                Assert.Equal("Please select a valid Firmware", info.Items[0]);

                port.Items.Add("COM1:");
                port.SelectedItem = "COM1:";
                ((Button)form.Controls["selectFrimware"]).PerformClick();
                Assert.Equal("Error: No Printer selected!", info.Items[1]);

                ((Button)form.Controls["downloadFirmware"]).PerformClick();
                // The click clears the list before writing its message, so the two earlier lines
                // are gone and one line remains.
                Assert.Equal(new object[] { "Please select a valid Port" }, info.Items.Cast<object>());
            }
        }

        [Fact]
        public void TheCommandLineLoadsUnattendedAndLeavesTheLog()
        {
            var printer = new StandInPrinter("LPT3:");
            // The printer answers a byte at a time.
            File.WriteAllBytes(Path.Combine(printer.Folder, "chunk"), new byte[] { 1 });
            // Deleted first, so the log read below comes only from this run.
            File.Delete("TTP2030Firmware.log");

            // Runs the program as from the command line: /P names the port and /F the firmware
            // file.
            typeof(FWDownload.FWDownload).Assembly.EntryPoint.Invoke(null,
                new object[] { new[] { "/P", printer.Port, "/F", FirmwareFile("TTP 20x0", "APP", "412") } });

            string log = File.ReadAllText("TTP2030Firmware.log");
            Assert.Contains("File Firmware version: 412\r\n", log);
            Assert.Contains("Printer Firmware version: 412\r\n", log);
            Assert.Equal(VersionQuery, printer.Received);
        }

        [Theory]
        [InlineData("KR 403", "APP")]
        [InlineData("TTP 20x0", "BOOT")]
        public void TheLoadRefusesAFileForAnotherPrinterOrNotAnApplication(string mod, string type)
        {
            var printer = new StandInPrinter("LPT4:");

            // The third argument names the log, written as refused.log in the working folder even
            // when the file is refused.
            string version = new KRFirmwareLoader(printer.Port).LoadFirmwareToPrinter(printer.Port, FirmwareFile(mod, type, "413"), "refused");

            Assert.Equal("", version);
            // Nothing reaches the printer, not even the version query, so the file's header is
            // checked first.
            Assert.Empty(printer.Received);
            Assert.True(File.Exists("refused.log"));
        }

        [Fact]
        public void TheLoadRefusesAFileWithoutATagHeader()
        {
            var printer = new StandInPrinter("LPT4:");
            File.WriteAllText("notes.bin", "no firmware, a text");

            Assert.Equal("", new KRFirmwareLoader(printer.Port).LoadFirmwareToPrinter(printer.Port, Path.GetFullPath("notes.bin"), "refused"));
            Assert.Empty(printer.Received);
        }

        [Fact]
        public void TheLoadSendsTheFileToAPrinterOfAnotherVersion()
        {
            var printer = new StandInPrinter("LPT4:");
            // The file's version text holds the printer's, 412.
            string file = FirmwareFile("TTP 20x0", "APP", "4120");

            // Waits 70 s for the printer to burn the firmware.
            string version = new KRFirmwareLoader(printer.Port).LoadFirmwareToPrinter(printer.Port, file, "sent");

            Assert.Equal("412", version);
            // The printer receives the version query, the two bytes 1B 00, the whole file with its
            // header, then the version query again, and the printer's 412 is returned rather than
            // the file's 4120.
            Assert.Equal(VersionQuery.Concat(new byte[] { 0x1B, 0x00 }).Concat(File.ReadAllBytes(file)).Concat(VersionQuery), printer.Received);
            Assert.Contains("Send FW to Printer!", File.ReadAllText("sent.log"));
        }
    }
}
