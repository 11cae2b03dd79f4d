// KRFirmwareLoader.cs

using System;
using System.Threading;
using System.Text;
using System.IO;


namespace Zebra.KR
{
    /// <summary>
    /// Updates printer firmware over the port handled by KRConfig. One LoadFirmwareToPrinter call
    /// reads the file, checks its tags, compares versions, sends the image only if they differ, and
    /// writes the collected log to a file.
    /// </summary>
    public class KRFirmwareLoader : KRConfig, IKRFirmwareLoader
    {
        /// <summary>
        /// Tags searched for in the firmware file header. GetTagData maps each member to text of
        /// the same spelling, so renaming a member means changing its switch case too.
        /// </summary>
        private enum TagFileSystem
        {
            tagFILETYPE,
            MOD,
            TAR,
            VER,
            REV,
            ART
        }

        private const int NO_ERROR = 0;
        private const int ERROR_CRC = 23;

        String FirmwareFileName;
        string PortName;

        /// <summary>
        /// Log for one LoadFirmwareToPrinter call. It is created at the start of that call and
        /// written out at its end, so the helpers below expect it to exist already.
        /// </summary>
        StringBuilder logger;

        public KRFirmwareLoader(String port) :
            base(port)
        {
        }

        /// <summary>
        /// Scans the image for the header that starts at "tagFIL" and ends 10 bytes after the ':'
        /// that follows "ART", or at the end of the file. It returns the text between the ':' after
        /// the tag name and the next ';', and "" when the tag is not in the header. It returns null
        /// only for an unknown tag or when no "ART" marker is found.
        /// </summary>
        private string GetTagData(TagFileSystem tag, ref  byte[] bytFile, int fileSize)
        {
            string TagName;
            string strUTF = null;

            byte[] bytUTF16;

            int i = 0;
            int j = 0;
            int k = 0;

            int first = -1;
            int next;

            // convert Tag to string
            switch (tag)
            {
                case TagFileSystem.tagFILETYPE:
                    TagName = "tagFILETYPE";
                    break;
                case TagFileSystem.MOD:
                    TagName = "MOD";
                    break;
                case TagFileSystem.TAR:
                    TagName = "TAR";
                    break;
                case TagFileSystem.VER:
                    TagName = "VER";
                    break;
                case TagFileSystem.REV:
                    TagName = "REV";
                    break;
                case TagFileSystem.ART:
                    TagName = "ART";
                    break;
                default:
                    logger.Append("Error: GetTagData: No such tag!\r\n");
                    return strUTF;
            }

            logger.Append("GetTagData: " + TagName + "\r\n");

            // find start and end of all Tags
            i = 0;
            // The tests below read up to 5 bytes past i, so the scan stops before the end.
            while (i + 5 < fileSize)
            {
                // Start of Tag
                if ((bytFile[i] == (byte)'t') && (bytFile[i + 1] == (byte)'a') && (bytFile[i + 2] == (byte)'g'))
                {
                    // After "tag", i points at the name that follows it. Only "FIL" (tagFILETYPE)
                    // marks the header start. i stays advanced, so the ART test below reads the
                    // bytes after "tag".
                    i += 3; // jump to end of tag name
                    if ((bytFile[i] == (byte)'F') && (bytFile[i + 1] == (byte)'I') && (bytFile[i + 2] == (byte)'L'))
                    {
                        // j is the header start and becomes the offset for the conversion below.
                        j = i - 3; // start index of Tag
                    }
                }

                if ((bytFile[i] == (byte)'A') && (bytFile[i + 1] == (byte)'R') && (bytFile[i + 2] == (byte)'T'))
                {
                    // Moves i to the first ':' after "ART".
                    do
                    {
                        i++;
                    }
                    while (i + 1 < fileSize && bytFile[i] != ':');

                    // The window ends 10 bytes past ART's ':', which leaves room for the ART
                    // value, or at the last byte of the file.
                    k = Math.Min(i + 10, fileSize - 1);

                    // The window length is k - j + 1 bytes, capped at 254. Example: j = 100 and
                    // ':' at 300 give k = 310 and a length of 211. With ':' at 400 the length
                    // would be 311, so 254 is used.
                    if ((k - j) <= 254)
                    {
                        first = k - j + 1;
                    }
                    else
                    {
                        first = 254;
                    }


                    // Widens each byte to a UTF-16 char so that string searches can be used. Bytes
                    // outside ASCII become '?'.
                    bytUTF16 = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, bytFile, j, first);
                    strUTF = Encoding.Unicode.GetString(bytUTF16, 0, bytUTF16.Length);

                    // IndexOf finds the first match in the window, so the tag name is matched
                    // wherever it first appears, even inside an earlier tag.
                    first = strUTF.IndexOf(TagName);
                    if (first != -1)
                    {
                        first = strUTF.IndexOf(":", first);
                        if (first != -1)
                        {
                            next = strUTF.IndexOf(";", first);
                            if (next != -1)
                            {
                                strUTF = strUTF.Substring(first + 1, next - first - 1);
                                return strUTF;
                            }
                            else if (tag == TagFileSystem.VER)
                            {
                                next = strUTF.Length;
                                strUTF = strUTF.Substring(first + 1, next - first - 1);
                                return strUTF;
                            }
                            else
                            {
                                logger.Append("Error: GetTagData: Tag " + TagName + " not found\r\n");
                            }
                        }
                        else
                        {
                            logger.Append("Error: GetTagData: Tag " + TagName + " not found\r\n");
                        }
                    }
                    else
                    {
                        logger.Append("Error: GetTagData: Tag " + TagName + " not found\r\n");
                    }
                    // The tag is not in the header, so the window text is no value of it.
                    strUTF = "";
                }

                i++;
            }

