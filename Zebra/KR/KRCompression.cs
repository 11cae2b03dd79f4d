using System;
using Zebra.KR.Common;

namespace Zebra.KR
{
	/// <summary>
	/// Turns bitmap rows into printer command streams: AnalyzeBitmap classifies and compresses each
	/// row into typLines, and BuiltStream then walks those rows and writes ESC S streams, ESC s raw
	/// rows and ESC J feeds to the printer.
	/// </summary>
	internal class KRCompression
	{
		private const int NO_FLAT_INSTREAM = 65535; /// used for intRLEFlatModeMarker
		private CompressedLineCache[] typLines;
		private Zebra.KR.Common.Printer PrinterToPrintTo;

		private int intMaxStreamSize = 255;
		private byte bytJOptThresh = 10;
		protected int bitmapHeight;      // to receive the size of the image


		private SizeState enuSizeState;
		private StreamState enuStreamState;
		private long lngLineIndex;
		private long lngOutputEndAddr;
		private long lngStreamLenPtrAddr;
		private long lngOutBuffSize = 510;
		private byte intStreamSizeSoFar;
		private long lngBlankCounter;
		private long lngRepeatCounter;
		private long lngLastRLELineIndex;
		private long lngMarginAddress;
		byte[] bytOutput  = new byte[510];
		byte[] bytCompLine = new byte[]{0x1b, (byte)'S'};
		byte[] bytFeedLine = new byte[]{0x1b, (byte)'J'};
		byte[] bytUCmpLine = new byte[]{0x1b, (byte)'s'};

		long lngPreviousFlatModePointer;

		#region Enumerations
		private enum StreamState
		{
			ssCommandReady = 0,
			ssInStream = 1
		}

		private enum SizeState
		{
			rsBuffCalc = 0,
			rsBuildBuffer = 1,
			rsComplete = 2
		}

		private enum MarginState
		{
			msNoMariginPlacement = -2,
			msLogicalMariginPlacement= -1
		}


		private enum CompState
		{
			csMarginAndBlankCheck = 0,
			csLineEndPos = 1,
			csRepeatCheck = 2,
			csFindBestMethod = 3
		}
		
		private enum CompressionTypes
		{
			ctRLE = 0,
			ctRegularS = 1,
			ctBlankLine = 2,
			ctCopyLine = 3
		}

		private enum RLEResult
		{
			reSuccess = 0,
			reBuffTooSmall = 1,
			reBadRatio = 2,
			reDecompressMismatch = 3,
			reFailure = 4
		}
		#endregion


		public KRCompression(Zebra.KR.Common.Printer Printer)
		{
			PrinterToPrintTo = Printer;			
		}

		private struct CompressedLineCache
		{
			public int intLeftMargin;
			public int intRightMargin;
			public CompressionTypes enuCompressionType;
			public byte[] bytCompressedData;
			public int intCompressedSize;
			public int intRLEFlatModeMarker;
		}

		protected void SetTypelineArray(int Height)
		{
			typLines = new CompressedLineCache[Height];
		}

		#region initialization
		protected byte[] SetByteArrayToZero(int NumberOfBytesSetToZero)
		{
			byte[] bytarray = new byte[NumberOfBytesSetToZero];
			for(int i = 0; i < NumberOfBytesSetToZero; i++)
				bytarray[i] = 0;

			return bytarray;
		}

		protected short[] SetShortArrayToZero(int NumberOfShortsSetToZero)
		{
			short[] shortarray = new short[NumberOfShortsSetToZero];
			for(int i = 0; i < NumberOfShortsSetToZero; i++)
				shortarray[i] = 0;

			return shortarray;
		}
		#endregion


