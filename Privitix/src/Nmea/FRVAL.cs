using System;
using System.Globalization;

namespace Privitix.Nmea
{
	/// <summary>
	/// A class for handling NMEA FRVAL sentences.
	/// </summary>
	public class FRVAL : NmeaBase
	{
		/// <summary>
		/// Converts the given boolean to a FRVAL value
		/// </summary>
		/// <param name="bValue"></param>
		/// <returns>"0" for false "1" for true</returns>
		public static string ToField(bool bValue) 
		{
			return bValue ? "1" : "0";
		}

		/// <summary>
		/// Converts the given int to a FRVAL value
		/// </summary>
		/// <param name="iValue"></param>
		/// <returns></returns>
		public static string ToField(int iValue) 
		{
			// The culture-dependent ToString is used here; the double overload goes through the
			// builder instead.
			return iValue.ToString();
		}

		/// <summary>
		/// Converts the given double to a FRVAL value
		/// </summary>
		/// <param name="dblValue"></param>
		/// <param name="iDecimals"></param>
		/// <returns></returns>
		public static string ToField(double dblValue, int iDecimals) 
		{
			return SentenceBuilder.BuildNmeaDouble(dblValue, 0, iDecimals);
		}

		/// <summary>
		/// Converts the given date to a FRVAL value
		/// </summary>
		/// <param name="dtValue"></param>
		/// <returns></returns>
		public static string ToField(DateTime dtValue) 
		{
			// Dates are written as "yyyy-MM-dd HH:mm:ss", e.g. 2020-03-05 14:07:09.
			string strDate = string.Format("{0:0000}-{1:00}-{2:00} ",dtValue.Year,dtValue.Month,dtValue.Day);
			strDate += string.Format("{0:00}:{1:00}:{2:00}",dtValue.Hour,dtValue.Minute,dtValue.Second);
			// Milliseconds are only appended when not zero, e.g. ".250"; ToValue accepts both
			// forms.
			if (dtValue.Millisecond != 0) 
			{
				strDate += string.Format(".{0:000}",dtValue.Millisecond);
			}
			return strDate;
		}

		/// <summary>
		/// Converts the given FRVAL value to a .Net value
		/// </summary>
		/// <param name="strValue"></param>
		/// <param name="oType"></param>
		/// <returns></returns>
		public static object ToValue(string strValue, Type oType) 
		{
			object oValue = null;
			if (oType.Equals(typeof(Int32))) 
			{
				oValue = Int32.Parse(strValue);
			} 
			else if (oType.Equals(typeof(Int64))) 
			{
				oValue = Int64.Parse(strValue);
			} 
			else if (oType.Equals(typeof(String))) 
			{
				oValue = strValue;
			} 
			else if (oType.Equals(typeof(Double))) 
			{
				oValue = Parser.ParseNmeaDouble(strValue);
			} 
			else if (oType.Equals(typeof(DateTime))) 
			{
				// Splitting on these separators gives six or seven parts: year, month, day, hour,
				// minute, second and optional milliseconds.
				char[] ca = new char[]{'-',' ',':','.'};
				string[] spl = strValue.Split(ca);
				DateTime time = new DateTime(
                    Int32.Parse(spl[0]), 
                    Int32.Parse(spl[1]), 
                    Int32.Parse(spl[2]), 
                    Int32.Parse(spl[3]), 
                    Int32.Parse(spl[4]), 
                    Int32.Parse(spl[5]), 
                    spl.Length > 6 ? Int32.Parse(spl[6]) : 0,
					DateTimeKind.Utc);

				oValue = time;
			} 
			else if (oType.Equals(typeof(Boolean))) 
			{
				int iValue = Int32.Parse(strValue);
				// Only 1 means true; any other integer gives false, and non-numeric text throws.
				oValue = iValue == 1;
			} 
			else 
			{
				// Unlisted types fall back to the raw string.
				oValue = strValue;
			}
			return oValue;
		}

		/// <summary>
		/// Constructs a new FRVAL
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="bValue"></param>
		public FRVAL(string strName, bool bValue)
		{
			this.m_strName = strName;
			this.m_strValue = ToField(bValue);
		}

		/// <summary>
		/// Constructs a new FRVAL
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="iValue"></param>
		public FRVAL(string strName, int iValue)
		{
			this.m_strName = strName;
			this.m_strValue = ToField(iValue);
		}

