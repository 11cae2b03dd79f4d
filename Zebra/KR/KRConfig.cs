using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using Zebra.KR.Common;
using Zebra.Drawing;

namespace Zebra.KR
{
	public class KRConfig : IKRConfig
	{
		private const Int32 TA_LEFT = 0;
		private const Int32 TA_RIGHT = 2;
		private const Int32 SRCCOPY = unchecked((int)0x00CC0020);
		private const Int32 TA_CENTER = 6;
		private const Int32 FW_DONTCARE = 0;
		private const Int32 FW_EXTRABOLD = 800;

		private enum CUTMODE
		{
			cm_noCut = 0,
			cm_cutEveryPage = 1,
			cm_cutEndOfDocument = 2
		};

		private enum PAGEMODE
		{
			pm_PageBased = 0,
			pm_RollBased = 1,
			pm_BlackMarkBased = 2
		};

		private enum PRINTERPARAMETER : byte
		{
			SecondaryBurntime = 6,
			PrimaryBurntime = 7,
			MaxPrintSpeed = 8,
			PresenterLoopLength = 9,
			AutoCutAfterFF = 34,
			TofSynch = 35,
			DocumentMode = 36,
			PageLength = 37,
			PageLengthHiByte = 38,
			EjectRetractTimeout = 45,
			WallCompensation = 47,
			PrintWidth = 48,
			AdvanceBeforeCut = 49,
			PartialCutLength = 60,
			StatusMode = 65,
			StatusProtocol = 66,
			InformationLevel = 67,
			KeepAliveTimeout = 75
		};

		private IKRSetting CutMode;
		private IKRSetting PageMode;
		private IKRSetting ContextHeight;
		private IKRSetting Darkness;
		private IKRSetting PrimaryPulseTime;
		private IKRSetting SecondaryPulseTime;
		private IKRSetting PartialCutWidth;
		private IKRSetting EjectLength;
		private IKRSetting TopMargin;
		private IKRSetting BottomMargin;
		private IKRSetting ClearPresenter;
		private IKRSetting ContextWidth;
		private IKRSetting Speed;
		private IKRSetting PresenterLoopLength;
		private IKRSetting PresenterTimeout;
		private IKRSetting PresenterLengthAddition;

		private const Byte ESC = 0x1B;
		private const Byte FormFeed = 0x0C;
		private const Byte CutOnly = 0x1E;
		private const byte ClearPresenterCommand = 0x05;

		Printer m_port = new Printer();
		private Int32 xLeftMargin = 30;
		private Int32 cyLineHeight;
		private Int32 xTextRight;

		public KRConfig(string port)
		{
			m_port.m_sPort = port;
		}

		protected Boolean Close()
		{
			try
			{
				return m_port.Close();
			}
			catch (Exception ex)
			{
				throw (ex);
			}
		}

		protected Boolean Open()
		{
			try
			{
				return m_port.Open(m_port.m_sPort);
			}
			catch (Exception ex)
			{
				throw (ex);
			}
		}

		public Byte GetStatus()
		{
			Byte status = 0x00;

			if (Open())
			{
				try
				{
					m_port.GetStatus(ref status);
					Close();
				}
				catch (Exception ex)
				{
					throw (ex);
				}
				finally
				{
					if (m_port.IsOpen())
					{
						Close();
					}
				}
			}
			else
			{
				throw new Exception("Error connecting to printer");
			}
			return status;
		}

		public string getConfigSheetsXMLFromPrinter()
		{
			Byte[] getConfigData = new Byte[] {
				ESC, 0x26, 0x70, 0x42, 0x01, //Formatting command for binary mode
				ESC, 0x26, 0x50, 0x43, 0x0a, //Fomatting command for ending a configuration session (this is needed even though we did not start one.
				ESC, 0x05, 0x51, 0x00,  //Program Interrupt Call > Clear the XML response buffer
				ESC, 0x05, 0x63,        //Program Interrupt Call > Capture Configuration Settings (in XML)
			};
			if (Open())
			{
				string xmlString = "";
				try
				{
					WriteToPrinter(getConfigData, getConfigData.Length);
					xmlString = ReadStringFromPrinter();
					Close();
				}
				catch (Exception ex)
				{
					throw (ex);
				}
				finally
				{
					if (m_port.IsOpen())
					{
						Close();
					}
				}
				return xmlString;
			}
			throw new Exception("Error connecting to printer");
		}

		public Boolean WriteToPrinter(Byte[] data, int length)
		{
			if (m_port.IsOpen())
			{
				try
				{
					return m_port.Write(data, length);
				}
				catch (Exception ex)
				{
					throw (ex);
				}
			}
			else
			{
				if (this.Open())
				{
					Boolean success;
					try
					{
						if (m_port.IsOpen())
						{
							success = m_port.Write(data, length);
						}
						else
						{
							success = false;
						}
					}
					catch (Exception ex)
					{
						throw (ex);
					}
					finally
					{
						if (m_port.IsOpen())
						{
							Close();
						}
					}
					return success;
				}
				throw new Exception("Error connecting to printer");
			}
		}