		#region Stream Methods
		/// <summary>
		/// Closes the current ESC S stream when the next line will not fit, then opens a new one
		/// holding the current line. The length byte sits just before the first data byte, so the
		/// write covers 3 header bytes plus intStreamSizeSoFar.
		/// </summary>
		private void PurgeStream()
		{

			/// we are at the end of the stream
			if (enuSizeState == SizeState.rsBuildBuffer)
			{
				if (intStreamSizeSoFar != 0)
				{
					bytOutput[lngStreamLenPtrAddr] = intStreamSizeSoFar;

					PrinterToPrintTo.Write(bytOutput, intStreamSizeSoFar + 3);
				}
				
				lngStreamLenPtrAddr = 0;
				lngOutputEndAddr = 0;
				intStreamSizeSoFar = 0;
				// Resetting the margin state lets the new stream carry a left-margin byte for its
				// first line.
				lngMarginAddress = (int)MarginState.msLogicalMariginPlacement;

				Array.Copy(bytCompLine,0,bytOutput,lngOutputEndAddr,2);
			}
			lngOutputEndAddr += 3;
			
			lngStreamLenPtrAddr = lngOutputEndAddr - 1;

			if (enuSizeState == SizeState.rsBuildBuffer)
			{
				bytOutput[lngOutputEndAddr] = (byte)typLines[lngLineIndex].intLeftMargin;
				if (typLines[lngLineIndex].intCompressedSize > 0)
				{
					Array.Copy(typLines[lngLineIndex].bytCompressedData, 0, bytOutput, lngOutputEndAddr + 1, typLines[lngLineIndex].intCompressedSize);
				}

				// The line is remembered, and where it ends in literals its last literal header too,
				// so that a later line in the same stream can patch that header.
				lngLastRLELineIndex = lngLineIndex;
				if (typLines[lngLineIndex].intRLEFlatModeMarker != NO_FLAT_INSTREAM) /// we're flat mode, set up to do end of stream optimization; don't allow any more lines into stream
				{
					lngPreviousFlatModePointer = lngOutputEndAddr + 1 + typLines[lngLineIndex].intRLEFlatModeMarker;
					// this low level routine is only used to stream flat mode to the printer
				}
			}
			lngOutputEndAddr += typLines[lngLineIndex].intCompressedSize + 1;
			intStreamSizeSoFar = (byte)(typLines[lngLineIndex].intCompressedSize + 1);
		}
		#endregion


