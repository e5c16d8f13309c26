using System;
using System.Text;
using System.Globalization;

namespace Privitix.Nmea
{
	/// <summary>
	/// Parses Nmea sentences out of a stream of bytes.
	/// </summary>
	public class Parser : IPoolParser
	{
		/// <summary>
		/// The buffer holds 8192 bytes; Write empties it entirely when an incoming block would not
		/// fit, so a partial sentence can be lost.
		/// </summary>
		private Privitix.Buffer.Circular m_cirbuf = new Privitix.Buffer.Circular(8192);
		private bool m_bPrefixFound = false;	//Whenever start prefix found
		private byte[][] m_arrEndPattern = new byte[][]{new byte[]{(byte)'\r', (byte)'\n'}};	//End byte pattern when to stop and return what is in buffer
		private int m_iUsedEndPatternIndex = 0;
		private bool m_bCustomEndPattern = false;
		/// <summary>
		/// With no custom start patterns a sentence begins at either '!' or '$'.
		/// </summary>
		private byte[][] m_arrStartPrefix = new byte[][]{new byte[1]{(byte)'!'}, new byte[1]{(byte)'$'}};
		private bool m_bCheckMandatory = true;
		private bool m_bUseUtf8Escape = false;

		/// <summary>
		/// Contructor. 
		/// </summary>
		public Parser()
		{
			// Only the public constructor turns on the {length} escape, so protected constructors
			// never treat braces as length prefixes.
			m_bUseUtf8Escape = true;
		}
		
		/// <summary>
		/// Protected constructor with end pattern to search on
		/// </summary>
		/// <param name="strEndPattern">End pattern</param>
		protected Parser(string strEndPattern)
		{
			m_arrEndPattern = new byte[1][];
			m_arrEndPattern[0] = Privitix.Buffer.Circular.StringToByteArray(strEndPattern);
			m_bCustomEndPattern = true;
			m_bUseUtf8Escape = false;
		}
		/// <summary>
		/// Protected constructor with start pattern and end pattern to search on
		/// </summary>
		/// <param name="arrStartPattern">Start pattern</param>
		/// <param name="strEndPattern">End pattern</param>
		protected Parser(string[] arrStartPattern, string strEndPattern)
		{
			if(arrStartPattern != null)
			{
				m_arrStartPrefix = new byte[arrStartPattern.Length][];
				for(int i = 0; i < arrStartPattern.Length; i++)
				{
					m_arrStartPrefix[i] = Privitix.Buffer.Circular.StringToByteArray(arrStartPattern[i]);
				}
			}
				
			if(strEndPattern != null)
			{
				m_arrEndPattern = new byte[1][];
				m_arrEndPattern[0] = Privitix.Buffer.Circular.StringToByteArray(strEndPattern);
				m_bCustomEndPattern = true;
			}
			m_bUseUtf8Escape = false;
		}

		/// <summary>
		/// Protected constructor with start pattern and end pattern to search on
		/// </summary>
		/// <param name="arrStartPattern">Start pattern</param>
		/// <param name="arrEndPattern">End pattern</param>
		protected Parser(string[] arrStartPattern, string[] arrEndPattern)
		{
			if(arrStartPattern != null)
			{
				m_arrStartPrefix = new byte[arrStartPattern.Length][];
				for(int i = 0; i < arrStartPattern.Length; i++)
				{
					m_arrStartPrefix[i] = Privitix.Buffer.Circular.StringToByteArray(arrStartPattern[i]);
				}
			}
				
			if(arrEndPattern != null)
			{
				m_arrEndPattern = new byte[arrEndPattern.Length][];
				for(int i = 0; i < arrEndPattern.Length; i++)
				{
					m_arrEndPattern[i] = Privitix.Buffer.Circular.StringToByteArray(arrEndPattern[i]);
				}
				m_bCustomEndPattern = true;
			}
			m_bUseUtf8Escape = false;
		}