		public byte[] ReadBytesFromPrinter(int bytesToRead)
		{
			Byte[] response;
			response = new Byte[bytesToRead];
			if (m_port.IsOpen())
			{
				try
				{
					m_port.Read(ref response, bytesToRead);
					return response;
				}
				catch (Exception ex)
				{
					throw (ex);
				}
			}
			else
			{
				if (this.Open())
				{
					try
					{
						if (m_port.IsOpen())
						{
							m_port.Read(ref response, bytesToRead);
							return response;
						}
						return null;
					}
					catch (Exception ex)
					{
						throw (ex);
					}
					finally
					{
						if (m_port.IsOpen())
						{
							Close();
						}
					}
				}
				throw new Exception("Error connecting to printer");
			}
		}

		public string ReadStringFromPrinter()
		{
			if (m_port.IsOpen())
			{
				try
				{
					return m_port.ReadString();
				}
				catch (Exception ex)
				{
					throw (ex);
				}
			}
			else
			{
				if (this.Open())
				{
					try
					{
						if (m_port.IsOpen())
						{
							return m_port.ReadString();
						}
						return null;
					}
					catch (Exception ex)
					{
						throw (ex);
					}
					finally
					{
						if (m_port.IsOpen())
						{
							Close();
						}

					}
				}
				throw new Exception("Error connecting to printer");
			}
		}

		public Boolean WriteStringToPrinter(string data)
		{
			Boolean retVal;
			if (m_port.IsOpen())
			{
				try
				{
					retVal = m_port.WriteString(data);
				}
				catch (Exception ex)
				{
					throw (ex);
				}
			}
			else if (this.Open())
			{
				try
				{
					retVal = m_port.WriteString(data);
				}
				catch (Exception ex)
				{
					throw (ex);
				}
				finally
				{
					if (m_port.IsOpen())
					{
						Close();
					}
				}
			}
			else
			{
				throw new Exception("Error connecting to printer");
			}
			return retVal;
		}

		public void SetBmMode()
		{
			Byte[] bmMode = new Byte[] { ESC, 0x26, 0x50, 0x23, 0x01, ESC, 0x23 };
			if (Open())
			{
				try
				{
					WriteToPrinter(bmMode, bmMode.Length);
				}
				catch (Exception ex)
				{
					throw (ex);
				}
				finally
				{
					Close();
				}
			}
			else
			{
				throw new Exception("Error connecting to printer.");
			}
		}

		public void SetContinuousMode()
		{
			Byte[] continuousMode = new Byte[] { ESC, 0x26, 0x50, 0x23, 0x00, ESC, 0x23 };
			if (Open())
			{
				try
				{
					WriteToPrinter(continuousMode, continuousMode.Length);

				}
				catch (Exception ex)
				{
					throw (ex);
				}
				finally
				{
					Close();
				}
			}
			else
			{
				throw new Exception("Error connecting to printer.");
			}
		}

		public void FeedOneReceipt()
		{
			if (Open())
			{
				Byte[] cutOnly = new Byte[] { CutOnly, 0x5B };
				try
				{
					WriteToPrinter(cutOnly, cutOnly.Length);
				}
				catch (Exception ex)
				{
					throw (ex);
				}
				finally
				{
					Close();
				}
			}
			else
			{
				throw new Exception("Error connecting to printer.");
			}
		}

		private void GetPrinterSettings()
		{
			KRSettings setting = new KRSettings();
			CutMode = setting.GetSetting(KRSettings.CutMode);
			PageMode = setting.GetSetting(KRSettings.PageMode);
			ContextHeight = setting.GetSetting(KRSettings.ContextHeight);
			Darkness = setting.GetSetting(KRSettings.Darkness);
			PrimaryPulseTime = setting.GetSetting(((int)PRINTERPARAMETER.PrimaryBurntime).ToString());
			SecondaryPulseTime = setting.GetSetting(((int)PRINTERPARAMETER.SecondaryBurntime).ToString());
			PartialCutWidth = setting.GetSetting(KRSettings.PartialCutWidth);
			EjectLength = setting.GetSetting(KRSettings.EjectLength);
			TopMargin = setting.GetSetting(KRSettings.TopMargin);
			BottomMargin = setting.GetSetting(KRSettings.BottomMargin);
			ClearPresenter = setting.GetSetting(KRSettings.ClearPresenter);
			ContextWidth = setting.GetSetting(KRSettings.ContextWidth);
			Speed = setting.GetSetting(KRSettings.Speed);
			PresenterLoopLength = setting.GetSetting(KRSettings.PresenterLoopLength);
			PresenterTimeout = setting.GetSetting(KRSettings.PresenterTimeout);
			PresenterLengthAddition = setting.GetSetting(KRSettings.PresenterLengthAddition);

		}

