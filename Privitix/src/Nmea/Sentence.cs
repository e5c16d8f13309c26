using System;
using System.Text;
using System.Collections;

namespace Privitix.Nmea
{
	/// <summary>
	/// A NMEA Sentence
	/// </summary>
	public class Sentence
	{
		private string	m_strData = null;
		private byte[]	m_arrData = null;
		private	string[] m_arrStringFields = null;	//Lazy initiated when need for delimiter handling
		private byte[][] m_arrBinaryFields = null;
		/// <summary>
		/// Fields are split on ',', and '*' or CR ends the last one.
		/// </summary>
		private char[]  m_arrDelimiters = new char[]{',', '*', '\r'};
		private bool	m_bUseUtf8Encoding = false;
		private string[]  m_arrEndPattern = new string[]{"*", "\r"};

		/// <summary>
		/// Creates a Sentence from the the give byte array.
		/// </summary>
		/// <param name="arrData">Nmea sentence in byte array</param>
		internal Sentence(byte[] arrData)
		{
			// Byte arrays are not copied; ToByteArray returns the same array passed in.
			m_strData = Encoding.UTF8.GetString(arrData, 0, arrData.Length);
			m_arrData = arrData;
			m_bUseUtf8Encoding = true;
		}

		/// <summary>
		/// Creates a Sentence from the the give byte array.
		/// </summary>
		/// <param name="arrData">Nmea sentence in byte array</param>
		/// <param name="bDummy">Ignore this ==true ASCII</param>
		protected Sentence(byte[] arrData, bool bDummy) : this(arrData)
		{
			// Runs after the UTF8 constructor and replaces its string with an ASCII decode, so
			// bytes above 127 become '?'.
			ASCIIEncoding enc = new ASCIIEncoding();
			m_strData = enc.GetString(arrData, 0, arrData.Length);
			m_arrData = arrData;
			m_bUseUtf8Encoding = false;
		}

		/// <summary>
		/// Creates a Sentence from the the give byte array.
		/// </summary>
		/// <param name="arrData">Nmea sentence in byte array</param>
		/// <param name="arrDelimiters">Delimiters used to parse the data</param>
		/// <param name="arrEndPattern">End pattern used to find a Nmea sentence</param>
		protected Sentence(byte[] arrData, char[] arrDelimiters, string[] arrEndPattern) : this(arrData, true)
		{
			if(arrDelimiters != null)
			{
				m_arrDelimiters = arrDelimiters;
			}
			if(arrEndPattern != null)
			{
				m_arrEndPattern = arrEndPattern;
			}
			m_bUseUtf8Encoding = false;
		}

		/// <summary>
		/// Creates a Sentence from the the give byte array.
		/// </summary>
		/// <param name="arrData">Nmea sentence in byte array</param>
		/// <param name="arrDelimiters">Delimiters used to parse the data</param>
		protected Sentence(byte[] arrData, char[] arrDelimiters) : this(arrData, arrDelimiters, null)
		{}

		/// <summary>
		/// This returns a String containing all the text in the field at the 
		/// given position.
		/// </summary>
		/// <param name="iIndex">The 0-based index of the field containing the 
		/// data to be returned.</param>
		/// <returns>Null if iIndex is out of bounds.</returns>
		public virtual string GetField(int iIndex)
		{
			m_MakeFields();
			string strReturn = null;

			if(iIndex >= 0 && iIndex < m_arrStringFields.Length)
			{
				strReturn = m_arrStringFields[iIndex];
			}
			return strReturn;
		}

