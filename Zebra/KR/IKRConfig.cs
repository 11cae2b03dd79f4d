// KRConfig.cs

using System.Drawing;
using Zebra.Drawing;

namespace Zebra.KR
{
    public interface IKRConfig
    {
        /// <summary>
        /// Returns false when the write fails; KRFirmwareLoader then logs an error and skips
        /// reading the reply.
        /// </summary>
        bool WriteToPrinter(byte[] data, int length);
        /// <summary>
        /// An empty array means no reply, and the firmware version query is then sent once more.
        /// </summary>
        byte[] ReadBytesFromPrinter(int bytesToRead);
        byte GetStatus();

        void PrintConfigSheet();
        void FeedOneReceipt();

        void SetContinuousMode();
        void SetBmMode();
        void DisableActiveStatus();
        void SaveParameter();
        int PrintBitmap(Bitmap bitmapToPrint);

        string GetSerialNumber();
        string getConfigSheetsXMLFromPrinter();
        void ClearKioskPresenter();
        void SendPrnFileToPrinter(byte[] byteArray);
    }
}