		private void SetupPrinterForPrinting()
		{
			Byte[] command = new Byte[6];
			ShortToByte tmp = new ShortToByte();

			//secondary pulse time
			command[0] = ESC;
			command[1] = 0x26;
			command[2] = 0x70;
			command[3] = (Byte)PRINTERPARAMETER.SecondaryBurntime;
			// Values are cast to Int16; anything outside -32768..32767 wraps silently.
			tmp.iVal = (Int16)SecondaryPulseTime.NumericValue();
			// Parameter commands are ESC & p, the parameter number, then the value high byte
			// first; byte2 of ShortToByte is the high byte on little-endian x86, so it goes at
			// index 4 and byte1 (low) at index 5.
			command[4] = tmp.byte2;
			command[5] = tmp.byte1;
			WriteToPrinter(command, 6);

			//Primary Pulse Time
			command[3] = (Byte)PRINTERPARAMETER.PrimaryBurntime;
			tmp.iVal = (Int16)PrimaryPulseTime.NumericValue();
			command[4] = tmp.byte2;
			command[5] = tmp.byte1;
			WriteToPrinter(command, 6);

			//speed
			command[3] = (Byte)PRINTERPARAMETER.MaxPrintSpeed;
			command[4] = (Byte)Speed.NumericValue();
			// Speed takes a single value byte, so only the first five bytes are sent; the stale
			// byte in command[5] from the previous parameter is never transmitted.
			WriteToPrinter(command, 5);

			//Presenter Loop
			tmp.iVal = (Int16)PresenterLoopLength.NumericValue();
			command[3] = (Byte)PRINTERPARAMETER.PresenterLoopLength;
			command[4] = tmp.byte2;
			command[5] = tmp.byte1;
			WriteToPrinter(command, 6);

			//auto cut after formfeed - false
			command[3] = (Byte)PRINTERPARAMETER.AutoCutAfterFF;
			command[4] = 0x00;
			WriteToPrinter(command, 5);

			//cut mode
			command[3] = (Byte)PRINTERPARAMETER.TofSynch;
			// Only black-mark mode turns on top-of-form synchronisation; page and roll modes both
			// send 0.
			if (PageMode.NumericValue() == (int)PAGEMODE.pm_BlackMarkBased)
				command[4] = 0x01;
			else
				command[4] = 0x00;
			WriteToPrinter(command, 5);


			if (PageMode.NumericValue() == (int)PAGEMODE.pm_PageBased)
			{
				// Page length is the context height minus the top margin, e.g. height 220 with top
				// margin 20 sends 200 as 0x00, 0xC8.
				tmp.iVal = (Int16)(ContextHeight.NumericValue() - (TopMargin.NumericValue())); //current height minus top margin
				command[3] = (Byte)PRINTERPARAMETER.PageLength;
				command[4] = tmp.byte2;
				command[5] = tmp.byte1;
				WriteToPrinter(command, 6);
			}
			else if (PageMode.NumericValue() == (int)PAGEMODE.pm_RollBased)
			{
				tmp.iVal = 92;// default for roll based
				command[3] = (Byte)PRINTERPARAMETER.PageLength;
				command[4] = tmp.byte2;
				command[5] = tmp.byte1;
				WriteToPrinter(command, 6);
			}
			else
			{
				command[3] = (Byte)PRINTERPARAMETER.PageLength;
				tmp.iVal = (Int16)ContextHeight.NumericValue();
				command[4] = tmp.byte2;
				command[5] = tmp.byte1;
				WriteToPrinter(command, 6);
			}

			//Presenter Timeout
			command[3] = (Byte)PRINTERPARAMETER.EjectRetractTimeout;
			tmp.iVal = (short)PresenterTimeout.NumericValue();
			command[4] = tmp.byte2;
			command[5] = tmp.byte1;
			WriteToPrinter(command, 6);

			//Presenter Length Addition
			command[3] = (Byte)PRINTERPARAMETER.WallCompensation;
			// The addition is sent only when it is in 1..600; zero, negative or larger values are
			// written as 0 instead of being clipped.
			if ((PresenterLengthAddition.NumericValue() > 0) & (PresenterLengthAddition.NumericValue() <= 600))
			{
				tmp.iVal = (short)PresenterLengthAddition.NumericValue();
				command[4] = tmp.byte2;
				command[5] = tmp.byte1;
			}
			else
			{
				command[4] = 0x00;
				command[5] = 0x00;
			}
			WriteToPrinter(command, 6);

			// Print width (ContextWidth)
			command[3] = (Byte)PRINTERPARAMETER.PrintWidth;
			// The width is cast to a single byte, so values above 255 wrap around.
			command[4] = (Byte)ContextWidth.NumericValue();
			WriteToPrinter(command, 5);

			//Cut Length and advanving before the actual cut 
			//After two bytes of feed job submited by user, before cutting, Printer advances this specified amount
			command[3] = (Byte)PRINTERPARAMETER.AdvanceBeforeCut;
			command[4] = 0x00;
			WriteToPrinter(command, 5);


		}

		public int PrintBitmap(Bitmap bitmapToPrint)
		{
			KRDrawBitmap printBitmap = new KRDrawBitmap(m_port);
			Int32 writtenBytes = 0;
			if (Open())
			{
				try
				{
					// Settings must be loaded before SetupPrinterForPrinting and
					// AdvancePaperHandling, which dereference the setting fields without null
					// checks.
					GetPrinterSettings();
					SetupPrinterForPrinting();
					writtenBytes = printBitmap.PrintBitmap(bitmapToPrint);
					// Feed, cut and eject are sent after the bitmap data so they act on the page
					// just printed.
					AdvancePaperHandling();
					Close();
				}
				catch (Exception ex)
				{
					throw (ex);
				}
				finally
				{
					if (m_port.IsOpen())
					{
						Close();
					}
				}

			}
			else
			{
				throw new Exception("Error connecting to printer");
			}
			return writtenBytes;
		}