		#region **** NON PORTED METHODS (called from BitmapMethods since the data structure wasn't ported) ****
		/// <summary>
		/// Emits every row from top down in one pass, with enuSizeState set to rsBuildBuffer so
		/// that bytes are written. Each stream's byte count must stay below intMaxStreamSize (255),
		/// since it is stored in one byte.
		/// </summary>
		protected void BuiltStream(long top)
		{
			bool finishedPrintBuffer = true;
			lngMarginAddress = (int)MarginState.msLogicalMariginPlacement;
			enuSizeState = SizeState.rsBuildBuffer;
			enuStreamState = StreamState.ssCommandReady;

			// The loop runs on the lngLineIndex field, which PurgeStream reads.
			for(lngLineIndex = top; lngLineIndex < bitmapHeight; lngLineIndex++)
			{
				switch(typLines[lngLineIndex].enuCompressionType)
				{
					case CompressionTypes.ctRLE:
						/// is this the start of the stream, start AddCmp
						if (enuStreamState == StreamState.ssCommandReady)
						{
							if (enuSizeState == SizeState.rsBuildBuffer)
							{
								Array.Copy(bytCompLine, 0, bytOutput, lngOutputEndAddr, 2);
							}
							lngOutputEndAddr += 3;
						
							lngStreamLenPtrAddr = lngOutputEndAddr - 1;

							enuStreamState = StreamState.ssInStream;
							intStreamSizeSoFar = 0;
						}

						if (enuStreamState == StreamState.ssInStream)
						{
							
							int addSpace = 0;
							if(intStreamSizeSoFar != 0)
							{
								// Two extra bytes are reserved for a separator pair when another
								// line is already in this stream.
								addSpace += 2;
							}

							if (((addSpace + intStreamSizeSoFar + typLines[lngLineIndex].intCompressedSize) < intMaxStreamSize)) ///***needs to be last byte accessed in stream switching
							{
								/// there is a line already inside the stream, do end of stream optimization
								if (intStreamSizeSoFar != 0)
								{
									/// verify that there's a flat mode point after the RLE compression 
									if (typLines[lngLastRLELineIndex].enuCompressionType == CompressionTypes.ctRLE && typLines[lngLastRLELineIndex].intRLEFlatModeMarker != NO_FLAT_INSTREAM)
									{
										// When the previous line ended in fewer than 127 literal
										// bytes, its last literal header is rewritten to include
										// the following bytes of the new line. Otherwise the
										// stream is closed, and the line opens the next one.
										if ((typLines[lngLastRLELineIndex].intCompressedSize - typLines[lngLastRLELineIndex].intRLEFlatModeMarker) < 127)   /// do we have fewer than 127 RLE bytes? we can't compress
										{
											if (enuSizeState == SizeState.rsBuildBuffer && lngPreviousFlatModePointer < lngOutBuffSize)
												bytOutput[lngPreviousFlatModePointer] = (byte)(typLines[lngLastRLELineIndex].intCompressedSize - typLines[lngLastRLELineIndex].intRLEFlatModeMarker - 1 + 128);
										}
										else
										{
											PurgeStream();
											break;
										}
									}

									if (lngMarginAddress == (int)MarginState.msLogicalMariginPlacement)
									{
										// A zero byte separates lines inside one stream and is
										// counted in the stream length.
										intStreamSizeSoFar++;
										if (enuSizeState == SizeState.rsBuildBuffer && lngOutputEndAddr < lngOutBuffSize)
											bytOutput[lngOutputEndAddr] = 0;
										lngOutputEndAddr++;
									}
								}

								/// never format margin with our style of coding
								if (lngMarginAddress == (int)MarginState.msLogicalMariginPlacement)
								{
									if (enuSizeState == SizeState.rsBuildBuffer && (lngOutputEndAddr + 1 + typLines[lngLineIndex].intCompressedSize) < lngOutBuffSize)
									{
										bytOutput[lngOutputEndAddr] = (byte)(typLines[lngLineIndex].intLeftMargin);
										if (typLines[lngLineIndex].intCompressedSize > 0)
										{
											Array.Copy(typLines[lngLineIndex].bytCompressedData, 0, bytOutput, lngOutputEndAddr + 1, typLines[lngLineIndex].intCompressedSize);
										}

										if (typLines[lngLineIndex].intRLEFlatModeMarker != NO_FLAT_INSTREAM)
										{
											lngPreviousFlatModePointer = lngOutputEndAddr + 1 + typLines[lngLineIndex].intRLEFlatModeMarker;
										}
									}
									lngLastRLELineIndex = lngLineIndex;
									lngOutputEndAddr = lngOutputEndAddr + typLines[lngLineIndex].intCompressedSize + 1;
									intStreamSizeSoFar += (byte)(typLines[lngLineIndex].intCompressedSize + 1);
								}						
								lngMarginAddress = (int)MarginState.msLogicalMariginPlacement;
							}

							///here we can either have a stream which is not filled up or one lots of filled up streams equal to the size of the buffer
							else
							{
								PurgeStream();
							}
						}
						break;
					

					case CompressionTypes.ctRegularS:
						/// process end of stream
						if (enuStreamState == StreamState.ssInStream)
						{
							if (enuSizeState == SizeState.rsBuildBuffer)
							{
								if (intStreamSizeSoFar != 0)
								{
									bytOutput[lngStreamLenPtrAddr] = intStreamSizeSoFar;

									PrinterToPrintTo.Write(bytOutput, intStreamSizeSoFar + 3);
								}
								lngStreamLenPtrAddr = 0;
								lngOutputEndAddr = 0;
								intStreamSizeSoFar = 0;
								lngMarginAddress = (int)MarginState.msLogicalMariginPlacement;
							}
							enuStreamState = StreamState.ssCommandReady;
						}

						///the stream has just ended the parameters are all pointing
						///to where they should be

						if (enuStreamState == StreamState.ssCommandReady)					
						{/// Build Regular (Non-Streamed) Compression 
							if (enuSizeState == SizeState.rsBuildBuffer)
							{							
								// ESC s takes a one-byte length followed by the raw row, so a raw
								// row must stay within 255 bytes.
								Array.Copy(bytUCmpLine, 0, bytOutput, lngOutputEndAddr, 2);
								bytOutput[lngOutputEndAddr + 2] = (byte)(typLines[lngLineIndex].intCompressedSize);
								if (typLines[lngLineIndex].intCompressedSize > 0)
								{
									Array.Copy(typLines[lngLineIndex].bytCompressedData, 0, bytOutput, lngOutputEndAddr + 3, typLines[lngLineIndex].intCompressedSize);
								}
							}
							lngOutputEndAddr = lngOutputEndAddr + 3 + typLines[lngLineIndex].intCompressedSize;
										
							/// build the code with the data
							if (enuSizeState == SizeState.rsBuildBuffer)
							{
								PrinterToPrintTo.Write(bytOutput, (int)lngOutputEndAddr);

								lngStreamLenPtrAddr = 0;
								lngOutputEndAddr = 0;
								intStreamSizeSoFar = 0;
								lngMarginAddress = (int)MarginState.msLogicalMariginPlacement;  //Allows machine to resume streaming		
							}
						}
						break;



					case CompressionTypes.ctBlankLine:
						lngBlankCounter = 0;
						// Consumes the whole run of blank rows. The loop steps one past the run,
						// and the decrement after it leaves the for-loop's own increment on the
						// next row.
						while(typLines[lngLineIndex].enuCompressionType == CompressionTypes.ctBlankLine)
						{
							lngBlankCounter++;
							lngLineIndex++;
							if (lngLineIndex == bitmapHeight)
								break;
						}

						/// do not squeeze in with the last structure

						/// fix the over run problem
						if (finishedPrintBuffer && lngLineIndex == bitmapHeight)
						{
							lngLineIndex--;
						}
						else
						{
							lngLineIndex--;

							// Short blank runs inside a stream are written as a 0 0 marker plus
							// count pairs of 1 and n with n up to 255.
							if (bytJOptThresh >= lngBlankCounter && enuStreamState == StreamState.ssInStream &&
							(intStreamSizeSoFar + 2 + (2 * (lngBlankCounter / 255))) < intMaxStreamSize)
							{
								if (enuSizeState == SizeState.rsBuildBuffer)
								{
									bytOutput[lngOutputEndAddr] = 0;
									bytOutput[lngOutputEndAddr+1] = 0;
								}
								lngOutputEndAddr += 2;
								while (lngBlankCounter > 255)
								{
									if (enuSizeState == SizeState.rsBuildBuffer)
									{
										bytOutput[lngOutputEndAddr] = 1;
										bytOutput[lngOutputEndAddr+1] = 255;
									}
									lngOutputEndAddr += 2;
									lngBlankCounter -= 255;
								}

								if (enuSizeState == SizeState.rsBuildBuffer)
								{
									bytOutput[lngOutputEndAddr] = 1;
									bytOutput[lngOutputEndAddr+1] = (byte)lngBlankCounter;
								}
								lngOutputEndAddr += 2;
							}
						}

						/// is this the end of a stream
						if (enuStreamState == StreamState.ssInStream)
						{
							if (enuSizeState == SizeState.rsBuildBuffer)
							{
								if (intStreamSizeSoFar != 0)
								{
									bytOutput[lngStreamLenPtrAddr] = intStreamSizeSoFar;

									PrinterToPrintTo.Write(bytOutput, intStreamSizeSoFar + 3);
								}
								lngStreamLenPtrAddr = 0;
								lngOutputEndAddr = 0;
								intStreamSizeSoFar = 0;
								lngMarginAddress = (int)MarginState.msLogicalMariginPlacement;
							}
							enuStreamState = StreamState.ssCommandReady;
						}

						// Trailing blank rows at the end of the bitmap are dropped instead of
						// being fed.
						if ((finishedPrintBuffer) && (lngLineIndex == (bitmapHeight - 1)))
						{
							if (enuSizeState == SizeState.rsBuildBuffer)
							{
								lngStreamLenPtrAddr = 0;
								lngOutputEndAddr = 0;
							}
								// only for the last line and last situation no incorp is required
						}
						else
						{
							if (enuStreamState == StreamState.ssCommandReady)
							{
								// add blank commands
								while(lngBlankCounter > 255)
								{
									if (enuSizeState == SizeState.rsBuildBuffer)
									{					
										Array.Copy(bytFeedLine, 0, bytOutput, lngOutputEndAddr, 2);
										bytOutput[lngOutputEndAddr + 2] = 255;
									}
									lngBlankCounter -= 255;
									lngOutputEndAddr += 3;
								}

								if (enuSizeState == SizeState.rsBuildBuffer)
								{
									Array.Copy(bytFeedLine, 0, bytOutput, lngOutputEndAddr, 2);
									bytOutput[lngOutputEndAddr + 2] = (byte)lngBlankCounter;
								}
								lngOutputEndAddr += 3;
							}

							if (enuSizeState == SizeState.rsBuildBuffer)
							{
								PrinterToPrintTo.Write(bytOutput, (int)lngOutputEndAddr);

								lngStreamLenPtrAddr = 0;
								lngOutputEndAddr = 0;
			
								lngMarginAddress = (int)MarginState.msLogicalMariginPlacement;
							}
						}
						break;
						


					case CompressionTypes.ctCopyLine:
						lngRepeatCounter = 0;

						// Counts consecutive rows identical to their predecessor and leaves the
						// index on the last one.
						while(typLines[lngLineIndex].enuCompressionType == CompressionTypes.ctCopyLine)
						{
							lngRepeatCounter++;
							lngLineIndex++;
							if (lngLineIndex == bitmapHeight)
								break;
						}
						lngLineIndex--;

						/// this is the initial code for calling end of stream optimization
						if (enuStreamState == StreamState.ssInStream)
						{
							// As with RLE lines, the previous stream is extended when the literal
							// tail is short, and closed otherwise.
							if (typLines[lngLastRLELineIndex].enuCompressionType == CompressionTypes.ctRLE && typLines[lngLastRLELineIndex].intRLEFlatModeMarker != NO_FLAT_INSTREAM)
							{
								if ((typLines[lngLastRLELineIndex].intCompressedSize - typLines[lngLastRLELineIndex].intRLEFlatModeMarker) < 127)   /// do we have fewer than 127 RLE bytes? we can't compress
								{
									if (enuSizeState == SizeState.rsBuildBuffer)
										bytOutput[lngPreviousFlatModePointer] = (byte)(typLines[lngLastRLELineIndex].intCompressedSize - typLines[lngLastRLELineIndex].intRLEFlatModeMarker - 1 + 128);
								}
								else
								{
									if (enuSizeState == SizeState.rsBuildBuffer)
									{
										if (intStreamSizeSoFar != 0)
										{
											bytOutput[lngStreamLenPtrAddr] = intStreamSizeSoFar;

											PrinterToPrintTo.Write(bytOutput, intStreamSizeSoFar + 3);
										}
										lngStreamLenPtrAddr = 0;
										lngOutputEndAddr = 0;
										intStreamSizeSoFar = 0;
										lngMarginAddress = (int)MarginState.msLogicalMariginPlacement;
									}
									enuStreamState = StreamState.ssCommandReady;
								} 
							}
						}
					
						if (enuStreamState == StreamState.ssCommandReady)
						{///Begin a new structure of margins
							if (enuSizeState == SizeState.rsBuildBuffer)
							{
								Array.Copy(bytCompLine, 0, bytOutput, lngOutputEndAddr, 2);
							}
							lngOutputEndAddr += 3;						
							lngStreamLenPtrAddr = lngOutputEndAddr - 1;
							// lngMarginAddress points at the reserved left-margin byte of the new
							// stream and is set to 0 here.
							lngMarginAddress = lngOutputEndAddr;
							if (enuSizeState == SizeState.rsBuildBuffer)
							{
								bytOutput[lngOutputEndAddr] = 0;  //The byte where the left margin is to go
							}
							lngOutputEndAddr ++;
							enuStreamState = StreamState.ssInStream;
							intStreamSizeSoFar = 1;
						}
						if (enuStreamState == StreamState.ssInStream)
						{
							/// will we overflow the buffer with the repeat, we need to start a new RLE stream
							if ((intStreamSizeSoFar + 2 + (2*(lngRepeatCounter / 255))) > intMaxStreamSize)
							{
								// The full stream is sent, and the new one starts the buffer.
								if (enuSizeState == SizeState.rsBuildBuffer)
								{
									bytOutput[lngStreamLenPtrAddr] = intStreamSizeSoFar;
									PrinterToPrintTo.Write(bytOutput, intStreamSizeSoFar + 3);
									lngOutputEndAddr = 0;
									Array.Copy(bytCompLine, 0, bytOutput, lngOutputEndAddr, 2);
								}
								lngOutputEndAddr += 3;
						
								lngStreamLenPtrAddr = lngOutputEndAddr - 1;
								lngMarginAddress = lngOutputEndAddr;
								if (enuSizeState == SizeState.rsBuildBuffer)
									bytOutput[lngOutputEndAddr] = 0;  //The byte where the left margin is to go
								lngOutputEndAddr ++;
								intStreamSizeSoFar = 1;
							}

							///The repeats are broken up with a bunch of 255 commands
							while(lngRepeatCounter > 255)
							{
								if (enuSizeState == SizeState.rsBuildBuffer)
								{
									bytOutput[lngOutputEndAddr] = 1;
									bytOutput[lngOutputEndAddr + 1] = 255;
								}
								lngRepeatCounter -= 255;
								lngOutputEndAddr += 2;
								intStreamSizeSoFar += 2;
							}
							if (enuSizeState == SizeState.rsBuildBuffer)
							{
								bytOutput[lngOutputEndAddr] = 1;
								bytOutput[lngOutputEndAddr + 1] = (byte)lngRepeatCounter;
							}
							intStreamSizeSoFar += 2;
							lngOutputEndAddr += 2;
						
							// This always holds here, so every repeat block is flushed as its own
							// stream.
							if (lngMarginAddress != (int)MarginState.msNoMariginPlacement)  
							{
								if (enuSizeState == SizeState.rsBuildBuffer)
								{
									if (intStreamSizeSoFar != 0)
									{
										bytOutput[lngStreamLenPtrAddr] = intStreamSizeSoFar;

										PrinterToPrintTo.Write(bytOutput, intStreamSizeSoFar + 3);
									}
									lngStreamLenPtrAddr = 0;
									lngOutputEndAddr = 0;
									intStreamSizeSoFar = 0;
									lngMarginAddress = (int)MarginState.msLogicalMariginPlacement;
								}
								enuStreamState = StreamState.ssCommandReady;

								lngMarginAddress = (int)MarginState.msLogicalMariginPlacement;					//Allow the next line to have a margin printed
							}
						}
						break;
				}
			}

			// A stream still open after the last row is written like the ones the loop closes.
			if (enuStreamState == StreamState.ssInStream && enuSizeState == SizeState.rsBuildBuffer && intStreamSizeSoFar != 0)
			{
				bytOutput[lngStreamLenPtrAddr] = intStreamSizeSoFar;

				PrinterToPrintTo.Write(bytOutput, intStreamSizeSoFar + 3);
			}
			
			// Advances the build state, so a later call with rsComplete writes no bytes.
			if (enuSizeState == SizeState.rsBuffCalc)
				enuSizeState = SizeState.rsBuildBuffer;
			else if (enuSizeState == SizeState.rsBuildBuffer)
				enuSizeState = SizeState.rsComplete;
		}
		#endregion