		/// <summary>
		/// Constructs a new FRVAL
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="dblValue"></param>
		/// <param name="iDecimals"></param>
		public FRVAL(string strName, double dblValue, int iDecimals)
		{
			this.m_strName = strName;
			this.m_strValue = ToField(dblValue,iDecimals);
		}

		/// <summary>
		/// Constructs a new FRVAL
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="dtValue"></param>
		public FRVAL(string strName, DateTime dtValue)
		{
			this.m_strName = strName;
			this.m_strValue = ToField(dtValue);
		}

		/// <summary>
		/// Constructs a new FRVAL
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="strValue"></param>
		public FRVAL(string strName, string strValue)
		{
			this.m_strName = strName;
			this.m_strValue = strValue;
		}

		/// <summary>
		/// Constructs a new FRVAL
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="strValue"></param>
		/// <param name="strType"></param>
		/// <param name="strNamespace"></param>
		public FRVAL(string strName, string strValue, string strType, string strNamespace)
		{
			this.m_strName = strName;
			this.m_strValue = strValue;
			this.m_strType = strType;
			this.m_strNamespace = strNamespace;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		public FRVAL(Sentence sentence) : base(sentence)
		{
		}

		/// <summary>
		/// static check if sentence is a FRVAL.
		/// </summary>
		/// <param name="sentence"></param>
		/// <returns>true if sentece is $FRVAL, false otherwise.</returns>
		public static bool IsFRVAL(Sentence sentence)
		{
			return sentence != null && sentence.GetCommand() == "$FRVAL";
		}

		/// <summary>
		/// Get the name of the FRVAL
		/// </summary>
		public string Name
		{
			get { return m_strName; }
		}

		/// <summary>
		/// Check if given name is the same as the name of the FRVAL.
		/// </summary>
		/// <param name="strName"></param>
		/// <returns>true if  they are the same, false otherwise</returns>
		public bool IsName(string strName)
		{
			// Names are compared without regard to case, using the invariant culture.
			return String.Compare(this.Name, strName, true, CultureInfo.InvariantCulture) == 0;
		}

		/// <summary>
		/// Get the value of the FRVAL
		/// </summary>
		public string Value
		{
			get { return m_strValue; }
		}

		/// <summary>
		/// Check if given value is the same as the value of the FRVAL.
		/// </summary>
		/// <param name="strValue"></param>
		/// <returns>true if  they are the same, false otherwise</returns>
		public bool IsValue(string strValue)
		{
			return String.Compare(this.Value, strValue, true, CultureInfo.InvariantCulture) == 0;
		}

		/// <summary>
		/// Get value as an object of the given type
		/// </summary>
		/// <param name="oType"></param>
		/// <returns></returns>
		public object ValueAsObject(Type oType)
		{
			return FRVAL.ToValue(this.Value, oType);
		}

		/// <summary>
		/// Type
		/// </summary>
		public string Type
		{
			get { return m_strType; }
		}

		/// <summary>
		/// Namespace
		/// </summary>
		public string Namespace
		{
			get { return m_strNamespace; }
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <returns></returns>
		protected override Sentence BuildSentence()
		{
			SentenceBuilder builder = new SentenceBuilder();
			builder.SetCommand("$FRVAL");

			builder.SetField(1, m_strName);
			builder.SetField(2, m_strValue);
			// Type and namespace fields are left out entirely when null, so short sentences stay
			// short.
			if (m_strType != null)
			{
				builder.SetField(3, m_strType);
			}
			if (m_strNamespace != null)
			{
				builder.SetField(4, m_strNamespace);
			}
			return builder.ToSentence();
		}

		/// <summary>
		/// <see cref="NmeaBase"/>
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Sentence sentence)
		{
			if (sentence.GetCommand() != "$FRVAL")
			{
				throw new NmeaFormatException("Not a $FRVAL sentence");
			}
			m_strName = sentence.GetField(1);
			m_strValue = sentence.GetField(2);
			// Missing trailing fields are read the same way as in the other parsers; no check is
			// made here.
			m_strType = sentence.GetField(3);
			m_strNamespace = sentence.GetField(4);
		}

		private string m_strName = null;
		private string m_strValue = null;
		private string m_strType = null;
		private string m_strNamespace = null;
	}
}