		/// <summary>
		/// Command the printer to move the media line with the mark sensor and advance penn
		/// </summary>
		/// <remarks>
		/// <para>
		/// This moves the media line to the mark sensor. It also advances the Perfect Presenter Pen for PC550.
		/// </para>
		/// </remarks>
		private void AdvancePaperHandling()
		{
			Byte[] FFSequence = new Byte[6];

			//if we are page based we dont want to simply advance the paper to the mark sensor
			//we want to advance past the mark sensor so that we can start printing the next
			//page right after where this last page left off.
			//****** When the printable page is set up with all white space before the print you end up with the whitespace and the print ******
			if (PageMode.NumericValue() != (int)PAGEMODE.pm_BlackMarkBased)
			{
				//advance the paper to the line number below (-1) (0 is it)
				FFSequence[0] = ESC;
				FFSequence[1] = 0x4A;
				FFSequence[2] = 0x60; //Non-Printing Feed 1mm (Feeds paper)
				if (BottomMargin.NumericValue() > 0)// if we have a bottom margin the default is 0
				{
					// A bottom margin of m adds m*8 to 0x60 in one byte, e.g. margin 2 sends 0x70;
					// margins of 20 or more wrap past 0xFF.
					FFSequence[2] = (Byte)(0x60 + BottomMargin.NumericValue() * 8); // We multiple by 8 not sure why right now.  A single byte add works for 1mm.
				}
				WriteToPrinter(FFSequence, 3);
			}

			// End of print command
			// ****  [ESC5]  ====> IMPORTANT TO CUT PERFECT PRESENTER (PC550)
			// **** [ESC 0x1e]  ====> JUST CUT ! IT WILL FIX THE ISSUE WITHPC550, BECAUSE THE CUTTER NEED SOME TIME TO SYNCHRONIZE AFTER THE BITMAP DOWNLOAD *****
			FFSequence[0] = ESC;
			FFSequence[1] = CutOnly;
			if (ClearPresenter.NumericValue() == 1) //Perfect Presenter is connected - PC550
			{
				FFSequence[2] = ESC;
				FFSequence[3] = FormFeed;
				FFSequence[4] = 0x01;
				FFSequence[5] = ClearPresenterCommand;  //this is the presenter reset bit
				WriteToPrinter(FFSequence, 6);

			}
			else
			{
				WriteToPrinter(FFSequence, 2);//Send 0x1B, 0x1E in hex to CUT and complete the PRINT Sequence( we use Document Mode in this case)
				FFSequence[1] = FormFeed;
				// Eject length is sent in chunks of at most 127 per ESC FF command, e.g. 300 sends
				// 127, 127, then 46; zero or negative sends no feed.
				int remainingPagesToAdvance = EjectLength.NumericValue();
				while (((remainingPagesToAdvance) - 127) > 0)
				{
					FFSequence[2] = 0x7F;
					WriteToPrinter(FFSequence, 3);
					remainingPagesToAdvance = ((remainingPagesToAdvance) - 127);
				}
				if (remainingPagesToAdvance > 0)
				{
					FFSequence[2] = (Byte)remainingPagesToAdvance;
					WriteToPrinter(FFSequence, 3);
				}
			}
		}

		public void PrintConfigSheet()
		{
			if (Open())
			{
				Byte[] configSheetCommand = new Byte[] { ESC, 0x50, 0x00 };
				try
				{
					WriteToPrinter(configSheetCommand, configSheetCommand.Length);
				}
				catch (Exception ex)
				{
					throw (ex);
				}
				finally
				{
					Close();
				}
			}
			else
			{
				throw new Exception("Error connecting to printer.");
			}
		}

		public void DisableActiveStatus()
		{
			Byte[] command = new Byte[] { ESC, 0x26, 0x50, 0x41, 0x00, ESC, 0x26, 0x4, 0x00 };
			//ESC&PA<00> = active status disable, followed by ESC&<04><00> = save the parameters
			if (Open())
			{
				WriteToPrinter(command, command.Length);
				Close();
			}
			else
			{
				throw new Exception("Error connecting to printer.");
			}
		}

		public void SaveParameter()
		{
			Byte[] command = new Byte[] { ESC, 0x26, 0x4, 0x00 }; // ESC&<04><00> = to save the parameter. Saves all information that is on the current config card
			if (Open())
			{
				WriteToPrinter(command, command.Length);
				Close();
			}
			else
			{
				throw new Exception("Error connecting to printer.");
			}
		}

		public void printParameterAndConfigFromBitmap(Int32[] parameters, string[] configItems)
		{
			KRDrawBitmap printBitmap = new KRDrawBitmap(m_port);
			Bitmap toBePrinted = printBitmap.DrawParameterAndConfigToBitmap(parameters, configItems);
			PrintBitmap(toBePrinted);
		}

		public void createAndPrintConfigLabelViaDC(
			Int32[] parameters,
			string[] configItems)
		{
			// Get original header size
			KRSettings krSetting = new KRSettings();
			krSetting.Load();
			Int32 origHeaderSize = krSetting.GetSetting(KRSettings.ContextHeight).NumericValue();

			// set the header size to 220 for config sheet creation
			krSetting.UpdateAndSave(KRSettings.ContextHeight, 220);

			// Various stuff
			IntPtr hdc = IntPtr.Zero;
			IntPtr hfontOld = IntPtr.Zero;
			IntPtr hfont = IntPtr.Zero;


			try
			{
				// The sheet is drawn through the printer driver on the same port name, not through
				// the raw command channel.
				hdc = WinIO.CreateDC("TTP2000.dll", "Ticket Printer TTP 2030", m_port.m_sPort, IntPtr.Zero);
				if (hdc != IntPtr.Zero)
				{
					hfont = GdiFont.Create("Tahoma", 11, 0, FW_EXTRABOLD, hdc);
					hfontOld = GdiGraphics.SelectObject(hdc, hfont);
					printText(parameters, krSetting, configItems, hdc);
				}
				else
				{
					throw new Exception();
				}

			}
			catch
			{
				// Every failure, including a missing device context, is replaced by this message
				// and the original exception is discarded.
				throw new Exception("Printer communication failed.");
			}
			finally
			{
				// Restore original CONTEXTHEIGHT value.
				krSetting.UpdateAndSave(KRSettings.ContextHeight, origHeaderSize);

				// Unload the handle, font, and device context.
				GdiGraphics.SelectObject(hdc, hfontOld);
				GdiGraphics.DeleteObject(hfont);
				WinIO.DeleteDC(hdc);
			}

		}