		/// <summary>
		/// Write a byte array to the parser.
		/// </summary>
		/// <param name="arrData">Byte array to write</param>
		/// <param name="iStartIndex">Where in the array to start</param>
		/// <param name="iLength">Number of bytes to write</param>
		/// <returns>Number of bytes written</returns>
		public virtual int Write(byte[] arrData, int iStartIndex, int iLength)
		{
			//Reset buffer if not enough space
			if((m_cirbuf.UsedLength + iLength) > m_cirbuf.Length)
				m_cirbuf.Reset();

			return m_cirbuf.Write(arrData, iStartIndex, iLength);
		}

		/// <summary>
		/// Write a byte array
		/// </summary>
		/// <param name="arrData">Data to write</param>
		/// <returns>Actually number of bytes written to the buffer</returns>
		public int Write(byte[] arrData)
		{
			int iReturn = 0;
			if(arrData != null)
			{
				iReturn = Write(arrData, 0, arrData.Length);
			}
			return iReturn;
		}
		
		/// <summary>
		/// Write a string.
		/// Will be UTF8 encoded before written.
		/// </summary>
		/// <param name="strData"></param>
		/// <returns></returns>
		public int Write(string strData)
		{
			int iReturn = 0;
			if(m_bUseUtf8Escape)
				iReturn = Write(Encoding.UTF8.GetBytes(strData));
			else
				iReturn = Write(Encoding.ASCII.GetBytes(strData));
			return iReturn;
		}

		/// <summary>
		/// Empty length of the circular buffer
		/// </summary>
		public int EmptyLength
		{
			get{return m_cirbuf.EmptyLength;}
		}

		/// <summary>
		/// Checksum mandatory check before returning Nmea sentence.
		/// Default is True.
		/// </summary>
		public bool ChecksumMandatory
		{
			get{return m_bCheckMandatory;}
			set{m_bCheckMandatory = value;}
		}

