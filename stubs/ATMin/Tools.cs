// Stand-in for AT.MIN.Tools, the public-domain C printf port for C# that Privitix.Text.ScriptParser
// calls; written for this project from its callers, not the original source. Compiled into
// Privitix (020) by its project file.
using System;
using System.Globalization;
using System.Text;

namespace AT.MIN
{
	public static class Tools
	{
		/// <summary>
		/// C-style printf formatting: %[flags][width][.precision][length]conversion with flags
		/// - + space # 0, width and precision as digits or *, length modifiers h l L (ignored) and
		/// the conversions d i u o x X f F e E g G c s %. Numbers use the separators of
		/// formatProvider. Text arguments are parsed for numeric conversions; a missing argument
		/// counts as empty text or zero.
		/// </summary>
		public static string sprintf(IFormatProvider formatProvider, string format, params object[] parameters)
		{
			NumberFormatInfo nfi = NumberFormatInfo.GetInstance(formatProvider);
			if (parameters == null)
				parameters = new object[] { null };
			StringBuilder sb = new StringBuilder();
			int iParam = 0;
			int i = 0;
			while (i < format.Length)
			{
				char c = format[i++];
				if (c != '%' || i >= format.Length)
				{
					sb.Append(c);
					continue;
				}
				if (format[i] == '%')
				{
					sb.Append('%');
					i++;
					continue;
				}

				int iStart = i - 1;
				bool bLeft = false, bPlus = false, bSpace = false, bAlternate = false, bZero = false;
				for (; i < format.Length; i++)
				{
					char f = format[i];
					if (f == '-') bLeft = true;
					else if (f == '+') bPlus = true;
					else if (f == ' ') bSpace = true;
					else if (f == '#') bAlternate = true;
					else if (f == '0') bZero = true;
					else break;
				}

				int iWidth = 0;
				if (i < format.Length && format[i] == '*')
				{
					iWidth = ToInt64(NextParameter(parameters, ref iParam), nfi) is long l ? (int)l : 0;
					if (iWidth < 0)
					{
						bLeft = true;
						iWidth = -iWidth;
					}
					i++;
				}
				else
				{
					while (i < format.Length && Char.IsDigit(format[i]))
						iWidth = iWidth * 10 + (format[i++] - '0');
				}

				int iPrecision = -1;
				if (i < format.Length && format[i] == '.')
				{
					i++;
					iPrecision = 0;
					if (i < format.Length && format[i] == '*')
					{
						iPrecision = (int)(ToInt64(NextParameter(parameters, ref iParam), nfi) ?? 0);
						if (iPrecision < 0)
							iPrecision = -1;
						i++;
					}
					else
					{
						while (i < format.Length && Char.IsDigit(format[i]))
							iPrecision = iPrecision * 10 + (format[i++] - '0');
					}
				}

				while (i < format.Length && (format[i] == 'h' || format[i] == 'l' || format[i] == 'L'))
					i++;

				if (i >= format.Length)
				{
					// An unfinished specification is copied as it stands.
					sb.Append(format, iStart, format.Length - iStart);
					break;
				}

				char conversion = format[i++];
				string strSign = String.Empty;
				string strPrefix = String.Empty;
				string strBody;
				bool bNumeric = true;
				switch (conversion)
				{
					case 'd':
					case 'i':
						{
							long lValue = ToInt64(NextParameter(parameters, ref iParam), nfi) ?? 0;
							strBody = IntegerDigits(lValue < 0 ? (ulong)(-(lValue + 1)) + 1 : (ulong)lValue, 10, false, iPrecision);
							strSign = lValue < 0 ? nfi.NegativeSign : (bPlus ? nfi.PositiveSign : (bSpace ? " " : String.Empty));
							break;
						}
					case 'u':
					case 'o':
					case 'x':
					case 'X':
						{
							object oValue = NextParameter(parameters, ref iParam);
							ulong ulValue = ToUInt64(oValue, nfi);
							int iBase = conversion == 'o' ? 8 : (conversion == 'u' ? 10 : 16);
							strBody = IntegerDigits(ulValue, iBase, conversion == 'X', iPrecision);
							if (bAlternate && ulValue != 0)
							{
								if (conversion == 'o' && !strBody.StartsWith("0"))
									strBody = "0" + strBody;
								else if (conversion == 'x')
									strPrefix = "0x";
								else if (conversion == 'X')
									strPrefix = "0X";
							}
							break;
						}
					case 'f':
					case 'F':
					case 'e':
					case 'E':
					case 'g':
					case 'G':
						{
							double dValue = ToDouble(NextParameter(parameters, ref iParam), nfi);
							bool bNegative = dValue < 0 || (dValue == 0 && Double.IsNegativeInfinity(1 / dValue));
							strSign = bNegative ? nfi.NegativeSign : (bPlus ? nfi.PositiveSign : (bSpace ? " " : String.Empty));
							strBody = FloatBody(Math.Abs(dValue), conversion, iPrecision < 0 ? 6 : iPrecision, bAlternate, nfi);
							if (Double.IsNaN(dValue) || Double.IsInfinity(dValue))
							{
								if (Double.IsNaN(dValue))
									strSign = bPlus ? nfi.PositiveSign : (bSpace ? " " : String.Empty);
								bZero = false;
							}
							iPrecision = -1;
							break;
						}
					case 'c':
						{
							object oValue = NextParameter(parameters, ref iParam);
							string strValue = oValue as string;
							if (strValue != null)
								strBody = strValue.Length > 0 ? strValue.Substring(0, 1) : String.Empty;
							else if (oValue is char)
								strBody = ((char)oValue).ToString();
							else
								strBody = ((char)(ToInt64(oValue, nfi) ?? 0)).ToString();
							bNumeric = false;
							break;
						}
					case 's':
						{
							object oValue = NextParameter(parameters, ref iParam);
							IFormattable formattable = oValue as IFormattable;
							strBody = oValue == null ? String.Empty : (formattable != null ? formattable.ToString(null, nfi) : oValue.ToString());
							if (iPrecision >= 0 && iPrecision < strBody.Length)
								strBody = strBody.Substring(0, iPrecision);
							bNumeric = false;
							break;
						}
					default:
						// An unknown conversion is copied as it stands.
						sb.Append(format, iStart, i - iStart);
						continue;
				}

				int iLength = strSign.Length + strPrefix.Length + strBody.Length;
				if (iLength >= iWidth)
				{
					sb.Append(strSign).Append(strPrefix).Append(strBody);
				}
				else if (bLeft)
				{
					sb.Append(strSign).Append(strPrefix).Append(strBody).Append(' ', iWidth - iLength);
				}
				else if (bZero && bNumeric && iPrecision < 0)
				{
					sb.Append(strSign).Append(strPrefix).Append('0', iWidth - iLength).Append(strBody);
				}
				else
				{
					sb.Append(' ', iWidth - iLength).Append(strSign).Append(strPrefix).Append(strBody);
				}
			}
			return sb.ToString();
		}