		/// <summary>
		/// Runs two passes over bytIn[lngStartPtr..lngEndPtr]: the first only counts output bytes,
		/// and the second writes them once the count fits lngOutBuffSize. lngStartPtr is advanced
		/// by ref and is left past lngEndPtr. A header of 128+n announces n literal bytes, and a
		/// header of n (3..127) announces a run of n copies of the next byte.
		/// </summary>
		private RLEResult CompressRLE(byte[] bytIn, ref byte[] bytOut, long lngOutBuffSize, 
			ref int intCompressedSize, 
			ref long lngStartPtr, long lngEndPtr, ref int intFlatPosInOutputStream)
		{
			// intFlatPosInOutputStream stays at NO_FLAT_INSTREAM unless the line ends in a literal
			// tail with no run after it.
			int tempFlatPos = NO_FLAT_INSTREAM;

			RLEResult enuResult = RLEResult.reSuccess;

			long lngTempPos = 0;
			long lngOutputPointer = 0;
			SizeState sizeState = SizeState.rsBuffCalc;

			long lngPosOfRepetition = 0;
			long lngCopyCount = 0;

			long lngOrigStartPtr = 0;
 			
			if (lngStartPtr > lngEndPtr)
				return RLEResult.reFailure;

			lngOrigStartPtr = lngStartPtr;
			intFlatPosInOutputStream = tempFlatPos;

			/// first pass calculates the size, second pass builds the buffer
			while (sizeState != SizeState.rsComplete)
			{
				while (lngStartPtr <= lngEndPtr)
				{
					lngPosOfRepetition = -1;
					lngTempPos = lngStartPtr;

					/// run till end of line
					for (; lngTempPos <= lngEndPtr - 3; lngTempPos++)
					{
						if (bytIn[lngTempPos] == bytIn[lngTempPos + 1] &&
							bytIn[lngTempPos] == bytIn[lngTempPos + 2] &&
							bytIn[lngTempPos] == bytIn[lngTempPos + 3])
						{	
							lngPosOfRepetition = lngTempPos;
							break;
						}
					}

					/// we never found a repeated sequence
					if (lngPosOfRepetition == -1)
					{
						// Records where the final literal header sits, so that BuiltStream can
						// later patch that header when the next line is appended to the same
						// stream.
						intFlatPosInOutputStream = (int)lngOutputPointer;
						/// initialize literal region of the RLE
						if (sizeState == SizeState.rsBuildBuffer)
						{
							bytOut[lngOutputPointer] = 128;
						}
						lngOutputPointer++;

						/// write out the flat mode output in front of the RLE
						if (sizeState == SizeState.rsBuildBuffer)
						{
							Array.Copy(bytIn, lngStartPtr, bytOut, lngOutputPointer, lngEndPtr - lngStartPtr + 1);
						}
					
						lngOutputPointer += (lngEndPtr - lngStartPtr) + 1;
						lngStartPtr = lngEndPtr + 1;
					}
					else
					{
						/// write out the flat mode output in front of the RLE sequence
						if (lngPosOfRepetition != lngStartPtr)
						{
							///write out the flat mode output in blocks of 128
							while ((lngPosOfRepetition - lngStartPtr) > 127)
							{
								if (sizeState == SizeState.rsBuildBuffer)
								{
									bytOut[lngOutputPointer] = 255;
								}
								lngOutputPointer++;

								if (sizeState == SizeState.rsBuildBuffer)
								{
									Array.Copy(bytIn, lngStartPtr, bytOut, lngOutputPointer, 127);
								}
								lngStartPtr += 127;
								lngOutputPointer += 127;
							}

							if (sizeState == SizeState.rsBuildBuffer)
							{
								bytOut[lngOutputPointer] = (byte)(lngPosOfRepetition - lngStartPtr + 128);
							}
							lngOutputPointer++;

							if (sizeState == SizeState.rsBuildBuffer)
							{
								Array.Copy(bytIn, lngStartPtr, bytOut, lngOutputPointer, lngPosOfRepetition - lngStartPtr);
							}
							lngOutputPointer += lngPosOfRepetition - lngStartPtr;

							lngStartPtr += lngPosOfRepetition - lngStartPtr;

							// Counts the run. It stops at lngEndPtr and steps past it, so
							// lngStartPtr ends at lngEndPtr+1 when the run reaches the end of the
							// line.
							while (bytIn[lngPosOfRepetition] == bytIn[lngStartPtr])
							{				
								lngCopyCount++;
								if (lngStartPtr == lngEndPtr)
								{
									lngStartPtr++;
									break;
								}
								else
								{
									lngStartPtr++;
								}
							}

							// Runs longer than 127 are emitted as repeated 127-byte pairs. For
							// example, 300 equal bytes become 127, 127 and then 46.
							while (lngCopyCount > 127)
							{
								if (sizeState == SizeState.rsBuildBuffer)
								{
									bytOut[lngOutputPointer] = 127;
								}
								lngOutputPointer++;

								if (sizeState == SizeState.rsBuildBuffer)
								{
									bytOut[lngOutputPointer] = bytIn[lngPosOfRepetition];
								}
								lngOutputPointer++;
								lngCopyCount -= 127;
							}

							/// never write out a three or less
							if (lngCopyCount <= 2)
							{
								lngStartPtr -= lngCopyCount;
							}
							else
							{
								if (sizeState == SizeState.rsBuildBuffer)
								{
									bytOut[lngOutputPointer] = (byte)lngCopyCount;
								}
								lngOutputPointer++;

								if (sizeState == SizeState.rsBuildBuffer)
								{
									bytOut[lngOutputPointer] = bytIn[lngPosOfRepetition];
								}
								lngOutputPointer++;
							}

							lngCopyCount = 0;
						}
						else /// lngPosOfRepetition == lngStartPtr
						{
							/// write out the stream of similar bytes
							while (bytIn[lngPosOfRepetition] == bytIn[lngStartPtr])
							{				
								lngCopyCount++;
								if (lngStartPtr == lngEndPtr)
								{
									lngStartPtr++;
									break;
								}
								else
								{
									lngStartPtr++;
								}
							}
					
							while (lngCopyCount > 127)
							{
								if (sizeState == SizeState.rsBuildBuffer)
								{
									bytOut[lngOutputPointer] = 127;
								}
								lngOutputPointer++;
								if (sizeState == SizeState.rsBuildBuffer)
								{
									bytOut[lngOutputPointer] = bytIn[lngPosOfRepetition];
								}
								lngOutputPointer++;
								lngCopyCount -= 127;
							}

							if (lngCopyCount <= 2)
							{
								lngStartPtr -= lngCopyCount;
							}
							else
							{
								if (sizeState == SizeState.rsBuildBuffer)
								{
									bytOut[lngOutputPointer] = (byte)(lngCopyCount);
								}
								lngOutputPointer++;

								if (sizeState == SizeState.rsBuildBuffer)
								{
									bytOut[lngOutputPointer] = bytIn[lngPosOfRepetition];
								}
								lngOutputPointer++;
							}
							lngCopyCount = 0;
						}
					}
				}

				sizeState++;
				/// initialize values after calculating the mem rqmt
				if (sizeState == SizeState.rsBuildBuffer)
				{
					// If the pass-one size exceeds the caller's buffer, returns before the second
					// pass and reports only the needed size in intCompressedSize; nothing is
					// written.
					if (lngOutputPointer > lngOutBuffSize)
					{
						intCompressedSize = (int)lngOutputPointer;
						return RLEResult.reBuffTooSmall;
					}
					lngStartPtr = lngOrigStartPtr;
					lngOutputPointer = 0;
				}
			}

			// reBadRatio means the output is not smaller than the input span. For example, 10
			// input bytes giving 10 or more output bytes.
			if (lngEndPtr - lngOrigStartPtr + 1 <= lngOutputPointer)
			{
				enuResult = RLEResult.reBadRatio;
			}
			else
			{
				enuResult = RLEResult.reSuccess;
			}

			intCompressedSize = (int)lngOutputPointer;
			return enuResult;
		}

