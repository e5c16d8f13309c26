using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Privitix.Nmea
{
	/// <summary>
	/// Builds a sentence field by field: prefix, command (field 0), the fields each followed by
	/// the delimiter except the last, then "*" and the two hex digit checksum, then the postfix.
	/// By default that is "$CMD,f1,f2*CS\r\n", the form Parser and Sentence read back. A field
	/// holding ',', '*', '$', '!', '{' or a line break is written as {length}data (length in
	/// UTF8 bytes), which Sentence reads as one field. Subclasses change the framing for device
	/// protocols.
	/// </summary>
	public class SentenceBuilder
	{
		/// <summary>
		/// Characters that the parser would take for sentence structure.
		/// </summary>
		private static readonly char[] m_arrEscapeChars = new char[] { ',', '*', '\r', '\n', '$', '!', '{' };

		private static readonly byte[] m_arrDefaultDelimiter = new byte[] { (byte)',' };
		private static readonly byte[] m_arrDefaultPostfix = new byte[] { (byte)'\r', (byte)'\n' };

		/// <summary>
		/// Field values; index 0 is the command. Null is an empty field.
		/// </summary>
		private List<byte[]> m_listFields = new List<byte[]>();

		/// <summary>
		/// Fields set as binary data, always written in {length} form.
		/// </summary>
		private List<bool> m_listBinary = new List<bool>();

		public SentenceBuilder()
		{
		}

		#region Conversion methods

		/// <summary>
		/// A number with iDecimals decimals and at least iLeftPadding digits before the point
		/// (zero padded), a dot as separator and a leading '-' when negative. No point is written
		/// for 0 decimals. E.g. (-7.5, 2, 3) gives "-07.500" and (12.6, 3, 0) gives "013".
		/// </summary>
		public static string BuildNmeaDouble(double dblValue, int iLeftPadding, int iDecimals)
		{
			if (double.IsNaN(dblValue) || double.IsInfinity(dblValue))
			{
				return dblValue.ToString(CultureInfo.InvariantCulture);
			}

			string strAbs = Math.Abs(dblValue).ToString("F" + Math.Max(0, iDecimals), CultureInfo.InvariantCulture);
			int iPoint = strAbs.IndexOf('.');
			int iIntDigits = iPoint == -1 ? strAbs.Length : iPoint;
			if (iIntDigits < iLeftPadding)
			{
				strAbs = new string('0', iLeftPadding - iIntDigits) + strAbs;
			}

			// A value that rounds to zero gets no sign.
			bool bZero = strAbs.Trim('0', '.').Length == 0;
			return (dblValue < 0 && !bZero ? "-" : "") + strAbs;
		}

		/// <summary>
		/// A coordinate in NMEA form dddmm.mmmmm (degrees times 100 plus minutes), without sign:
		/// the hemisphere goes in a field of its own. iLeftPadding counts the digits before the
		/// point (4 for latitude, 5 for longitude). E.g. (-59.508333, 4, 5) gives "5930.50000".
		/// </summary>
		public static string BuildNmeaCoordinate(double dblDegrees, int iLeftPadding, int iDecimals)
		{
			// Minutes are rounded first, so 59.9999999 minutes carry into the degrees.
			double dblMinutes = Math.Round(Math.Abs(dblDegrees) * 60.0, Math.Max(0, Math.Min(15, iDecimals)), MidpointRounding.AwayFromZero);
			double dblWholeDegrees = Math.Floor(dblMinutes / 60.0);
			dblMinutes -= dblWholeDegrees * 60.0;
			return BuildNmeaDouble(dblWholeDegrees * 100.0 + dblMinutes, iLeftPadding, iDecimals);
		}

		/// <summary>
		/// A coordinate in NMEA form with five decimals of minutes and no padding.
		/// </summary>
		public static string BuildNmeaCoordinate(double dblDegrees)
		{
			return BuildNmeaCoordinate(dblDegrees, 0, 5);
		}

		/// <summary>
		/// Date as ddmmyy.
		/// </summary>
		public static string BuildNmeaDate(DateTime dtUTC)
		{
			return dtUTC.ToString("ddMMyy", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Time as hhmmss.sss (milliseconds after the point).
		/// </summary>
		public static string BuildNmeaTime(DateTime dtUTC)
		{
			return dtUTC.ToString("HHmmss.fff", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// "1" for true, "0" for false.
		/// </summary>
		public static string BuildNmeaBool(bool bValue)
		{
			return bValue ? "1" : "0";
		}

		/// <summary>
		/// An integer zero padded to at least iPadding digits, e.g. (7, 3) gives "007".
		/// </summary>
		public static string BuildNmeaInt(int iValue, int iPadding)
		{
			string strDigits = Math.Abs((long)iValue).ToString(CultureInfo.InvariantCulture).PadLeft(iPadding, '0');
			return (iValue < 0 ? "-" : "") + strDigits;
		}

		/// <summary>
		/// Upper case hex zero padded to at least iPadding digits, e.g. (60, 4) gives "003C".
		/// </summary>
		public static string BuildNmeaHex(int iValue, int iPadding)
		{
			return iValue.ToString("X", CultureInfo.InvariantCulture).PadLeft(iPadding, '0');
		}

		#endregion

		#region Fields

		/// <summary>
		/// Sets field 0, written as given.
		/// </summary>
		public void SetCommand(string strCommand)
		{
			m_SetField(0, m_Encode(strCommand), false);
		}

		public virtual void SetField(int iIndex, string strValue)
		{
			m_SetField(iIndex, m_Encode(strValue), false);
		}

		public virtual void SetField(int iIndex, int iValue)
		{
			m_SetField(iIndex, m_Encode(iValue.ToString(CultureInfo.InvariantCulture)), false);
		}

		/// <summary>
		/// Sets a field of raw bytes, written as {length}data.
		/// </summary>
		public void SetBinaryField(int iIndex, byte[] arrData)
		{
			m_SetField(iIndex, arrData, true);
		}

		/// <summary>
		/// Field value as text, or null when not set.
		/// </summary>
		public string this[int iIndex]
		{
			get
			{
				return (iIndex >= 0 && iIndex < m_listFields.Count && m_listFields[iIndex] != null)
					? m_Decode(m_listFields[iIndex]) : null;
			}
			set { SetField(iIndex, value); }
		}

		/// <summary>
		/// Sets the number of fields, command included: missing ones are written empty, and
		/// fields from iLength on are dropped. Setting a later field adds fields again.
		/// </summary>
		public virtual void SetLength(int iLength)
		{
			while (m_listFields.Count < iLength)
			{
				m_listFields.Add(null);
				m_listBinary.Add(false);
			}
			if (m_listFields.Count > iLength)
			{
				m_listFields.RemoveRange(iLength, m_listFields.Count - iLength);
				m_listBinary.RemoveRange(iLength, m_listBinary.Count - iLength);
			}
		}

		/// <summary>
		/// Clears all fields, command included.
		/// </summary>
		public void Reset()
		{
			m_listFields.Clear();
			m_listBinary.Clear();
		}

		private void m_SetField(int iIndex, byte[] arrValue, bool bBinary)
		{
			if (iIndex < 0)
				throw new ArgumentOutOfRangeException("iIndex", iIndex, "Field index may not be negative.");
			if (iIndex >= m_listFields.Count)
			{
				m_SetLength(iIndex + 1);
			}
			m_listFields[iIndex] = arrValue;
			m_listBinary[iIndex] = bBinary;
		}

		/// <summary>
		/// Grows the field list without going through the (overridable) SetLength.
		/// </summary>
		private void m_SetLength(int iLength)
		{
			while (m_listFields.Count < iLength)
			{
				m_listFields.Add(null);
				m_listBinary.Add(false);
			}
		}

		#endregion

		#region Output

		/// <summary>
		/// The sentence bytes.
		/// </summary>
		public byte[] ToByteArray()
		{
			List<byte> listBytes = new List<byte>();

			byte[] arrPrefix = GetPrefix();
			if (arrPrefix != null)
				listBytes.AddRange(arrPrefix);

			for (int i = 0; i < m_listFields.Count; i++)
			{
				byte[] arrField = m_listFields[i];
				if (arrField != null)
				{
					// The command is written as given; other fields are escaped where needed.
					if (i > 0 && EscapeUTF8 && (m_listBinary[i] || m_NeedsEscape(arrField)))
						listBytes.AddRange(Encoding.ASCII.GetBytes("{" + arrField.Length.ToString(CultureInfo.InvariantCulture) + "}"));
					listBytes.AddRange(arrField);
				}
				if (i < m_listFields.Count - 1)
				{
					byte[] arrDelimiter = GetDelimiter(i);
					if (arrDelimiter != null)
						listBytes.AddRange(arrDelimiter);
				}
			}

			if (HasChecksum())
			{
				listBytes.Add((byte)'*');
				byte bChecksum = CalcChecksum(listBytes.ToArray());
				listBytes.AddRange(Encoding.ASCII.GetBytes(bChecksum.ToString("X2", CultureInfo.InvariantCulture)));
			}

			byte[] arrPostfix = GetPostfix();
			if (arrPostfix != null)
				listBytes.AddRange(arrPostfix);

			return listBytes.ToArray();
		}

		public Sentence ToSentence()
		{
			return CreateSentence(ToByteArray());
		}

		public override string ToString()
		{
			byte[] arrData = ToByteArray();
			return EscapeUTF8 ? Encoding.UTF8.GetString(arrData) : Encoding.ASCII.GetString(arrData);
		}

		#endregion

		#region Framing, overridable

		/// <summary>
		/// Makes the sentence object of the built bytes.
		/// </summary>
		protected virtual Sentence CreateSentence(byte[] arrSentence)
		{
			return new Sentence(arrSentence);
		}

		/// <summary>
		/// Bytes before the command; none by default (the command carries its '$').
		/// </summary>
		protected virtual byte[] GetPrefix()
		{
			return null;
		}

		/// <summary>
		/// Bytes after the checksum; CR LF by default.
		/// </summary>
		protected virtual byte[] GetPostfix()
		{
			return m_arrDefaultPostfix;
		}

		/// <summary>
		/// Bytes between field iFieldIndex and the next one; ',' by default.
		/// </summary>
		protected virtual byte[] GetDelimiter(int iFieldIndex)
		{
			return m_arrDefaultDelimiter;
		}

		protected virtual bool HasChecksum()
		{
			return true;
		}

		/// <summary>
		/// True: text is UTF8 and fields that hold structure characters are written in
		/// {length} form. False: text is ASCII and written as is.
		/// </summary>
		protected virtual bool EscapeUTF8
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the sentence so far, ending with '*'. The NMEA checksum: XOR of the bytes after
		/// the prefix (or after the leading '$' when there is no prefix) up to the '*'.
		/// </summary>
		protected virtual byte CalcChecksum(byte[] arrSentence)
		{
			byte[] arrPrefix = GetPrefix();
			int iStart = (arrPrefix != null && arrPrefix.Length > 0) ? arrPrefix.Length : 1;
			byte bChecksum = 0;
			for (int i = iStart; i < arrSentence.Length - 1; i++)
			{
				bChecksum ^= arrSentence[i];
			}
			return bChecksum;
		}

		#endregion

		private byte[] m_Encode(string strValue)
		{
			if (strValue == null)
				return null;
			return EscapeUTF8 ? Encoding.UTF8.GetBytes(strValue) : Encoding.ASCII.GetBytes(strValue);
		}

		private string m_Decode(byte[] arrValue)
		{
			return EscapeUTF8 ? Encoding.UTF8.GetString(arrValue) : Encoding.ASCII.GetString(arrValue);
		}

		private static bool m_NeedsEscape(byte[] arrField)
		{
			foreach (byte b in arrField)
			{
				if (Array.IndexOf(m_arrEscapeChars, (char)b) != -1)
					return true;
			}
			return false;
		}
	}
}