		private static object NextParameter(object[] parameters, ref int iParam)
		{
			return iParam < parameters.Length ? parameters[iParam++] : null;
		}

		private static string IntegerDigits(ulong ulValue, int iBase, bool bUpper, int iPrecision)
		{
			string strDigits;
			if (ulValue == 0 && iPrecision == 0)
			{
				strDigits = String.Empty;
			}
			else
			{
				string strAlphabet = bUpper ? "0123456789ABCDEF" : "0123456789abcdef";
				StringBuilder sb = new StringBuilder();
				do
				{
					sb.Insert(0, strAlphabet[(int)(ulValue % (ulong)iBase)]);
					ulValue /= (ulong)iBase;
				}
				while (ulValue != 0);
				strDigits = sb.ToString();
			}
			if (iPrecision > strDigits.Length)
				strDigits = new string('0', iPrecision - strDigits.Length) + strDigits;
			return strDigits;
		}

		private static string FloatBody(double dValue, char conversion, int iPrecision, bool bAlternate, NumberFormatInfo nfi)
		{
			bool bUpper = Char.IsUpper(conversion);
			if (Double.IsNaN(dValue))
				return bUpper ? "NAN" : "nan";
			if (Double.IsInfinity(dValue))
				return bUpper ? "INF" : "inf";

			switch (Char.ToLowerInvariant(conversion))
			{
				case 'f':
					{
						string strBody = dValue.ToString("F" + iPrecision.ToString(CultureInfo.InvariantCulture), nfi);
						if (bAlternate && iPrecision == 0)
							strBody += nfi.NumberDecimalSeparator;
						return strBody;
					}
				case 'e':
					return Exponential(dValue, iPrecision, bUpper, bAlternate, nfi);
				default:
					{
						// %g: the shorter of %e and %f for the given number of significant
						// digits, as C decides it, with trailing zeros removed unless # is given.
						int iSignificant = iPrecision == 0 ? 1 : iPrecision;
						int iExponent = 0;
						if (dValue != 0)
						{
							string strE = dValue.ToString("E" + (iSignificant - 1).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
							iExponent = Int32.Parse(strE.Substring(strE.IndexOf('E') + 1), CultureInfo.InvariantCulture);
						}
						string strBody;
						if (iExponent < -4 || iExponent >= iSignificant)
						{
							strBody = Exponential(dValue, iSignificant - 1, bUpper, bAlternate, nfi);
							if (!bAlternate)
							{
								int iE = strBody.IndexOfAny(new char[] { 'e', 'E' });
								strBody = TrimZeros(strBody.Substring(0, iE), nfi) + strBody.Substring(iE);
							}
						}
						else
						{
							int iDecimals = iSignificant - 1 - iExponent;
							strBody = dValue.ToString("F" + iDecimals.ToString(CultureInfo.InvariantCulture), nfi);
							if (!bAlternate)
								strBody = TrimZeros(strBody, nfi);
							else if (iDecimals == 0)
								strBody += nfi.NumberDecimalSeparator;
						}
						return strBody;
					}
			}
		}

		private static string Exponential(double dValue, int iPrecision, bool bUpper, bool bAlternate, NumberFormatInfo nfi)
		{
			string strE = dValue.ToString((bUpper ? "E" : "e") + iPrecision.ToString(CultureInfo.InvariantCulture), nfi);
			// .NET writes at least three exponent digits, C at least two.
			int iE = strE.IndexOfAny(new char[] { 'e', 'E' });
			string strMantissa = strE.Substring(0, iE);
			char exponentSign = strE[iE + 1] == '-' ? '-' : '+';
			int iExponent = Int32.Parse(strE.Substring(iE + 2), CultureInfo.InvariantCulture);
			if (bAlternate && iPrecision == 0)
				strMantissa += nfi.NumberDecimalSeparator;
			return strMantissa + strE[iE] + exponentSign + iExponent.ToString("00", CultureInfo.InvariantCulture);
		}

		private static string TrimZeros(string strNumber, NumberFormatInfo nfi)
		{
			int iSeparator = strNumber.IndexOf(nfi.NumberDecimalSeparator, StringComparison.Ordinal);
			if (iSeparator < 0)
				return strNumber;
			strNumber = strNumber.TrimEnd('0');
			if (strNumber.EndsWith(nfi.NumberDecimalSeparator, StringComparison.Ordinal))
				strNumber = strNumber.Substring(0, strNumber.Length - nfi.NumberDecimalSeparator.Length);
			return strNumber;
		}

		/// <summary>
		/// The argument as a signed integer (fractions cut off); null when it is not a number.
		/// </summary>
		private static long? ToInt64(object oValue, NumberFormatInfo nfi)
		{
			if (oValue == null)
				return null;
			if (oValue is bool)
				return (bool)oValue ? 1 : 0;
			if (oValue is char)
				return (char)oValue;
			if (oValue is ulong)
				return unchecked((long)(ulong)oValue);
			if (oValue is double || oValue is float || oValue is decimal)
			{
				double d = Convert.ToDouble(oValue, CultureInfo.InvariantCulture);
				if (Double.IsNaN(d))
					return 0;
				return d >= long.MaxValue ? long.MaxValue : (d <= long.MinValue ? long.MinValue : (long)Math.Truncate(d));
			}
			if (oValue is IConvertible && !(oValue is string))
				return Convert.ToInt64(oValue, CultureInfo.InvariantCulture);

			string strValue = oValue.ToString().Trim();
			long lValue;
			if (Int64.TryParse(strValue, NumberStyles.Integer, nfi, out lValue)
				|| Int64.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue))
				return lValue;
			double dValue;
			if (Double.TryParse(strValue, NumberStyles.Float, nfi, out dValue)
				|| Double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
				return ToInt64(dValue, nfi);
			return null;
		}

		/// <summary>
		/// The argument as an unsigned integer. A negative value is taken in two's complement at
		/// the width of its own type (32 bits for int and for parsed text within the int range),
		/// as C's printf shows it.
		/// </summary>
		private static ulong ToUInt64(object oValue, NumberFormatInfo nfi)
		{
			if (oValue is ulong)
				return (ulong)oValue;
			long lValue = ToInt64(oValue, nfi) ?? 0;
			if (lValue >= 0)
				return (ulong)lValue;
			if (oValue is sbyte)
				return (byte)(sbyte)lValue;
			if (oValue is short)
				return (ushort)(short)lValue;
			if (oValue is long || lValue < int.MinValue)
				return unchecked((ulong)lValue);
			return unchecked((uint)(int)lValue);
		}

		private static double ToDouble(object oValue, NumberFormatInfo nfi)
		{
			if (oValue == null)
				return 0;
			if (oValue is bool)
				return (bool)oValue ? 1 : 0;
			if (oValue is char)
				return (char)oValue;
			if (oValue is IConvertible && !(oValue is string))
				return Convert.ToDouble(oValue, CultureInfo.InvariantCulture);
			string strValue = oValue.ToString().Trim();
			double dValue;
			if (Double.TryParse(strValue, NumberStyles.Float, nfi, out dValue)
				|| Double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
				return dValue;
			return 0;
		}
	}
}