		/// my own function since classes do not contain a compare function
		private int CompareMemory(byte[] Source, int SourceStart, byte[] Target, int TargetStart, int Length)
		{
			int intWhereTheBufferStartsDiffering = 0;

			for(int i = 0; i < Length; i++)
			{
				if(Source[SourceStart + i] == Target[TargetStart + i])
				{
					intWhereTheBufferStartsDiffering++;
				}
				else
				{
					return intWhereTheBufferStartsDiffering;
				}
			}
			return intWhereTheBufferStartsDiffering;
		}

		#region **** NON PORTED METHODS (called from BitmapMethods since the data structure wasn't ported)  ****
		/// <summary>
		/// Fills typLines[lngLineIndex] for one row. Per the offsets used, the current row starts
		/// at lngBytesToRegardPerRow in bytData and the previous row at 0. The state machine runs
		/// margin, right end, repeat check and then compression, and stops as soon as a type is
		/// decided.
		/// </summary>
		protected bool AnalyzeBitmap(byte[] bytData, byte[] bytBlankLine, long lngBytesToRegardPerRow, long lngLineIndex)
		{
			long lngPosOnBitmap = lngBytesToRegardPerRow;
			long lngRtMargin = lngPosOnBitmap + lngBytesToRegardPerRow - 1;
			CompState enuCompState = CompState.csMarginAndBlankCheck;
			long lngTemp = 0;
			long lngTempPosInBuffer = lngBytesToRegardPerRow;
			RLEResult enuOutcome = RLEResult.reSuccess;
			bool blnLineDone = false;
			long lngOrigPosOnBitmap;

			do
			{
				switch (enuCompState)
				{
					case CompState.csMarginAndBlankCheck:
						/// measure the blank bytes on the left of the line
						typLines[lngLineIndex].intLeftMargin = CompareMemory(bytBlankLine, 0, bytData, (int)lngTempPosInBuffer, (int)lngBytesToRegardPerRow);
						lngPosOnBitmap += typLines[lngLineIndex].intLeftMargin;
						if (typLines[lngLineIndex].intLeftMargin == lngBytesToRegardPerRow)
						{
							typLines[lngLineIndex].enuCompressionType = CompressionTypes.ctBlankLine;
							blnLineDone = true;
						}
						else
						{
							enuCompState = CompState.csLineEndPos;
						}
						break;

					case CompState.csLineEndPos:
						/// find the last non blank byte of the line
						lngTemp = lngRtMargin;
						// Walks back from the row's last byte over zero bytes to find where the
						// data ends. lngTemp is then the inclusive end passed to CompressRLE.
						while (lngTemp != typLines[lngLineIndex].intLeftMargin && bytData[lngTemp] == 0)
						{
							lngTemp--;
						}
						typLines[lngLineIndex].intRightMargin = (int)(lngRtMargin - lngTemp);
						enuCompState = CompState.csRepeatCheck;
						break;

					case CompState.csRepeatCheck:
						/// is this line the same as the previous one
						if (lngLineIndex != 0 && lngBytesToRegardPerRow == CompareMemory(bytData, (int)lngTempPosInBuffer, bytData, 0, (int)lngBytesToRegardPerRow))
						{
							typLines[lngLineIndex].enuCompressionType = CompressionTypes.ctCopyLine;
							blnLineDone = true;
						}
						enuCompState = CompState.csFindBestMethod;
						break;

					case CompState.csFindBestMethod:
						lngOrigPosOnBitmap = lngPosOnBitmap;
						// Five spare bytes cover the RLE headers that can push output past the row
						// width before reBuffTooSmall would trigger.
						typLines[lngLineIndex].bytCompressedData = new byte[lngBytesToRegardPerRow + 5];

						enuOutcome = CompressRLE(bytData, ref typLines[lngLineIndex].bytCompressedData, lngBytesToRegardPerRow + 5,
							ref typLines[lngLineIndex].intCompressedSize, ref lngPosOnBitmap, lngTemp, ref typLines[lngLineIndex].intRLEFlatModeMarker);

						if (enuOutcome == RLEResult.reSuccess)
						{
							typLines[lngLineIndex].enuCompressionType = CompressionTypes.ctRLE;
						}
						else if (enuOutcome == RLEResult.reBadRatio)
						{
							/// RLE still wins when the left margin is counted in
							if (lngPosOnBitmap - lngOrigPosOnBitmap + typLines[lngLineIndex].intLeftMargin > typLines[lngLineIndex].intCompressedSize)
							{
								typLines[lngLineIndex].enuCompressionType = CompressionTypes.ctRLE;
							}
							else
							{
								/// send the line uncompressed
								typLines[lngLineIndex].intLeftMargin = 0;
								// The raw form drops only the right-hand zeros. The left margin is
								// zeroed because ESC s carries the bytes from the row start.
								typLines[lngLineIndex].intCompressedSize = (int)(lngBytesToRegardPerRow - typLines[lngLineIndex].intRightMargin);
								Array.Copy(bytData, (int)lngTempPosInBuffer, typLines[lngLineIndex].bytCompressedData, 0, typLines[lngLineIndex].intCompressedSize);
								typLines[lngLineIndex].enuCompressionType = CompressionTypes.ctRegularS;
							}
						}
						blnLineDone = true;
						break;
				}
			} while (!blnLineDone);

			return true;
		}
		#endregion
	}
}