		/// <summary>
		/// Returns a Byte array if it contain an binary field at the given index.
		/// Otherwise it is a UTF8 encoded string.
		/// </summary>
		/// <param name="iIndex">The 0-based index of the field containing the 
		/// data to be returned.</param>
		public virtual byte[] GetBinaryField(int iIndex)
		{
			m_MakeFields();
			byte[] arrReturn = null;
			if(iIndex >= 0 && iIndex < m_arrStringFields.Length)
			{
				// Filled only by the UTF8 path; in ASCII mode m_arrBinaryFields stays null, so
				// the string field is encoded instead.
				if(m_arrBinaryFields != null)
					arrReturn = m_arrBinaryFields[iIndex];
				if(arrReturn == null)
				{
					//UTF8 needed to get correct length for longer strings
					arrReturn = Encoding.UTF8.GetBytes(m_arrStringFields[iIndex]);
				}
			}
			return arrReturn;
		}

		/// <summary>
		/// Search for a field in a sentence and return field index
		/// </summary>
		/// <param name="strSearch">Max eight chars</param>
		/// <returns>Index or -1</returns>
		public int FindField(string strSearch)
		{
			return FindField(strSearch, 0);
		}

		/// <summary>
		/// Search for a field in a sentence and return field index
		/// </summary>
		/// <param name="strSearch">Max eight chars</param>
		/// <param name="iStartIndex">0-based start index</param>
		/// <returns>Index or -1</returns>
		public virtual int FindField(string strSearch, int iStartIndex)
		{
			int iReturn = -1;

			for(int i = iStartIndex; i < FieldCount; i++)
			{
				string strField = GetField(i);
				// Compares case-insensitively with invariant culture; null fields are found only
				// when searching for null.
				if(string.Compare(strField, strSearch, true,
					System.Globalization.CultureInfo.InvariantCulture)==0)
				{
					iReturn = i;
					break;
				}
			}

			return iReturn;
		}

		/// <summary>
		/// Simpler GetData, "[5]".
		/// </summary>
		public string this[int iIndex]
		{
			get{return GetField(iIndex);}
		}

		/// <summary>
		/// The command string which is data[0]. Can e.g be $PSRF115 as well.
		/// </summary>
		/// <returns>Command string</returns>
		public virtual string GetCommand()
		{
			return GetField(0);
		}

		/// <summary>
		/// Return last part of command field
		/// </summary>
		/// <param name="iLength">Length to return</param>
		/// <returns>command or part of it</returns>
		public string GetCommand(int iLength)
		{
			string strReturn = GetCommand();
			if(strReturn != null)
			{
				// Commands shorter than the length are returned in full, e.g. GetCommand(5) on
				// "$GPRMC" gives "PRMC" only when it is longer than 5.
				if(iLength < strReturn.Length)
					strReturn = strReturn.Substring(strReturn.Length-iLength, iLength);
			}
			return strReturn;
		}

		/// <summary>
		/// Number of fields in this sentence
		/// </summary>
		public int FieldCount
		{
			get
			{
				m_MakeFields();
				return m_arrStringFields.Length;
			}
		}
		private void m_MakeFields()
		{
			if(m_arrStringFields == null)
				m_arrStringFields = MakeFields(m_strData);
		}

