/*
 * Declares a printer link opened by port name that sends and reads bytes; its status is one byte.
 */
using System;
using KRPrinterStatus = System.Byte;

namespace Zebra.KR.Common
{
    internal interface IPrinter
    {
        bool Open(string port);

        bool Write(byte[] data, Int32 length);
        int Read(ref byte[] data);
    	bool Close();
        bool IsOpen();

        void GetPrinterStatus(ref KRPrinterStatus status);
    }
}