		public Int32[] getParameters(string xmlFromPrinter)
		{
			string error = "";
			// Entries start as parameter ids and are overwritten in place with the values read, so
			// printText depends on this exact order, e.g. index 16 is id 69 and index 18 is id
			// 248.
			Int32[] parameters = { (int)PRINTERPARAMETER.SecondaryBurntime, (int)PRINTERPARAMETER.PrimaryBurntime, (int)PRINTERPARAMETER.MaxPrintSpeed, (int)PRINTERPARAMETER.PresenterLoopLength, (int)PRINTERPARAMETER.TofSynch, (int)PRINTERPARAMETER.PageLength, 39, 40, 41, (int)PRINTERPARAMETER.EjectRetractTimeout, (int)PRINTERPARAMETER.WallCompensation, (int)PRINTERPARAMETER.PrintWidth, 51, (int)PRINTERPARAMETER.StatusMode, (int)PRINTERPARAMETER.StatusProtocol, 68, 69, 70, 248, 249, 250, 251, 254 };
			List<int> parametersRead = new List<int>();
			for (int paramNum = 0; paramNum < parameters.Length; paramNum++)
			{
				try
				{
					// The search matches by id prefix, so an id like 6 can also match 60 to 69 if
					// one of those appears earlier in the XML.
					int beginParam = xmlFromPrinter.IndexOf("<parameter id=\"" + parameters[paramNum], 0);
					int endParam = xmlFromPrinter.IndexOf("\" />", beginParam);
					String current = "<parameter id=\"" + parameters[paramNum] + "\" current=\"";
					// The value is assumed to follow current=" directly after the id; any other
					// attribute layout makes the conversion fail for that id.
					String currentValue = xmlFromPrinter.Substring(beginParam + current.Length, endParam - (beginParam + current.Length));
					parameters[paramNum] = Convert.ToInt32(currentValue);
				}
				catch (Exception e)
				{
					// A failure is recorded and the loop continues, so a single exception can list
					// every unreadable id; only the last error message is kept.
					error = e.Message;
					parametersRead.Add(parameters[paramNum]);
				}
			}
			if (parametersRead.Count > 0)
			{
				StringBuilder noParams = new StringBuilder("Error reading parameters: ");
				for (int x = 0; x < parametersRead.Count; x++)
				{
					noParams.Append(parametersRead[x] + ", ");
				}
				// The trailing ", " is removed; the list is never empty here because of the Count
				// check.
				noParams.Remove(noParams.Length - 2, 2);
				throw new Exception(noParams.ToString() + ".  " + error);
			}
			return parameters;
		}


		public string[] getConfig(string xmlFromPrinter)
		{
			string[] config = new string[3];

			int beginTag = xmlFromPrinter.IndexOf("<serial_number>", 0, xmlFromPrinter.Length);
			int endTag;
			if (beginTag != -1)
			{
				// A start tag without a matching end tag gives -1 here, and Substring then throws.
				endTag = xmlFromPrinter.IndexOf("</serial_number>", beginTag, xmlFromPrinter.Length - beginTag);
				config[0] = xmlFromPrinter.Substring(beginTag + "<serial_number>".Length, endTag - beginTag - "<serial_number>".Length);
			}
			else
			{
				config[0] = "No Serial Number";
			}

			beginTag = xmlFromPrinter.IndexOf("<version_number>", 0, xmlFromPrinter.Length);
			if (beginTag != -1)
			{
				endTag = xmlFromPrinter.IndexOf("</version_number>", beginTag, xmlFromPrinter.Length - beginTag);
				config[1] = xmlFromPrinter.Substring(beginTag + "<version_number>".Length, endTag - beginTag - "<version_number>".Length);

				// The second version_number element is taken as the boot block version, so the
				// order of the elements in the XML matters.
				beginTag = xmlFromPrinter.IndexOf("<version_number>", endTag, xmlFromPrinter.Length - endTag);
				if (beginTag != -1)
				{
					endTag = xmlFromPrinter.IndexOf("</version_number>", beginTag, xmlFromPrinter.Length - beginTag);
					config[2] = xmlFromPrinter.Substring(beginTag + "<version_number>".Length, endTag - beginTag - "<version_number>".Length);
				}
				else
				{
					config[2] = "No Boot Block Version";
				}
			}
			else
			{
				config[1] = "No Version Number";
				config[2] = "No Boot Block Version";
			}

			return config;
		}


		private string getSerialNumber(string xmlFromPrinter)
		{
			string serialNumber = "";

			int beginTag = xmlFromPrinter.IndexOf("<serial_number>", 0, xmlFromPrinter.Length);
			int endTag;
			if (beginTag != -1)
			{
				endTag = xmlFromPrinter.IndexOf("</serial_number>", beginTag, xmlFromPrinter.Length - beginTag);
				serialNumber = xmlFromPrinter.Substring(beginTag + "<serial_number>".Length, endTag - beginTag - "<serial_number>".Length);
			}

			return serialNumber;
		}