            return strUTF;
        }

        /// <summary>
        /// Returns the value of the module attribute in "&lt;model module=...&gt;", or "" when it
        /// is absent. Example: &lt;model module="Boot"&gt; gives "Boot". The + 1 skips the opening
        /// quote, and end - start - 1 drops the closing quote before '&gt;'.
        /// </summary>
        private string GetModuleName(string xmlString)
        {
            string ModuleName = "";
            int start = 0;
            int end = 0;

            start = xmlString.IndexOf("<model module=");
            if (start != -1)
            {
                end = xmlString.IndexOf(">", start);
                if (end != -1)
                {
                    start = start + "<model module=".Length + 1;
                    ModuleName = xmlString.Substring(start, end - start - 1);
                }
            }   
            return ModuleName;
        }

        /// <summary>
        /// Sends the version query and retries once when the first reply is empty. The result is
        /// the two reply bytes written as decimal text and joined, e.g. bytes 4 and 12 give "412".
        /// The port is open from the query to the reply.
        /// </summary>
        private string GetFirmwareVersion()
        {
            byte[] data = new byte[2];
            String strFirmwareVersion = "";

            byte[] getVersionCmd = { 27, 5, 7 };

            if (PortName.Length != 0)
            {
                // open com port
                if (Open())
                {
                    logger.Append("GetFirmwareVersion Open port: " + PortName + "\r\n");
                }

                if (WriteToPrinter(getVersionCmd, getVersionCmd.Length))
                {
                    data = ReadBytesFromPrinter(2);
                    if (data.Length == 0)
                    {
                        if (WriteToPrinter(getVersionCmd, getVersionCmd.Length))
                        {
                            data = ReadBytesFromPrinter(2);
                        }
                    }
                    strFirmwareVersion = data[0].ToString() + data[1].ToString();
                }
                else
                {
                    logger.Append("Error: Write status command failed!\r\n");
                }

                // Close Com port
                if (Close())
                {
                    logger.Append("GetFirmwareVersion Close port: " + PortName + "\r\n");
                }
            }
            else
            {
                logger.Append("Error: No Printer port!\r\n");
            }  
            
            return strFirmwareVersion;
        }

