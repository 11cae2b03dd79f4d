/*
 * Talks to a printer through a native port library. Open gets a handle that every later call
 * passes back, and Close releases it and sets it back to -1, which IsOpen treats as closed. Write
 * and WriteString send bytes or text. The Read overloads and ReadString build the reply by calling
 * the native read again and again and appending each chunk. GetParameters sends a four-byte
 * request through Write and takes the answer from Read, so the port must be open first. Most
 * methods catch failures and report them as false or a zero count, but Open and ReadString throw
 * instead.
 */
using System;
using System.Text;
namespace Zebra.KR.Common
{

    /// <summary>
    /// Holds one native handle in m_hPrinter, and every send, read, status and close call uses it,
    /// so only one port is open per instance at a time.
    /// </summary>
    class Printer : IPrinter
    {
        [System.Runtime.InteropServices.DllImport("TTPPort.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int PrinterOpen(String sPort);

        [System.Runtime.InteropServices.DllImport("TTPPort.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool PrinterSend(int h, byte[] lpBuffer, int dwBytes);

        /// <summary>
        /// This overload passes text as ANSI. WriteString gives the string's character count as
        /// dwBytes.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("TTPPort.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool PrinterSend(int h, String lpBuffer, int dwBytes);

        [System.Runtime.InteropServices.DllImport("TTPPort.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool PrinterRead(int h, String lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead);

        [System.Runtime.InteropServices.DllImport("TTPPort.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool PrinterRead(int h, byte[] lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead);
        
        [System.Runtime.InteropServices.DllImport("TTPPort.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern bool PrinterRead(int h, StringBuilder lpBuffer, int nNumberOfBytesToRead, ref int lpNumberOfBytesRead);

        [System.Runtime.InteropServices.DllImport("TTPPort.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void PrinterClose(int h);

        [System.Runtime.InteropServices.DllImport("TTPPort.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int GetPrinterStatus(int hPrinter, ref byte status);

        /// <summary>
        /// -1 means no open port. Open stores whatever PrinterOpen returns, and Close resets the
        /// handle to -1.
        /// </summary>
        private int m_hPrinter = -1;
        public String m_sPort = "";

        // *****************************************************************
        public Printer() { }
        // *****************************************************************
  
        private bool GetParam(byte param, ref byte[] value)
        {
            bool retVal = false;

            // A four-byte request. GetParam overwrites its last byte with the caller's param
            // before sending.
            byte[] temp = { 0x1B, 0x05, (byte)'P', 0x00 };

            try
            {
                // The reply buffer is 1025 bytes, so a successful GetParam hands back an array of
                // exactly that size, whatever the reply length.
                byte[] tempvalue = new byte[1025];
                int bytesRead = 0;

                temp[3] = param;

                // The reply is read only if the request was sent. A failed Write skips the read
                // and leaves value untouched.
                if (Write(temp, temp.Length))
                {
                    bytesRead = Read(ref tempvalue);

                    // Returns true only when the printer answered. Otherwise value keeps what the
                    // caller passed in.
                    if (bytesRead > 0)
                    {
                        value = (byte[])tempvalue.Clone();
                        retVal = true;
                    }
                }
            }
            catch { }

            return retVal;
        }
        // *****************************************************************
        public bool Open(String port)
        {
            bool retVal = false;

            try
            {
                // On failure the -1 handle is stored, so IsOpen stays false and other calls pass
                // -1.
                m_hPrinter = PrinterOpen(port);
                if (m_hPrinter != -1)
                    retVal = true;
            }
            catch (Exception e) { throw new Exception(e.Message); }

            return retVal;
        }
        // *****************************************************************
        public int Read(ref byte[] data)
        {
            // iBytesRead is the size of the last chunk, and tBytesRead is the running total, which
            // is also where the next chunk is written in data.
            int iBytesRead = 0;
            int tBytesRead = 0;
            byte[] tBuffer = new byte[1024];

            try
            {
                // Reads 1024-byte chunks until a call reports zero bytes. For example, chunks of
                // 1024, 300 and 0 fill data[0..1323] and return 1324.
                do
                {
                    if (PrinterRead(m_hPrinter, tBuffer, 1024, ref iBytesRead) && iBytesRead != 0)
                    {
                        for (int i = 0; i < iBytesRead; i++)
                            data[i + tBytesRead] = tBuffer[i];
                        tBytesRead += iBytesRead;
                    }
                }
                while (iBytesRead != 0);
            }
            catch (Exception)
            {
                // do nothing
            }
            return tBytesRead;
        }
        // *****************************************************************
        public int Read(ref byte[] data, int bytesToRead)
        {
            int iBytesRead = 0;
            int tBytesRead = 0;
            // Each call asks only for the bytes still missing, so the total never goes past
            // bytesToRead.
            byte[] tBuffer = new byte[bytesToRead];

            try
            {
                do
                {
                    // Each chunk goes after the bytes already read, until bytesToRead have come.
                    if (tBytesRead < bytesToRead && PrinterRead(m_hPrinter, tBuffer, bytesToRead - tBytesRead, ref iBytesRead))
                    {
                        Array.Copy(tBuffer, 0, data, tBytesRead, iBytesRead);
                        tBytesRead += iBytesRead;
                    }
                    else
                    {
                        // Reaching bytesToRead, or a failed read, forces the exit. For a 100-byte
                        // request answered with 60 and then 40 bytes, the third pass lands here
                        // and the method returns 100.
                        iBytesRead = 0;
                    }
                }
                while (iBytesRead != 0);
            }
            catch (Exception)
            {
                // do nothing
            }
            return tBytesRead;
        }
        // *****************************************************************
        public String ReadString()
        {
            int iBytesRead = 0;
            StringBuilder sb = new StringBuilder();
            // The 512-byte buffer is reused for every chunk, so bytes past iBytesRead are left
            // over from earlier reads.
            byte[] data = new byte[512];
            data.Initialize();

            try
            {
                do
                {
                    if (PrinterRead(m_hPrinter, data, 512, ref iBytesRead))
                    {
                        // The whole buffer is decoded as ASCII each time, so bytes above 0x7F turn
                        // into '?'.
                        byte[] asciiData = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, data);
                        char[] charData = Encoding.Unicode.GetChars(asciiData);
                        String result = new String(charData);

                        // Keeps only this read's characters and drops the stale tail left in the
                        // reused buffer.
                        result = result.Substring(0, iBytesRead);
                        sb.Append(result);

                        String t = sb.ToString();
                        // Stops once the collected text holds the closing tag. A closing tag with
                        // no opening tag in the text is treated as a failed read and thrown.
                        if (t.IndexOf("</zebra-eltron-personality>") != -1)
                        {
                            if (t.IndexOf("<zebra-eltron-personality>") == -1)
                            {
                                throw new Exception("Error reading XML data from printer");
                            }
                            else
                            {
                                iBytesRead = 0;
                            }
                        }
                    }
                }
                while (iBytesRead != 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return (sb.ToString());
        }
        // *****************************************************************
        public bool Write(byte[] data, int length)
        {
            // Returns true only when the native send reports success. An exception also gives
            // false.
            bool retVal = false;

            try
            {
                if (PrinterSend(m_hPrinter, data, length))
                    retVal = true;
            }
            catch (Exception)
            {
                // do nothing
            }

            return retVal;
        }
        // *****************************************************************
        public bool WriteString(String data)
        {
            bool retVal = false;

            try
            {
                // A null string throws inside the try, so the method returns false.
                if (PrinterSend(m_hPrinter, data, data.Length))
                    retVal = true;
            }
            catch (Exception)
            {
                // do nothing
            }

            return retVal;
        }
        // *****************************************************************
        public void GetStatus(ref byte status)
        {
            try
            {
                // The native return code is not used. If the call throws, status keeps the value
                // the caller passed in.
                GetPrinterStatus(m_hPrinter, ref status);
            }
            catch (Exception)
            {
                // do nothing
            }
        }
        // *****************************************************************
        #region IPrinter Members
        void IPrinter.GetPrinterStatus(ref byte status)
        {
            // The interface member just forwards to GetStatus, so both names behave the same.
            GetStatus(ref status);
        }
        #endregion
        // *****************************************************************
        public bool Close()
        {
            bool retVal = false;

            try
            {
                // If PrinterClose throws, the handle is not reset and the method returns false.
                PrinterClose(m_hPrinter);
                m_hPrinter = -1;
                retVal = true;
            }
            catch (Exception)
            {
                // do nothing
            }

            return retVal;
        }
        // *****************************************************************
        public bool IsOpen()
        {
            return m_hPrinter != -1;
        }
        // *****************************************************************
        public bool GetParameters(ref byte[] values)
        {
            bool retVal = false;

            // GetParam succeeds only with a copy of its own 1025-byte buffer, so a success here
            // hands back 1025 bytes.
            byte[] tempvalues = new byte[1025];

            if (GetParam(0x00, ref tempvalues))
            {
                if (tempvalues != null)
                {
                    // The caller gets its own copy of the 1025-byte reply.
                    values = (byte[])tempvalues.Clone();
                    retVal = true;
                }
            }

            return retVal;
        }
    }
}