		/// <summary>
		/// Read next Nmea sentence available in the parse buffer.
		/// If any uncomplete Nmea sentence in buffer is skipped.
		/// </summary>
		/// <returns>Null, or first sentence in buffer</returns>
		public virtual Sentence NextSentence()
		{
			Sentence nmeaReturn = null;
			bool bContinue = false;

			do
			{
				bContinue = false;

				//Check if any start prefix is found in buffer
				if(NoStartPrefix)
				{
					// A single empty start pattern means every buffer position counts as a
					// sentence start.
					m_bPrefixFound = true;
				}
				if(!m_bPrefixFound)
				{
					int iNmeaStartIndex = 0;
					if(m_arrStartPrefix != null && m_arrStartPrefix.Length > 0)
					{
						iNmeaStartIndex = m_cirbuf.FindData(m_arrStartPrefix);
					}

					if(iNmeaStartIndex == -1)	//No prefix found
					{
						// No start byte anywhere in the buffer, so its contents can never form a
						// sentence and are dropped.
						m_cirbuf.Reset();
					}
					else
					{
						// Skip bytes before the prefix so the sentence begins at buffer offset 0.
						m_cirbuf.Seek(iNmeaStartIndex);	//Got it
						m_bPrefixFound = true;
					}
				}

				//Prefix found, look for suffix
				if(m_bPrefixFound)
				{
					int iSuffix = 0;	//Start to search end pattern from begining.
					int iEndPatternLength = 0;

					//Find end pattern
					m_iUsedEndPatternIndex = 0;	//Default to first end pattern
					while(true)
					{
						int iResult = -1;
						int iIndex = 0;
						for(int iPattern = 0; iPattern < m_arrEndPattern.Length; iPattern++)
						{
							int iFound = m_cirbuf.FindData(m_arrEndPattern[iPattern], iSuffix);
							if(iFound != -1 && (iResult == -1 || iFound < iResult))
							{
								iResult = iFound;
								iIndex = iPattern;
							}
						}
						iSuffix = iResult;

						//Found anything?
						if(iSuffix == -1)
							break;
						else if(!m_IsEscaped(iSuffix))
						{
							//Or return end of sentence
							m_iUsedEndPatternIndex = iIndex;
							break;
						}
						iSuffix++;	//Don't look for same match again
					}

					//Check if we have uncompleted sentences in buffer
					if(!IgnoreRepeatedStartPrefix && !NoStartPrefix)
					{
						// Starting at 1 skips the prefix already at offset 0.
						int iSec = 1;
						while(true)
						{
							iSec = m_cirbuf.FindData(m_arrStartPrefix, iSec);
							// A second unescaped prefix before the end means the first sentence
							// was cut short; drop one byte and restart the search.
							if(iSec > 0 && iSec < iSuffix)
							{
								//Set buffer ready for reading
								if(m_IsEscaped(iSec))
								{
									iSec++;
								}
								else
								{
									m_bPrefixFound = false;
									iSuffix = -1;
									bContinue = true;
									m_cirbuf.Seek(1);	//Get rid of first one which is not complete
									break;
								}
							}
							else
								break;
						}
					}
					
					if(iSuffix != -1)	//We got it!
					{
						//How long end pattern
						iEndPatternLength = m_arrEndPattern[m_iUsedEndPatternIndex].Length;
					}
					else if(!m_bCustomEndPattern)
					{
						iSuffix = m_cirbuf.FindData(m_arrStartPrefix, 1);	//We can ignore the first one
						if(iSuffix != -1 && m_IsEscaped(iSuffix))
							iSuffix = -1;
					}

					byte[] arrData = null;	//Nmea sentence to return

					if(iSuffix != -1)	//We got prefix and suffix do something!
					{
						if(iEndPatternLength > 0)
						{ 
							arrData = m_cirbuf.Read(iSuffix+iEndPatternLength);	//Read whole sentence
						}
						else
						{	
							// Ending at the next prefix adds no end bytes, so the first end
							// pattern is appended to give the caller the usual ending.
							arrData = m_cirbuf.ReadAndAppend(iSuffix+iEndPatternLength, m_arrEndPattern[0]);
						}

						//Validate if configured for so
						if(!ChecksumMandatory || ValidateSentence(arrData))
							nmeaReturn = CreateSentence(arrData);
						else
							bContinue = true;	//Try to find another cmd
						//Reset search again
						m_bPrefixFound = false;
					}
					
					//Check for * pattern to get message.
					else if(!m_bCustomEndPattern)
					{
						int idx = 0;
						// Without an end pattern or next prefix, a sentence is also taken as
						// complete at '*' plus two checksum characters; for "$A*1F" the '*' is at
						// index 2 and 5 bytes are taken.
						while((idx = m_cirbuf.FindData((byte)'*', idx + 1))!=-1)	//Nmea checksum start marker
						{
							//Incomplete message, wait for more data
							if(m_cirbuf.UsedLength < idx + 3)
								continue;
							if(m_IsEscaped(idx+1))
								continue;

							// The final true argument is passed here and not on the earlier call,
							// and Seek below then advances past the same idx + 3 bytes.
							arrData = m_cirbuf.ReadAndAppend(idx + 3, m_arrEndPattern[0], true);
							
							if(!ChecksumMandatory || ValidateSentence(arrData))
							{
								nmeaReturn = CreateSentence(arrData);
								m_bPrefixFound = false;
								m_cirbuf.Seek(idx + 3);
							}
							else if(m_cirbuf.UsedLength >= idx + 3)	//Complete but invalid, skip it
							{
								m_cirbuf.Seek(idx + 3);
								m_bPrefixFound = false;
								bContinue = true;	//Try to read message again
							}
						}
					}
				}
			}
			while(nmeaReturn == null && bContinue);

			return nmeaReturn;
		}