        /// <summary>
        /// Returns false for a "Boot" module or any unknown module name. Because ret starts as
        /// true, it also returns true when the port name is empty, the port cannot be opened, or
        /// the query write fails.
        /// </summary>
        private bool CheckIfPrinterIsInApplicationMode()
        {
            bool ret = true;
            String xmlString;
            String moduleName;
            byte[] getModuleInfoCmd = { 27, 5, 1 };

            if (PortName.Length != 0)
            {
                // open com port
                if (Open())
                {
                    logger.Append("CheckIfPrinter... Open port: " + PortName + "\r\n");

                    if (WriteToPrinter(getModuleInfoCmd, getModuleInfoCmd.Length))
                    {
                        xmlString = ReadStringFromPrinter();
                        if (xmlString.Length == 0)
                        {
                            if (WriteToPrinter(getModuleInfoCmd, getModuleInfoCmd.Length))
                            {
                                xmlString = ReadStringFromPrinter();
                            }
                        }

                        moduleName = GetModuleName(xmlString);

                        if (moduleName.IndexOf("Application") != -1)
                        {
                            ret = true;
                            logger.Append("Printer in Application\r\n");
                        }
                        else if (moduleName.IndexOf("Boot") != -1)
                        {
                            ret = false;
                            logger.Append("Printer in Boot\r\n");
                        }
                        else
                        {
                            ret = false;
                            logger.Append("Error: Printer in not Application or Boot\r\n");
                        }
                    }
                    else
                    {
                        logger.Append("Error: Write status command failed!\r\n");
                    }

                    // Close Com port
                    if (Close())
                    {
                        logger.Append("CheckIfPrinter... Close port: " + PortName + "\r\n");
                    }
                }
            }
            else
            {
                logger.Append("Error: No Printer port!\r\n");
            }

            return ret;

        }

        /// <summary>
        /// Order matters: start command, 500 ms pause, image, close, then at least 10 s for the
        /// printer to verify and burn. Failures are only logged; the caller is not told.
        /// </summary>
        private void SendFWToPrinter(ref byte[] bytFirmware, int filesize)
        {
            byte[] start_dl = { 27, 0 };

            if (PortName.Length != 0)
            { 
                logger.Append("Send FW to Printer!\r\n");

                // open com port
                if (Open())
                {
                    logger.Append("SendFWToPrinter Open port: " + PortName + "\r\n");

                    // send start FW Download command
                    if (WriteToPrinter(start_dl, start_dl.Length))
                    {
                        Thread.Sleep(500);
                        // Write FW to printer
                        if (!WriteToPrinter(bytFirmware, filesize))
                        {
                            logger.Append("Error: Write FW failed!\r\n");
                        }
                    }
                    else
                    {
                        logger.Append("Error: Write start FW download command failed!\r\n");
                    }

                    // Close Com port
                    if (Close())
                    {
                        logger.Append("SendFWToPrinter Close port: " + PortName + "\r\n");
                    }

                    logger.Append("Wait 10 seconds for burning firmware\r\n");
                    Thread.Sleep(10000); // wait for as minimum 10 seconds for Printer to verify and burn the FW Flash
                }
                else
                {
                    logger.Append("Error: Open port " + PortName + " failed!\r\n");
                }
            }
            else
            {
                logger.Append("Error: No Printer port!\r\n");
            }

        }

        /// <summary>
        /// Sends the reset command on a freshly opened port. Failures are only logged.
        /// </summary>
        private void ResetPrinter()
        {
            byte[] reset = { 27, 0x3F };

            logger.Append("Reset Printer!\r\n");

            if (PortName.Length != 0)
            {
                // open com port
                if (Open())
                {
                    logger.Append("ResetPrinter Open port: " + PortName + "\r\n");

                    // send reset command
                    if (!WriteToPrinter(reset, reset.Length))
                    {
                        logger.Append("Error: Write Reset failed!\r\n");
                    }

                    // Close Com port
                    if (Close())
                    {
                        logger.Append("ResetPrinter Close port: " + PortName + "\r\n");
                    }
                }
                else
                {
                    logger.Append("Error: Open port " + PortName + " failed!\r\n");
                }
            }
            else
            {
                logger.Append("Error: No Printer port!\r\n");
            }

        }

