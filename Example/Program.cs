using System;
using System.Collections;
using System.Drawing;
using Zebra.KR;

namespace Example
{
    /// <summary>
    /// A caller of the printer library: for the port on its command line it prints the printer's
    /// status, serial number and settings, prints the configuration label both ways, and prints
    /// a bitmap file when one is given.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Example.exe PORT [BITMAP]");
                return;
            }
            KRConfig config = new KRConfig(args[0]);

            Console.WriteLine("Status: 0x" + config.GetStatus().ToString("X2"));
            Console.WriteLine("Serial number: " + config.GetSerialNumber());

            KRSettings settings = new KRSettings();
            ArrayList names = settings.GetSettings();
            names.Sort();
            Console.WriteLine("Settings:");
            foreach (string name in names)
                Console.WriteLine("  " + name + " = " + settings.GetSetting(name).Value());

            string xml = config.getConfigSheetsXMLFromPrinter();
            Int32[] parameters = config.getParameters(xml);
            string[] configItems = config.getConfig(xml);
            config.printParameterAndConfigFromBitmap(parameters, configItems);
            Console.WriteLine("Configuration label printed as a bitmap.");
            config.createAndPrintConfigLabelViaDC(parameters, configItems);
            Console.WriteLine("Configuration label printed through the printer's driver.");

            if (args.Length > 1)
            {
                using (Bitmap bitmap = new Bitmap(args[1]))
                    config.PrintBitmap(bitmap);
                Console.WriteLine("Printed " + args[1] + ".");
            }
        }
    }
}
