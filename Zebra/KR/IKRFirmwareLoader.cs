// IKRFirmwareLoader.cs   

using System;


namespace Zebra.KR
{
    public interface IKRFirmwareLoader
    {
        /// <summary>
        /// Returns the printer's reported version, or empty when the file is rejected.
        /// </summary>
        String LoadFirmwareToPrinter(String PortName, String FirmwareFileName, String logFileName);
    }
}
