using System;
using System.Windows.Forms;
using System.Text;
using System.IO;

namespace FWDownload
{
    /// <summary>
    /// Application entry point and command line handling.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Returns the token after the first exact, case-sensitive match, or null if the flag is
        /// absent or last. With {"/P","LPT1:","/F","fw.bin"}, passing "/P" yields "LPT1:".
        /// </summary>
        public static string getArg(string[] args, string argument)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals(argument))
                {
                    if ((i + 1) >= args.Length)
                    {
                        return null;
                    }
                    return args[i + 1];
                }
            }
            return null;
        }
        public static bool containsArg(string[] args, string argument)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals(argument))
                {
                    return true;
                }
            }
            return false;
        }
        private static void WriteLogFile(string logFileName, StringBuilder logger)
        {
            string fname = logFileName;
            // A null or empty name falls back to "TTP2030Firmware". The .log file is overwritten.
            if ((null == fname) || (0 == fname.Length))
            {
                fname = "TTP2030Firmware";
            }
            FileStream fileLog = new FileStream(fname + ".log", FileMode.Create);
            StreamWriter fsLog = new StreamWriter(fileLog);
            fsLog.Write(logger);
            fsLog.Close();
            fileLog.Close();
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            StringBuilder strBld = new StringBuilder();

            // No newline is appended here, so the "Port:" entry continues on the same line.
            strBld.Append("Comandline download");

            // Any argument at all selects command-line mode. If /P or /F is missing, nothing is
            // loaded and no log is written.
            if (0 != args.Length)
            {
                FWDownload frm = new FWDownload();
                frm.PortName = getArg(args, "/P");

                if (null != frm.PortName)
                {
                    strBld.Append("Port: " + frm.PortName + "\n");

                    frm.FirmwareFileName = getArg(args, "/F");
                    if (null != frm.FirmwareFileName)
                    {
                        strBld.Append("Firmware: " + frm.FirmwareFileName + "\n");
                        strBld.Append("If you see this the download has failed!\n");

                        // The log is written before LoadCommandLine runs, so the file holds the
                        // "has failed" line whatever the download's outcome.
                        WriteLogFile("TTP2030Firmware", strBld);

                        frm.LoadCommandLine();
                    }
                }
            }
            else
            {
                Application.Run(new FWDownload());
            }
        }
    }
}