		public string GetSerialNumber()
		{
			try
			{
				string xmlResponse = getConfigSheetsXMLFromPrinter();
				return getSerialNumber(xmlResponse);

			}
			catch (Exception ex)
			{
				throw (ex);
			}
			finally
			{
				// getConfigSheetsXMLFromPrinter already closes the port, so this only matters if
				// it leaves the port open.
				if (m_port.IsOpen())
				{
					Close();
				}
			}
		}

		private void printText(
		Int32[] parameters,
		KRSettings settings,
		string[] configItems,
		IntPtr hdc)
		{
			// Graphics stuff
			IntPtr hfontOld = IntPtr.Zero;
			IntPtr hfont = IntPtr.Zero;


			GdiGraphics.GetDeviceCaps(hdc, CAPS.HORZRES);                // Width
			GdiGraphics.GetDeviceCaps(hdc, CAPS.VERTRES);                // Height
			TEXTMETRIC tm = new TEXTMETRIC();
			GdiFont.GetTextMetrics(hdc, ref tm);					// Fetch system font's info

			// Determine relative height of each "line"
			cyLineHeight = tm.tmHeight + tm.tmExternalLeading;
			// Width of printable area
			Int32 Width = GdiGraphics.GetDeviceCaps(hdc, CAPS.PHYSICALWIDTH);
			GdiGraphics.GetDeviceCaps(hdc, CAPS.PHYSICALHEIGHT);
			// X value of start point
			Int32 OffsetX = GdiGraphics.GetDeviceCaps(hdc, CAPS.PHYSICALOFFSETX);
			GdiGraphics.GetDeviceCaps(hdc, CAPS.PHYSICALOFFSETY);

			Int32 yText = 0;
			// The right edge for right-aligned values sits 20 units inside the physical width
			// minus the left offset; the midpoint of this edge and xLeftMargin centres the
			// headings.
			xTextRight = Width - OffsetX - 20;

			try
			{
				// Start the document.
				DOCINFO docInfo = new DOCINFO();
				// StartDoc requires cbSize to be set to the structure size.
				docInfo.cbSize = Marshal.SizeOf(docInfo);
				WinIO.StartDoc(hdc, ref docInfo);

				// Start a page.
				WinIO.StartPage(hdc);

				//title
				SetTextAlign(hdc, TA_CENTER);
				GdiGraphics.ExtTextOut(hdc,
						   (xTextRight + xLeftMargin) / 2,
						   yText,
						   0,
						   IntPtr.Zero,
						   "KR203 Kiosk Printer",
						   "KR203 Kiosk Printer".Length,
						   IntPtr.Zero);
				yText = yText + cyLineHeight;

				yText = yText + cyLineHeight;
				//end title

				// use default 

				hfont = GdiFont.Create("Tahoma", 9, 0, FW_DONTCARE, hdc);
				var hfontOriginal = GdiGraphics.SelectObject(hdc, hfont);

				//zebra graphic
				var hSBmpCompatibleDC = CreateCompatibleDC(hdc);

				// Create an assembly instance
				Assembly asm = Assembly.GetExecutingAssembly();

				// Get a resource stream from the assembly instance
				Stream imgStream = asm.GetManifestResourceStream("KRConfig.zebraHead.png");

				// Create a bitmap from the stream
				System.Drawing.Bitmap zebraHeadBMP = new Bitmap(imgStream);

				// The HBITMAP from GetHbitmap is selected into the memory DC only long enough for
				// BitBlt to copy it.
				IntPtr hZebraHead = zebraHeadBMP.GetHbitmap();
				GdiGraphics.SelectObject(hSBmpCompatibleDC, hZebraHead);
				BitBlt(hdc,
					   ((xTextRight + xLeftMargin) / 2) - (zebraHeadBMP.Width / 2),
					   yText,
					   zebraHeadBMP.Width,
					   zebraHeadBMP.Height,
					   hSBmpCompatibleDC,
					   0, 0,
					   SRCCOPY);
				yText = yText + zebraHeadBMP.Height;
				yText = yText + cyLineHeight;
				WinIO.DeleteDC(hSBmpCompatibleDC);
				GdiGraphics.DeleteObject(hZebraHead);
				zebraHeadBMP.Dispose();
				imgStream.Dispose();

				// Corporation line
				GdiGraphics.ExtTextOut(hdc, (xTextRight + xLeftMargin) / 2, yText, 0, IntPtr.Zero,
					 "Manufacturer: EXAMPLECORP", "Manufacturer: EXAMPLECORP".Length, IntPtr.Zero);
				yText = yText + cyLineHeight;

				// website
				GdiGraphics.ExtTextOut(hdc, (xTextRight + xLeftMargin) / 2, yText, 0,
					  IntPtr.Zero, "WWW.EXAMPLECORP.EXAMPLE", "WWW.EXAMPLECORP.EXAMPLE".Length, IntPtr.Zero);
				yText = yText + cyLineHeight;
				yText = yText + cyLineHeight;

				//serial number
				setNameAndValueTextWithNewLineOnDC("Serial Number: ", configItems[0], ref yText, hdc);

				//version
				setNameAndValueTextWithNewLineOnDC("Firmware Version: ", configItems[1], ref yText, hdc);

				//boot version
				setNameAndValueTextWithNewLineOnDC("Boot Block Version: ", configItems[2], ref yText, hdc);

				//param label
				hfont = GdiFont.Create("Tahoma", 9, 0, FW_EXTRABOLD, hdc);
				// The font it replaces was made here, so it is deleted.
				GdiGraphics.DeleteObject(GdiGraphics.SelectObject(hdc, hfont));
				SetTextAlign(hdc, TA_LEFT);
				GdiGraphics.ExtTextOut(hdc, xLeftMargin, yText, 0, IntPtr.Zero,
							  "Parameters (Default Tray):", "Parameters (Default Tray):".Length, IntPtr.Zero);
				yText = yText + cyLineHeight;

				hfont = GdiFont.Create("Tahoma", 9, 0, FW_DONTCARE, hdc);
				GdiGraphics.DeleteObject(GdiGraphics.SelectObject(hdc, hfont));

				// name/value labels
				setNameAndValueTextWithNewLineOnDC("Name", "Value", ref yText, hdc);

				// Seconadry Darkness
				setNameAndValueTextWithNewLineOnDC("Seconadry Darkness", parameters[0].ToString(), ref yText, hdc);

				// Primary Darkness
				setNameAndValueTextWithNewLineOnDC("Primary Darkness", parameters[1].ToString(), ref yText, hdc);

				//Max Print Speed
				setNameAndValueTextWithNewLineOnDC("Max Print Speed", parameters[2].ToString(), ref yText, hdc);

				//Partial Cut Width
				setNameAndValueTextWithNewLineOnDC("Partial Cut Width", settings.GetSetting(KRSettings.PartialCutWidth).Value(), ref yText, hdc);

				//Presenter Loops
				setNameAndValueTextWithNewLineOnDC("Presenter Loop Length", parameters[3].ToString(), ref yText, hdc);

				//Media Guide Width
				setNameAndValueTextWithNewLineOnDC("Media Guide Width", parameters[16].ToString(), ref yText, hdc);

				//Presenter Compensation
				setNameAndValueTextWithNewLineOnDC("Presenter Length Addition", parameters[10].ToString(), ref yText, hdc);

				//Presenter Timeout
				setNameAndValueTextWithNewLineOnDC("Presenter Timeout", parameters[9].ToString(), ref yText, hdc);

				//Mark Mode
				string mediaTracking;
				// parameters[4] holds TofSynch; only 0, 1 and 2 are named.
				switch (parameters[4].ToString())
				{
					case "0":
						mediaTracking = "Continuous";
						break;
					case "1":
						mediaTracking = "Variable Length";
						break;
					case "2":
						mediaTracking = "Mark Sensing";
						break;
					default:
						mediaTracking = "Invalid";
						break;

				}
				setNameAndValueTextWithNewLineOnDC("Media Tracking", mediaTracking, ref yText, hdc);

				//BM Height Len
				setNameAndValueTextWithNewLineOnDC("Black Mark Height", parameters[6].ToString(), ref yText, hdc);

				//BM Init Len
				setNameAndValueTextWithNewLineOnDC("Min Black Mark Width", parameters[7].ToString(), ref yText, hdc);

				//BM Expect
				setNameAndValueTextWithNewLineOnDC("Black Mark Offset", parameters[8].ToString(), ref yText, hdc);

				//Page Len
				setNameAndValueTextWithNewLineOnDC("Page Length", parameters[5].ToString(), ref yText, hdc);

				//Print Width
				setNameAndValueTextWithNewLineOnDC("Print Width", parameters[11].ToString(), ref yText, hdc);

				//Status Mode
				setNameAndValueTextWithNewLineOnDC("Status Mode", parameters[13].ToString(), ref yText, hdc);

				//Status Protocol
				setNameAndValueTextWithNewLineOnDC("Status Protocol", parameters[14].ToString(), ref yText, hdc);

				//Reset Cause
				string resetCause;
				// parameters[18] holds the value of id 248, decoded in steps of ten.
				switch (parameters[18].ToString())
				{
					case "10":
						resetCause = "Power Loss";
						break;
					case "20":
						resetCause = "By Command";
						break;
					case "30":
						resetCause = "Enter Boot Request";
						break;
					case "40":
						resetCause = "Brownout";
						break;
					case "50":
						resetCause = "Software Watchdog";
						break;
					case "60":
						resetCause = "OS Error";
						break;
					case "70":
						resetCause = "Bad Interrupt";
						break;
					case "80":
						resetCause = "Memory Allocation Failure";
						break;
					default:
						resetCause = "Invalid";
						break;

				}
				setNameAndValueTextWithNewLineOnDC("Last Reset Cause", resetCause, ref yText, hdc);

				//TOF Mark Sensitivity
				setNameAndValueTextWithNewLineOnDC("TOF Market Sensitivity", parameters[12].ToString(), ref yText, hdc);

				//Paper Low Lvl
				setNameAndValueTextWithNewLineOnDC("End of Paper Threshold", parameters[15].ToString(), ref yText, hdc);

				//Preesnt.Sense.Gain
				setNameAndValueTextWithNewLineOnDC("Present Sensor Gain", parameters[17].ToString(), ref yText, hdc);

				//pwrOutOdometer 
				setNameAndValueTextWithNewLineOnDC("Power Out Odometer", parameters[19].ToString(), ref yText, hdc);

				//lenOutOdometer
				setNameAndValueTextWithNewLineOnDC("Length Odometer", parameters[20].ToString(), ref yText, hdc);

				//CutOdometer
				setNameAndValueTextWithNewLineOnDC("Cut Odometer", parameters[21].ToString(), ref yText, hdc);

				//Uptime(secs)   
				setNameAndValueTextWithNewLineOnDC("Uptime (seconds)", parameters[22].ToString(), ref yText, hdc);

				yText += cyLineHeight;

				//test print labelt
				SetTextAlign(hdc, TA_CENTER);
				GdiGraphics.ExtTextOut(hdc, (xTextRight + xLeftMargin) / 2, yText, 0, IntPtr.Zero,
							  "Pixel Test Block", "Pixel Test Block".Length, IntPtr.Zero);
				yText = yText + cyLineHeight;
				yText = yText + cyLineHeight;

				//g200b bar bmp
				hSBmpCompatibleDC = CreateCompatibleDC(hdc);

				// Create an assembly instance
				asm = Assembly.GetExecutingAssembly();

				// Get a resource stream from the assembly instance
				imgStream = asm.GetManifestResourceStream("KRConfig.blackBar.png");

				// Create a bitmap from the stream
				Bitmap blackBarBMP = new Bitmap(imgStream);

				IntPtr hBlackBar = blackBarBMP.GetHbitmap();
				GdiGraphics.SelectObject(hSBmpCompatibleDC, hBlackBar);
				BitBlt(hdc,
					   ((xTextRight + xLeftMargin) / 2) - (blackBarBMP.Width / 2),
					   yText,
					   blackBarBMP.Width,
					   blackBarBMP.Height,
					   hSBmpCompatibleDC,
					   0, 0, SRCCOPY);
				yText = yText + blackBarBMP.Height;
				WinIO.DeleteDC(hSBmpCompatibleDC);
				GdiGraphics.DeleteObject(hBlackBar);
				blackBarBMP.Dispose();
				imgStream.Dispose();

				yText = yText + cyLineHeight;
				GdiGraphics.ExtTextOut(hdc, (xTextRight + xLeftMargin) / 2, yText, 0,
					 IntPtr.Zero, "Configuration Page Complete", "Configuration Page Complete".Length,
					 IntPtr.Zero);
				// The caller's font goes back, and the last font made here is deleted.
				GdiGraphics.DeleteObject(GdiGraphics.SelectObject(hdc, hfontOriginal));

			}
			finally
			{
				// End the page (should always be called, even if there 
				// is an exception.)
				WinIO.EndPage(hdc);

				// Don't forget to end the document (should always be 
				// called, even if there is an exception.)
				WinIO.EndDoc(hdc);
			}



		}

