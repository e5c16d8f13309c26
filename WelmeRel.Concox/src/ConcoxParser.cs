using System;
using System.Text;

namespace WelmeRel.Concox
{
	/// <summary>
	/// Base of the Concox frame parsers: reads the big-endian numbers, BCD digits and dates of the
	/// frames.
	/// </summary>
	public class ConcoxParser
	{
		public static int ParseUInt16(byte[] arrData, int iStartIndex)
		{
			return (arrData[iStartIndex] << 8) | arrData[iStartIndex + 1];
		}

		public static int ParseUInt24(byte[] arrData, int iStartIndex)
		{
			return (arrData[iStartIndex] << 16) | (arrData[iStartIndex + 1] << 8) | arrData[iStartIndex + 2];
		}

		public static int ParseInt32(byte[] arrData, int iStartIndex)
		{
			return (arrData[iStartIndex] << 24) | (arrData[iStartIndex + 1] << 16) | (arrData[iStartIndex + 2] << 8) | arrData[iStartIndex + 3];
		}

		/// <summary>
		/// Two digits a byte, e.g. 0x03 0x56 gives "0356".
		/// </summary>
		public static string ParseBCDString(byte[] arrData, int iStartIndex, int iLength)
		{
			StringBuilder sbResult = new StringBuilder(iLength * 2);
			for (int i = 0; i < iLength; i++)
			{
				sbResult.Append(arrData[iStartIndex + i].ToString("X2"));
			}
			return sbResult.ToString();
		}

		/// <summary>
		/// Six bytes year (from 2000), month, day, hour, minute, second, in binary; e.g. 0x0A 0x03
		/// 0x17 0x0F 0x32 0x17 gives 2010-03-23 15:50:23. A date without month or day (the device
		/// has no time yet) gives DateTime.MinValue.
		/// </summary>
		public static DateTime ParseDateTime(byte[] arrData, int iStartIndex)
		{
			int iYear = 2000 + arrData[iStartIndex];
			int iMonth = arrData[iStartIndex + 1];
			int iDay = arrData[iStartIndex + 2];
			if (iMonth == 0 || iDay == 0)
			{
				return DateTime.MinValue;
			}
			return new DateTime(iYear, iMonth, iDay, arrData[iStartIndex + 3], arrData[iStartIndex + 4], arrData[iStartIndex + 5], DateTimeKind.Utc);
		}
	}
}