		/// <summary>
		/// True when the buffer offset lies inside the payload of a {n} escape. Braces are scanned
		/// from offset 0, and each payload is jumped over: for "{3}abc" the closing brace is at 2,
		/// offsets 3 to 5 are escaped, and the scan resumes at 6.
		/// </summary>
		private bool m_IsEscaped(int iIndexEscaped)
		{
			bool bResult = false;
			if(m_bUseUtf8Escape)
			{
				//Look for {
				//By looking start from the beginning
				int iOpenBrace = 0;
				int iCloseBrace = 0;
				bool bContinue = true;
				while(!bResult && bContinue)
				{
					bContinue = false;
					iOpenBrace = m_cirbuf.FindData((byte)'{', iOpenBrace);
					if(iOpenBrace != -1)
					{
						iCloseBrace = m_cirbuf.FindData((byte)'}', iOpenBrace);
						if(iCloseBrace != -1)
						{
							byte[] arrNumber = m_cirbuf.Peek(iOpenBrace+1, iCloseBrace-1-iOpenBrace);
							// More than four characters between the braces is never read as a
							// length.
							if(arrNumber == null || arrNumber.Length > 4)
								continue;	//Not a length, stop looking
							int iEscapedLength = 0;
							bool bNumeric = true;
							for(int iIndex = 0; iIndex < arrNumber.Length; iIndex++)
							{
								int iDigit = arrNumber[iIndex]-(byte)'0';
								if(iDigit >= 0 && iDigit <= 9)
									{iEscapedLength*=10; iEscapedLength+=iDigit;}
								else
								{
									bNumeric = false;
									break;
								}
							}
							if(bNumeric)
							{
								//Is index in this escaped length
								if(iIndexEscaped > iCloseBrace && iIndexEscaped < iCloseBrace+1+iEscapedLength)
									bResult = true;
								else
								{
									iOpenBrace = iCloseBrace+1+iEscapedLength;
									bContinue = true;
									continue;
								}
							}
						}
					}
				}
			}
			return bResult;
		}

		/// <summary>
		/// Clear buffer if no sentences to be used in it.
		/// </summary>
		public virtual void Reset()
		{
			m_cirbuf.Reset();
			m_bPrefixFound = false;
		}

		/// <summary>
		/// Read all data left in the buffer.
		/// </summary>
		/// <returns>Data in buffer or null if empty</returns>
		public virtual byte[] ReadBuffer()
		{
			if(m_cirbuf.UsedLength > 0)
				return m_cirbuf.Read(m_cirbuf.UsedLength);
			else
				return null;
		}

		/// <summary>
		/// Property telling if no start prefix should be used
		/// </summary>
		protected virtual bool NoStartPrefix
		{
			get{return (m_arrStartPrefix.Length == 1 && m_arrStartPrefix[0].Length == 0);}
		}

		/// <summary>
		/// Property telling if repeated start prefixes before the end pattern should be ignored
		/// </summary>
		protected virtual bool IgnoreRepeatedStartPrefix
		{
			get{return false;}
		}

		/// <summary>
		/// Validate sentence to assure nothing changed in it.
		/// </summary>
		/// <param name="arrData">Nmea sentence</param>
		/// <returns>True if OK and can be parsed</returns>
		protected virtual bool ValidateSentence(byte[] arrData)
		{
			byte	bData = 0;
			byte	bChecksum = 0;
			bool	bChecksumFound = false;
			//We assume no checksum and if so we return false

			//Validate data except prefix and checksum, those are handled
			if(arrData != null)
			{
				int iLength = arrData.Length;
				// Starting at 1 leaves the '$' or '!' prefix out of the XOR.
				for(int i = 1; i < iLength; i++)
				{
					// A '*' only counts as the checksum marker when exactly two hex characters, or
					// two plus the end pattern in use, follow it; an earlier '*' is XORed in as
					// data.
					if(arrData[i] == (byte)'*' &&
						(i+3 == iLength ||						//End with checksum
							(i+3)+m_arrEndPattern[m_iUsedEndPatternIndex].Length == iLength) )	//End with end pattern
					{
						bChecksum = AsciiHexToByte(arrData[i+1], arrData[i+2]);
						bChecksumFound = true;
						break;	//Skip checksum and all after
					}
					else
						bData ^= arrData[i];	//Calculate checksum
				}
			}

			//Something wrong if not checksum found
			return (bChecksumFound && bData == bChecksum);
		}
		