		/// <summary>
		/// Each row writes the name left-aligned at the margin and the value right-aligned at
		/// xTextRight, then moves down one line; the text alignment is left at TA_RIGHT afterwards.
		/// </summary>
		private void setNameAndValueTextWithNewLineOnDC(string name, string value, ref Int32 yText, IntPtr hdc)
		{
			SetTextAlign(hdc, TA_LEFT);
			GdiGraphics.ExtTextOut(hdc, xLeftMargin, yText, 0, IntPtr.Zero, name, name.Length, IntPtr.Zero);
			SetTextAlign(hdc, TA_RIGHT);
			GdiGraphics.ExtTextOut(hdc, xTextRight, yText, 0, IntPtr.Zero, value, value.Length, IntPtr.Zero);
			yText = yText + cyLineHeight;
		}

		[DllImport("coredll.dll")]
		public static extern Int32 SetTextAlign(IntPtr hDC, Int32 fMode);

		[DllImport("coredll.dll")]
		public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

		[DllImport("coredll.dll")]
		public static extern Int32 BitBlt(IntPtr hdcDest,    // Handle to the destination device context
								   Int32 nXDest,     // X-coordinate of destination rectangle
								   Int32 nYDest,     // Y-coordinate of destination rectangle
								   Int32 nWidth,     // Width of the destination rectangle
								   Int32 nHeight,    // Height of the destination rectangle
								   IntPtr hdcSrc,    // Handle to the source device context
								   Int32 nXSrc,      // X-coordinate of source rectangle
								   Int32 nYSrc,      // Y-coordinate of source rectangle
								   Int32 dwRop		 // Raster operation code
								   );

		public void ClearKioskPresenter()
		{
			Byte[] clearPresenter = new Byte[1];
			clearPresenter[0] = ClearPresenterCommand;
			if (Open())
			{
				WriteToPrinter(clearPresenter, clearPresenter.Length);
				Close();
			}
			else
			{
				// Unlike the other commands, connection failures here are shown in a message box
				// instead of being thrown.
				MessageBox.Show("Error connecting to printer.");
			}
		}

		public void SendPrnFileToPrinter(Byte[] byteArray)
		{
			if (Open())
			{
				// The file is sent as raw bytes in one write, without any settings or paper
				// handling.
				if (!WriteToPrinter(byteArray, byteArray.Length))
				{
					MessageBox.Show("Sending PRN to printer failed");
				}
				Close();
			}
			else
			{
				MessageBox.Show("Error connecting to printer.");
			}
		}

		// Take a ShortToByte abject and convert it you a byte[2] array to 
		// send to the printer.  This first byte is the low byte and the second
		// is the high byte.
		[StructLayout(LayoutKind.Explicit)]
		struct ShortToByte
		{
			[FieldOffset(0)]
			public byte byte1;
			[FieldOffset(1)]
			public byte byte2;

			[FieldOffset(0)]
			public short iVal;
		}
	}
}