		/// <summary>
		/// Split data into array using chars in m_arrDelimiters
		/// </summary>
		/// <param name="strData"></param>
		/// <returns>Array with the fields</returns>
		protected virtual string[] MakeFields(string strData)
		{
			string[] arrReturn = null;
			if(!m_bUseUtf8Encoding)
			{
				//A modified NMEA Sentence also contains checksum
				int iStarIndex = -1;
				// Text is cut at the earliest of the end patterns, so the checksum and CR never
				// turn into fields.
				for(int i = 0; i < m_arrEndPattern.Length; i++)
				{
					int iEndIndex = strData.IndexOf(m_arrEndPattern[i]);
					if(iEndIndex != -1 && (iEndIndex < iStarIndex || iStarIndex == -1))
					{
						iStarIndex = iEndIndex;
					}
				}
				string strStrip = (iStarIndex != -1) 
					? strData.Substring(0, iStarIndex) : strData;
				arrReturn = strStrip.Split(m_arrDelimiters);
			}
			else	//Implement that fields can contain delimiters as well, e.g "NR RTCM"
			{
				System.Collections.ArrayList stringFields = 
					new ArrayList();
				System.Collections.ArrayList binaryFields = new ArrayList();

				//Pick field starting at p
				string strToNmeaField = null;
				byte[] arrToBinary = null;
				int p = 0;
				byte b = 0;
				do
				{
					strToNmeaField = null;
					arrToBinary = null;	//Always binary representation of current field

					//Start from the beginning trying to find {
					if(p < m_arrData.Length && m_arrData[p] == (byte)'{')
					{
						//Might be a {}
						int iLength = 0;	//length beteen {}
						// At most four length digits are read between the braces, matching the
						// parser's escape check.
						for(int i = 1; i < 6 && p+i < m_arrData.Length; i++)
						{
							byte bLength = m_arrData[p+i];
							if(bLength == (byte)'}')
							{
								//Length must fit within the data
								if(iLength > m_arrData.Length - (p+i+1))
									break;
								p += i+1;	//get rid of {length}, start from string again
								strToNmeaField = 
									Encoding.UTF8.GetString(m_arrData, p, iLength);	//get next string
								
								//Copy iLength bytes as binary array
								arrToBinary = new byte[iLength];
								for(int b2 = 0; b2 < iLength; b2++)
								{
									arrToBinary[b2] = m_arrData[p+b2];
								}

								p += iLength;	//Get rid of parsed UTF8 string
								break;
							}
							//Is it a length
							if(bLength >= (byte)'0' && bLength <= (byte)'9')
							{
								iLength *= 10;
								iLength += bLength-(byte)'0';
							}
							else	//Nope not a length
								break;
						}
					}
					
					if(strToNmeaField == null && p < m_arrData.Length)
					{
						//From p find delimiter
						for(int i = p; strToNmeaField == null && i < m_arrData.Length; i++)
						{
							//Check if delimiter found
							b = m_arrData[i];
							for(int j = 0; strToNmeaField == null && j < m_arrDelimiters.Length; j++)
							{
								if(b == (byte)m_arrDelimiters[j])
								{
									// Two delimiters next to each other give an empty string, not
									// null, so the loop goes on.
									if(i==p) 
									{
										strToNmeaField = "";
									}
									else
									{
										strToNmeaField = Encoding.UTF8.GetString(m_arrData, p, i-p);
									}
									p = i;
								}
							}
						}
					}
	
					if(strToNmeaField != null)
					{
						stringFields.Add(strToNmeaField);
						binaryFields.Add(arrToBinary);
					}

					//If delimitor star or cr stop
					if(p >= m_arrData.Length)
					{
						strToNmeaField = null;
					}
					else
					{
						b = m_arrData[p];
						// Fields stop at '*' or CR; the checksum is never returned as a field.
						if(b == (byte)'*' || b == (byte)'\r')
							strToNmeaField = null;
					}
					p++;
				}
				while(strToNmeaField != null);
				arrReturn = (string[])stringFields.ToArray(typeof(string));
				m_arrBinaryFields = (byte[][])binaryFields.ToArray(typeof(byte[]));
			}
			return arrReturn;
		}

		/// <summary>
		/// Return the entire sentence.
		/// </summary>
		public override string  ToString()
		{
			return m_strData;
		}

		/// <summary>
		/// Overriden for equal test
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			Sentence s1 = null;
			bool bReturn = false;
			try
			{
				s1 = (Sentence)obj;
				bReturn = ToString().Equals(s1.ToString());
			}
			catch(Exception)
			{
			}
			return bReturn;
		}
		
		/// <summary>
		/// Overriden for properly hash handling
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Equals compares text, so the hash is taken from the same text.
			return ToString().GetHashCode();
		}

		/// <summary>
		/// Return this Sentence in byte array format
		/// </summary>
		/// <returns></returns>
		public byte[] ToByteArray()
		{
			return m_arrData;
		}
	}
}