		/// <summary>
		/// Create a Sentence object. Derived classes build their custom sentences.
		/// </summary>
		/// <param name="arrSentence">Nmea data</param>
		/// <returns>New correct Sentence object</returns>
		protected virtual Sentence CreateSentence(byte[] arrSentence)
		{
			return new Sentence(arrSentence);
		}

		/// <summary>
		/// Convert from ascii hex to byte.
		/// Like 0x32 0x43 to int 0x2C
		/// Parameters are the same as used in the ascii hex 
		/// representation, byetAsciiHi first.
		/// </summary>
		/// <param name="byteAsciiHi"></param>
		/// <param name="byteAsciiLo"></param>
		/// <returns>Actual returned bibary value</returns>
		public static byte AsciiHexToByte(byte byteAsciiHi, byte byteAsciiLo)
		{
			// Lower case a-f is shifted to upper case so both cases give the same value. Other
			// non-digit characters are not rejected and give out-of-range nibbles.
			if(byteAsciiHi >= (byte)'a' && byteAsciiHi <= (byte)'f')
				byteAsciiHi -= 32;
			if(byteAsciiLo >= (byte)'a' && byteAsciiLo <= (byte)'f')
				byteAsciiLo -= 32;

			return (byte)(((byteAsciiHi<(byte)'0' || byteAsciiHi>(byte)'9') ? (byteAsciiHi - (byte)'A'+10) : byteAsciiHi-(byte)'0')*16 +
				((byteAsciiLo<(byte)'0' || byteAsciiLo>(byte)'9') ? (byteAsciiLo - (byte)'A'+10) : (byteAsciiLo-(byte)'0')));
		}

		/// <summary>
		/// Correct a GPS time for midnight errors against current UTC.
		/// If more than 18 hours behind, a day is added.
		/// If more than 6 hours ahead, a day is removed.
		/// </summary>
		/// <param name="dtGPS">GPS date and time</param>
		/// <returns>UTC date and time</returns>
		public static DateTime CheckMidnightError(DateTime dtGPS)
		{
			// A time given without date, e.g. 23:59 read at 00:01 UTC, is moved into the range 18
			// hours behind to 6 hours ahead of now by adding or removing a day.
			DateTime dtUTC = DateTime.UtcNow;
			if(dtGPS < (dtUTC-new TimeSpan(18,0,0)))	//More than 18 hours diff
				dtGPS += new TimeSpan(1, 0, 0, 0);
			if(dtGPS > (dtUTC+new TimeSpan(6,0,0)))	//More than 6 hours to far
				dtGPS -= new TimeSpan(1, 0, 0, 0);
			return dtGPS;
		}

		/// <summary>
		/// Parse Nmea coordinate value, i.e. Latitude or Longitude.
		/// Format: ddmm.mmmmmm
		/// </summary>
		/// <param name="strField">Nmea string data</param>
		/// <param name="strHemi">Hemisphere N S E W</param>
		/// <returns>Decimal degrees in East-And-North positive system</returns>
		public static double ParseNmeaCoordinate(string strField, string strHemi)
		{
			// Empty or "0" fields give 0 without needing a decimal point.
			double dblReturn = 0;

			//Check if data correct
			if(strField != "" && strField != "0")
			{
				if(strField.IndexOf(".") == -1)
					throw new NmeaFormatException("Value must contain \".\" '" + strField + "'");
			}

			//Parse
			try
			{
				//ddmm.mmmmmmmmd
				double dValue = ParseNmeaDouble(strField);
				int	iIntPart = (int)dValue;
				int iModulo = iIntPart%100;
				int iDegrees = (iIntPart-iModulo)/100;
				// ddmm.mmm split: 5930.5 gives 59 degrees plus 30.5 minutes / 60, i.e. 59.508333.
				dblReturn = iDegrees+(((double)iModulo+(dValue-iIntPart))/60);
			}
			catch(Exception e)
			{
				throw new NmeaFormatException(e.Message + " '" + strField + "'");
			}

			//Validate, checking only that it is not to big
			if(dblReturn > 360)
				throw new NmeaFormatException("Value to big, cannot be NMEA coordinate. " + dblReturn);

			// Empty or null hemisphere keeps the value positive; anything other than N, S, E or W
			// throws.
			if(strHemi != "" && strHemi != null)
			{
				if(strHemi == "E")
				{
				}
				else if(strHemi == "W")
				{
					dblReturn = -dblReturn;
				}
				else if(strHemi == "N")
				{
				}
				else if(strHemi == "S")
				{
					dblReturn = -dblReturn;
				}
				else
				{
					throw new NmeaFormatException("Unknown hemisphere. Must be N, S, E or W.");
				}
			}
			return dblReturn;
		}

