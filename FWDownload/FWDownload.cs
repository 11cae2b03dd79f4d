/*
 * Windows Forms front end that lists the machine's LPT printer ports, lets the user pick a .bin
 * firmware file, and passes both to KRFirmwareLoader, showing progress lines in a list box. The
 * constructor builds the controls and then fills the port combo box from the registry. The two
 * button handlers share state through the combo box selection and the firmwareName label text,
 * which holds a fixed placeholder until a file is chosen. LoadCommandLine skips the UI and uses
 * the public PortName and FirmwareFileName fields, which the caller must set first.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Zebra.KR;

using System.Text;
using System.IO;


namespace FWDownload
{
	/// <summary>
	/// Main form for the printer firmware download.
	/// </summary>
	public class FWDownload : System.Windows.Forms.Form
	{
		private const int NO_ERROR = 0x00000000;

		private const int ERROR_CRC = 0x00000017;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.ComboBox printerPort;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button selectFrimware;
		private System.Windows.Forms.Label firmwareName;
		private System.Windows.Forms.Button downloadFirmware;
		private System.Windows.Forms.ListBox downloadInfo;
        public string FirmwareFileName;
        public string PortName;

		private enum TagFileSystem : int
		{
			tagFILETYPE = 0,
			MOD = 1,
			TAR = 2,
			VER = 3,
			REV = 4,
			ART = 5,
		}

		/// <summary>
		/// Each value under HKLM\Printers\Ports whose data contains "LPT" is added as an item. If
		/// "LPT1:" is not among them, "No Printer" is appended and index 0 is selected. So with
		/// only "LPT2:" found, the list becomes {"LPT2:", "No Printer"} and "LPT2:" is selected.
		/// Any exception, including a missing key, is shown in a message box instead of being
		/// thrown.
		/// </summary>
		void initializePorts()
		{
			// initialize list of printer ports & set to LPT1 if available
			try
			{
                Microsoft.Win32.RegistryKey rkLM = Microsoft.Win32.Registry.LocalMachine;
                Microsoft.Win32.RegistryKey ports = rkLM.OpenSubKey("Printers\\Ports");

                foreach (String name in ports.GetValueNames())
                {
                    String value = ports.GetValue(name).ToString();
                    if (value.IndexOf("LPT", 0) != -1)
                        printerPort.Items.Add(value);
                }
                ports.Close();
                int index = printerPort.Items.IndexOf("LPT1:");
                if (index != -1)
                {
                    printerPort.SelectedIndex = index;
                }
                else
                {
                    printerPort.Items.Add("No Printer");
                    printerPort.SelectedIndex = 0;
                }
                printerPort.Update();

			}
			catch (Exception e)
			{
				MessageBox.Show("Error: " + e.Message,null,MessageBoxButtons.OK,MessageBoxIcon.Exclamation,MessageBoxDefaultButton.Button1);
			}
		}
		public FWDownload()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Runs after InitializeComponent because it fills the printerPort control created
			// there.
			initializePorts();
		}
        /// <summary>
        /// PortName must be non-null and FirmwareFileName set beforehand. The loader's return value
        /// is ignored here.
        /// </summary>
        public void LoadCommandLine()
        {
            if (PortName.Length != 0)
            {
                KRFirmwareLoader krLoader = new KRFirmwareLoader(PortName);
                krLoader.LoadFirmwareToPrinter(PortName, FirmwareFileName, "TTP2030Firmware");
            }
        }
        /// <summary>
        /// Each list box item is read by selecting it in turn, which leaves the last item selected.
        /// An existing logFileName + ".log" is overwritten.
        /// </summary>
        private void WriteLogFile(string logFileName)
        {
            StringBuilder logText = new StringBuilder();
            string logTemp = "";
            FileStream fileLog = new FileStream(logFileName + ".log", FileMode.Create);
            int logEntryCount = downloadInfo.Items.Count;
            for (int i = 0; i < logEntryCount; i++)
            {
                downloadInfo.SelectedIndex = i;
                logTemp = downloadInfo.SelectedItem.ToString();
                logText.Append(logTemp);
                logText.Append("\r\n");
            }
            StreamWriter fsLog = new StreamWriter(fileLog);
            fsLog.Write(logText);
            fsLog.Close();
            fileLog.Close();
        }

		private void selectFrimware_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.InitialDirectory = @"c:\" ;
			dlg.Filter = "Firmware files (*.bin)|*.bin";
			dlg.FilterIndex = 1;

           
			// Port text must contain "LPT", so the "No Printer" entry stops the file dialog from
			// opening.
			if (printerPort.Text.IndexOf("LPT") != -1)
			{
				downloadInfo.Items.Add("Printer Port: "+printerPort.Text.ToString());
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					// Set firmware name label
					firmwareName.Text = dlg.FileName;
					// Show firmware name
					downloadInfo.Items.Add("Load Firmware: " +firmwareName.Text.ToString());
				}
			}
			else
			{
				downloadInfo.Items.Add("Error: No Printer selected!");
			}
									
		}

		private void downloadFirmware_Click(object sender, System.EventArgs e)
		{
			String krResult = "";
            // An empty string stands in for no selection, so the Contains check below fails
            // cleanly.
            PortName = printerPort.SelectedItem != null ? printerPort.SelectedItem.ToString() : "";
			downloadInfo.Items.Clear();
            if (PortName.Contains("LPT"))
			{
				// The label keeps the text set in InitializeComponent until a file is chosen, so
				// this comparison detects that no firmware was picked.
				if(!firmwareName.Text.Equals("no firmware selected"))
				{
                    KRFirmwareLoader krLoader = new KRFirmwareLoader(PortName);
					downloadInfo.Items.Add("Loading Firmware to Printer.");
                    downloadInfo.Items.Add("This may take 60 seconds.");
                    // Repaints the list before LoadFirmwareToPrinter blocks the UI thread, so the
                    // status lines are visible while it runs.
                    downloadInfo.Update();

                    // The returned string is shown as the printer firmware version.
                    krResult = krLoader.LoadFirmwareToPrinter(PortName, firmwareName.Text, "TTP2030Firmware");
					downloadInfo.Items.Add("Finished!");
					downloadInfo.Items.Add("Printer Firmware version " + krResult);
                    downloadInfo.Update();
				}
				else
				{
					downloadInfo.Items.Add("Please select a valid Firmware");
                    downloadInfo.Update();
				}
			}
			else
			{
				downloadInfo.Items.Add("Please select a valid Port");
                downloadInfo.Update();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FWDownload));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.printerPort = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.selectFrimware = new System.Windows.Forms.Button();
			this.firmwareName = new System.Windows.Forms.Label();
			this.downloadFirmware = new System.Windows.Forms.Button();
			this.downloadInfo = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// printerPort
			// 
			this.printerPort.Location = new System.Drawing.Point(121, 25);
			this.printerPort.Name = "printerPort";
			this.printerPort.Size = new System.Drawing.Size(100, 23);
			this.printerPort.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 25);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 20);
			this.label1.Text = "Select Port";
			// 
			// selectFrimware
			// 
			this.selectFrimware.Location = new System.Drawing.Point(8, 70);
			this.selectFrimware.Name = "selectFrimware";
			this.selectFrimware.Size = new System.Drawing.Size(100, 20);
			this.selectFrimware.TabIndex = 2;
			this.selectFrimware.Text = "Select FW";
			this.selectFrimware.Click += new System.EventHandler(this.selectFrimware_Click);
			// 
			// firmwareName
			// 
			this.firmwareName.Location = new System.Drawing.Point(116, 69);
			this.firmwareName.Name = "firmwareName";
			this.firmwareName.Size = new System.Drawing.Size(159, 39);
			this.firmwareName.Text = "no firmware selected";
			// 
			// downloadFirmware
			// 
			this.downloadFirmware.Location = new System.Drawing.Point(8, 109);
			this.downloadFirmware.Name = "downloadFirmware";
			this.downloadFirmware.Size = new System.Drawing.Size(100, 20);
			this.downloadFirmware.TabIndex = 4;
			this.downloadFirmware.Text = "Download";
			this.downloadFirmware.Click += new System.EventHandler(this.downloadFirmware_Click);
			// 
			// downloadInfo
			// 
			this.downloadInfo.Location = new System.Drawing.Point(10, 147);
			this.downloadInfo.Name = "downloadInfo";
			this.downloadInfo.Size = new System.Drawing.Size(257, 130);
			this.downloadInfo.TabIndex = 5;
			// 
			// FWDownload
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(278, 328);
			this.Controls.Add(this.downloadInfo);
			this.Controls.Add(this.downloadFirmware);
			this.Controls.Add(this.firmwareName);
			this.Controls.Add(this.selectFrimware);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.printerPort);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "FWDownload";
			this.Text = "TTP 2030 Firmware Download";
			this.ResumeLayout(false);
		}
	}
}
