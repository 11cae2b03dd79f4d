using System;
using System.IO;
using System.Linq;
using Xunit;

// The stand-ins' printer folders and the registry are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A printer of the stand-in TTPPort.dll, at a port of its own under $TTP_PRINTERS, answering
    /// as the default printer LPT1 does.
    /// </summary>
    class StandInPrinter
    {
        public readonly string Port;
        public readonly string Folder;

        public StandInPrinter(string port)
        {
            string root = Environment.GetEnvironmentVariable("TTP_PRINTERS");
            Port = port;
            Folder = Path.Combine(root, port.TrimEnd(':'));
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            foreach (string answer in Directory.GetFiles(Path.Combine(root, "LPT1"), "answer-*"))
                File.Copy(answer, Path.Combine(Folder, Path.GetFileName(answer)));
        }

        public byte[] Received
        {
            get
            {
                string path = Path.Combine(Folder, "received.bin");
                return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            }
        }

        public string Xml
        {
            get { return File.ReadAllText(Path.Combine(Folder, "answer-63")); }
        }

        public static int IndexOf(byte[] data, byte[] part, int from = 0)
        {
            for (int i = from; i <= data.Length - part.Length; i++)
                if (data.Skip(i).Take(part.Length).SequenceEqual(part))
                    return i;
            return -1;
        }
    }

    static class StandInRegistry
    {
        /// <summary>
        /// Removes the printer's settings, so that the next KRSettings writes the defaults again.
        /// </summary>
        public static void ResetSettings()
        {
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree("Printers\\Ticket Printer TTP 2030", false);
        }
    }
}