		/// <summary>
		/// Parse Nmea date and time.
		/// Format: ddmmyy and hhmmss.ssss
		/// </summary>
		/// <param name="strFieldDate">Date in NMEA format</param>
		/// <param name="strFieldTime">Time in NMEA format</param>
		/// <returns>UTC DateTime value</returns>
		public static DateTime ParseNmeaDateTime(string strFieldDate, string strFieldTime)
		{
			DateTime dtReturn = DateTime.MinValue;

			try
			{
				// A time of "000000", a missing field or a date longer than six characters gives
				// DateTime.MinValue rather than an error.
				if( !(strFieldTime == "000000" || strFieldTime == "") &&
					!(string.IsNullOrEmpty(strFieldDate) || string.IsNullOrEmpty(strFieldTime)) && strFieldDate.Length <= 6)
				{
					// Leading zeros lost by the sender are restored, e.g. date "10124" becomes
					// "010124".
					if(strFieldDate.Length<6) strFieldDate = strFieldDate.PadLeft(6,'0');
					if(strFieldTime.Length<6) strFieldTime = strFieldTime.PadLeft(6,'0');

					//Date and time validation
					bool bOk = true;
					int iDay=0;
					int iMonth=0;
					int iYear=0;
					if (bOk) bOk = int.TryParse(strFieldDate.Substring(4,2), out iYear);   
					if (bOk) bOk = int.TryParse(strFieldDate.Substring(2,2), out iMonth);   
					if (bOk) bOk = int.TryParse(strFieldDate.Substring(0,2), out iDay);   

					int iHour=0;
					int iMinute=0;
					int iSecond=0;
					double dblSecondMicro=0;
					if (bOk) bOk = int.TryParse(strFieldTime.Substring(0,2), out iHour);   
					if (bOk) bOk = int.TryParse(strFieldTime.Substring(2,2), out iMinute);   
					if (bOk) bOk = int.TryParse(strFieldTime.Substring(4,2), out iSecond);
					// The fraction is read only when more than one character follows the seconds;
					// ".25" gives 250 milliseconds.
					if (bOk && strFieldTime.Length>7)
					{
						bOk = double.TryParse(strFieldTime.Substring(6), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dblSecondMicro);
						dblSecondMicro *= 1000;
					}
					
					//Year 81-99 is 1981-1999, year 00-80 is 2000-2080
					iYear = (iYear>80)?iYear+1900:iYear+2000;
					// Invalid values such as month 13 make the DateTime constructor throw, which
					// the empty catch turns into DateTime.MinValue.
					if (bOk) dtReturn = new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond, (int)dblSecondMicro, DateTimeKind.Utc);
				}
			}
			catch(Exception)
			{
			}

			return dtReturn;
		}