        /// <summary>
        /// Writes the whole log to "&lt;name&gt;.log", replacing any existing file. A null or empty
        /// name falls back to the default base name. ".log" is always appended, so "fw.log" becomes
        /// "fw.log.log".
        /// </summary>
        private void WriteLogFile(String logFileName)
        {
            string strFileName = logFileName;

            if ((strFileName == null) || (strFileName.Length == 0))
            {
                strFileName = "TTP2030Firmware";
            }

            FileStream fs = new FileStream(strFileName + ".log", FileMode.Create);
            StreamWriter file = new StreamWriter(fs);

            file.Write(logger);

            file.Close();
            fs.Close();
        }

        /// <summary>
        /// Returns the printer version text read last. It returns "" when the file name is empty or
        /// a tag check fails before the version is queried. If File.Open throws, the exception
        /// propagates and no log file is written.
        /// </summary>
        public string LoadFirmwareToPrinter(String PortName, String FirmwareFileName, String logFileName)
        {
            // The parameters hide the fields of the same name, so "this." is required here.
            this.PortName = PortName;
            this.FirmwareFileName = FirmwareFileName;

            logger = new StringBuilder();

            string strFirmware;
            string strPrinterFirmware = "";

            int first = -1;

            if (FirmwareFileName.Length != 0)
            {
                logger.Append("Download FW to Printer!\r\n");
                FileStream myFileStream = File.Open(FirmwareFileName, FileMode.Open);
                // The whole image is held in memory, and the cast assumes it fits in an int.
                int fileLength = (int)myFileStream.Length;

                BinaryReader br = new BinaryReader(myFileStream);
                byte[] fileData = new byte[fileLength];
                int index = -1;

                // read the contents of the file and dump it to fileData
                fileData = br.ReadBytes(fileLength);

                // close the reader and stream
                br.Close();
                myFileStream.Close();

                // test if file is a extcmp firmware file
                strFirmware = GetTagData(TagFileSystem.MOD, ref fileData, fileLength);
              
                logger.Append("Tag String: " + strFirmware);

                if (strFirmware != null)
                {
                    first = strFirmware.IndexOf("TTP 20x0"); // look if it is firmware for the TTP 20x0 printer family ?
                }

                if (first != -1) // test if product is right
                {
                    // test if file is a firmware file
                    strFirmware = GetTagData(TagFileSystem.tagFILETYPE, ref fileData, fileLength);
                    logger.Append("Tag Data: " + strFirmware);

                    first = strFirmware.IndexOf("APP");

                    // test if file is a firmware file
                    if (first != -1)
                    {
                        // get firmware version
                        strFirmware = GetTagData(TagFileSystem.VER, ref fileData, fileLength);

                        // new m_file converted from ASCII and trimmed
                        index = strFirmware.IndexOf('\0');
                        // The VER window can run past the value into NUL padding, so the text is
                        // cut at the first NUL.
                        if (index != -1)
                        {
                            strFirmware = strFirmware.Substring(0, index);
                        }

                        logger.Append("File Firmware version: " + strFirmware + "\r\n");

                        strPrinterFirmware = GetFirmwareVersion();

                        logger.Append("Printer Firmware version: " + strPrinterFirmware + "\r\n");

                        // The image is sent only when the file version differs from the printer's.
                        if (strFirmware.Equals(strPrinterFirmware) == false)
                        {
                            SendFWToPrinter(ref fileData, fileLength);
                        
                            // The total wait after sending is about 70 s: 10 s inside
                            // SendFWToPrinter plus this 60 s.
                            Thread.Sleep(60000); // wait for as minimum 60 seconds for Printer to burn the FW Flash
                            
                            // Read again so the returned value reflects the printer after the
                            // update.
                            strPrinterFirmware = GetFirmwareVersion();

                            logger.Append("Printer Firmware version: " + strPrinterFirmware + "\r\n");
                        }
                    }
                }

            }
            else
            {
                logger.Append("Error: No firmware selected!\r\n");
            }

            WriteLogFile(logFileName);

            return strPrinterFirmware;
        }
    }
}
