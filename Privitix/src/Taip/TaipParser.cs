/*
 * Validates incoming Taip data and turns its fields into values. The instance passes its framing
 * markers to the Parser base and checks the XOR checksum before a TaipSentence is created. The
 * static helpers decode times, implied-decimal numbers and integers. CreateTrackPointSentence
 * picks a decoder class by command, trying PV, LN, EV, TK, CP and GP in that order, and returns
 * null when none matches.
 */
using System;
using Privitix.Geo;
using Privitix.Nmea;

namespace Privitix.Taip
{
	public class TaipParser : Parser
	{
		#region Static methods

		public static DateTime ParseTaipTimeOfDay(string strField)
		{
			DateTime dtRet;
			try
			{
				// The field is seconds since midnight, placed on today's UTC date and passed to
				// CheckMidnightError; for example, "03630" gives 01:00:30 today.
				TimeSpan tsTimeOfDay = new TimeSpan(0, 0, Int32.Parse(strField));

				dtRet = CheckMidnightError(DateTime.UtcNow.Date + tsTimeOfDay);
			}
			catch (Exception ex)
			{
				throw new TaipFormatException(String.Format("Not a valid GPS time of day: {0}", strField),
					ex);
			}

			return dtRet;
		}

		public static double ParseTaipDouble(string strField, int iDecimalIndex)
		{
			return ParseTaipDouble(strField, iDecimalIndex, false);
		}
		/// <summary>
		/// Splits off a leading '+' or '-', or assumes '+' when bNoSign is set, then treats the
		/// last iDecimalIndex digits as the fraction. For example, "+123456" with 4 gives 12 +
		/// 3456/10^4 = 12.3456, and a '-' sign negates the result. An index of -1 parses the whole
		/// number as an integer.
		/// </summary>
		public static double ParseTaipDouble(string strField, int iDecimalIndex, bool bNoSign)
		{
			double dblRet = 0;
			try
			{
				string strSign = bNoSign ? "+" : strField.Substring(0, 1);
				string strNumber = bNoSign ? strField : strField.Substring(1);

				if ((strSign != "+") && (strSign != "-"))
					throw new TaipFormatException("Not a valid Taip double field: " + (strField == null ? "null" : strField));

				int iInteger = 0;
				int iDecimals = 0;
				if (iDecimalIndex != -1)
				{
					int iIntLen = strNumber.Length - iDecimalIndex;
					iDecimals = Int32.Parse(strNumber.Substring(0, iIntLen));
					string strInteger = strNumber.Substring(iIntLen);
					iInteger = Int32.Parse(strInteger);
					// The divisor uses the fraction's text length, so leading zeros keep their
					// place: "0501" unsigned with 2 gives 5 + 1/100 = 5.01.
					dblRet = (double)iInteger / (double)Math.Pow(10, strInteger.Length) + (double)iDecimals;
				}
				else
				{
					dblRet = (double)Int32.Parse(strNumber);
				}
				if (strSign == "-")
					dblRet = -dblRet;
			}
			catch (Exception)
			{
				// Every failure, including the exception from the sign check, ends here and is
				// rethrown with the field text but without an inner exception.
				throw new TaipFormatException("Not a valid Taip double field: " + (strField == null ? "null" : strField));
			}

			return dblRet;
		}

		public static int ParseTaipInt(string strField)
		{
			return ParseNmeaInt(strField);
		}
		#endregion

		/// <summary>
		/// Hands the base Parser '&gt;' as the opening marker and both '&lt;' and CRLF as closing
		/// markers.
		/// </summary>
		public TaipParser()
			: base(new string[] { ">" }, new string[] { "<", "\r\n" })
		{
		}

		#region Overriden methods

		protected virtual bool IncludeAsterixInChecksum
		{
			get { return true; }
		}

		/// <summary>
		/// XORs bytes until it reaches a '*' that has exactly two or three bytes after it, then
		/// compares the result with the two hex digits following that '*'. A '*' elsewhere is
		/// folded into the XOR only when IncludeAsterixInChecksum is true, and scanning continues
		/// past it. Validation fails if no such '*' is found or the array is null.
		/// </summary>
		protected override bool ValidateSentence(byte[] arrData)
		{
			byte checkSumExpected = 0;
			byte checkSumActual = 0;
			bool bFound = false;

			if (arrData != null)
			{
				int iDataLength = arrData.Length;

				for (int i = 0; i < iDataLength; i++)
				{
					if (arrData[i] == '*')
					{
						if (IncludeAsterixInChecksum)
						{
							checkSumExpected ^= arrData[i];
						}

						if ((i + 3 == iDataLength) || (i + 3 + 1 == iDataLength))
						{
							checkSumActual = Parser.AsciiHexToByte(arrData[i + 1], arrData[i + 2]);
							bFound = true;
							break;
						}
					}
					else
					{
						checkSumExpected ^= arrData[i];
					}
				}
			}

			return bFound && (checkSumExpected == checkSumActual);
		}

		protected override Sentence CreateSentence(byte[] arrSentence)
		{
			return new TaipSentence(arrSentence);
		}

		#endregion

		/// <summary>
		/// The first test that matches wins; a null or unmatched sentence gives null.
		/// </summary>
		public static TaipBase CreateTrackPointSentence(TaipSentence taipSentence)
		{
			TaipBase taipRet = null;

			if (TaipPV.IsPV(taipSentence))
			{
				taipRet = new TaipPV(taipSentence);
			}
			else if (TaipLN.IsLN(taipSentence))
			{
				taipRet = new TaipLN(taipSentence);
			}
			else if (TaipEV.IsEV(taipSentence))
			{
				taipRet = new TaipEV(taipSentence);
			}
			else if (TaipTK.IsTK(taipSentence))
			{
				taipRet = new TaipTK(taipSentence);
			}
			else if (TaipCP.IsCP(taipSentence))
			{
				taipRet = new TaipCP(taipSentence);
			}
            else if (TaipGP.IsGP(taipSentence))
            {
                taipRet = new TaipGP(taipSentence);
            }

			return taipRet;
		}
	}
}