		/// <summary>
		/// Parse Nmea double value
		/// </summary>
		/// <param name="strField">Nmea string data</param>
		/// <returns>Double value</returns>
		public static double ParseNmeaDouble(string strField)
		{
			double dReturn = 0.0;
			// Null or empty fields parse as 0; other bad input throws NmeaFormatException.
			if(strField != null && strField != "")
			{
				try
				{
					dReturn = double.Parse(strField, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
				}
				catch(Exception e)
				{
					throw new NmeaFormatException(e.Message + " '" + strField + "'");
				}
			}
			else
			{
				dReturn = 0;
			}
			return dReturn;
		}

		/// <summary>
		/// Parse Nmea int value
		/// </summary>
		/// <param name="strField">Nmea string data</param>
		/// <returns>Int value</returns>
		public static int ParseNmeaInt(string strField)
		{
			int iReturn = 0;
			if(strField != null && strField != "")
			{
				try
				{
					// Culture 1033 is en-US, which fixes the number format no matter what the
					// machine's culture is.
					System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(1033);
					System.Globalization.NumberFormatInfo nfi = ci.NumberFormat;
					// NumberStyles.Float accepts a decimal point, but a value with a non-zero
					// fraction fails to parse as an int.
					iReturn = int.Parse(strField, System.Globalization.NumberStyles.Float, nfi);
				}
				catch(Exception e)
				{
					throw new NmeaFormatException(e.Message + " '" + strField + "'");
				}
			}
			else
			{
				iReturn = 0;
			}
			return iReturn;
		}

		/// <summary>
		/// Parse Nmea long value
		/// </summary>
		/// <param name="strField">Nmea string data</param>
		/// <returns>Long value</returns>
		public static long ParseNmeaLong(string strField)
		{
			long lReturn = 0;
			if(strField != null && strField != "")
			{
				try
				{
					System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(1033);
					System.Globalization.NumberFormatInfo nfi = ci.NumberFormat;
					lReturn = long.Parse(strField, System.Globalization.NumberStyles.Float, nfi);
				}
				catch(Exception e)
				{
					throw new NmeaFormatException(e.Message + " '" + strField + "'");
				}
			}
			else
			{
				lReturn = 0;
			}
			return lReturn;
		}

		/// <summary>
		/// Parse Nmea hex value
		/// </summary>
		/// <param name="strField">Nmea string data</param>
		/// <returns>Int value</returns>
		public static int ParseNmeaHex(string strField)
		{
			int iReturn = 0;
			if(strField != null && strField != "")
			{
				try
				{
					// Accepts hex digits only, without a "0x" prefix; values above int.MaxValue
					// throw.
					iReturn = int.Parse(strField, System.Globalization.NumberStyles.HexNumber);
				}
				catch(Exception e)
				{
					throw new NmeaFormatException(e.Message + " '" + strField + "'");
				}
			}
			else
			{
				iReturn = 0;
			}
			return iReturn;
		}
		
		/// <summary>
		/// Parse Nmea bool value
		/// </summary>
		/// <param name="strField">Nmea string data</param>
		/// <returns>Bool value</returns>
		public static bool ParseNmeaBool(string strField)
		{
			// Only the value 1 counts as true; empty gives false.
			return(ParseNmeaInt(strField) == 1);
		}

		/// <summary>
		/// Merge two byte arrays into one
		/// </summary>
		/// <param name="arrOne">First array</param>
		/// <param name="arrTwo">Second array</param>
		/// <returns>Merged array</returns>
		public static byte[] Merge(byte[] arrOne, byte[] arrTwo)
		{
			byte[] arrReturn = null;
			// When one array is empty or null the other is returned as is, not as a copy.
			if(arrTwo == null || arrTwo.Length == 0)
				arrReturn = arrOne;
			else if(arrOne == null || arrOne.Length == 0)
				arrReturn = arrTwo;
			else
			{
				arrReturn = new byte[arrOne.Length + arrTwo.Length];
				//Copy array one
				for(int i = 0; i < arrOne.Length; i++)
				{
					arrReturn[i] = arrOne[i];
				}
				//Copy array two
				for(int i = 0; i < arrTwo.Length; i++)
				{
					arrReturn[arrOne.Length + i] = arrTwo[i];
				}
			}
			return arrReturn;
		}
	}
}
