// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;
using System.Globalization;

namespace Jayrock.Json
{
	/// <summary>
	/// A JSON number kept as its text, so no precision is lost until it is converted.
	/// Convert.ToInt32(...) and the other System.Convert methods work on it through IConvertible.
	/// </summary>
	[Serializable]
	public struct JsonNumber : IConvertible
	{
		private readonly string m_strValue;

		public JsonNumber(string strValue)
		{
			m_strValue = strValue;
		}

		private string Value
		{
			get { return string.IsNullOrEmpty(m_strValue) ? "0" : m_strValue; }
		}

		/// <summary>True when the text has a fraction or an exponent.</summary>
		private bool IsFloat
		{
			get { return Value.IndexOfAny(new char[] { '.', 'e', 'E' }) >= 0; }
		}

		public override string ToString()
		{
			return Value;
		}

		public bool ToBoolean()
		{
			return ToDouble() != 0;
		}

		public byte ToByte()
		{
			return Convert.ToByte(ToInt64());
		}

		public short ToInt16()
		{
			return Convert.ToInt16(ToInt64());
		}

		public int ToInt32()
		{
			return Convert.ToInt32(ToInt64());
		}

		public long ToInt64()
		{
			long lValue;
			if (!IsFloat && long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue))
				return lValue;
			// A fraction is rounded the way System.Convert rounds.
			return Convert.ToInt64(ToDouble());
		}

		public float ToSingle()
		{
			return float.Parse(Value, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public double ToDouble()
		{
			return double.Parse(Value, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public decimal ToDecimal()
		{
			return decimal.Parse(Value, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		#region IConvertible Members

		TypeCode IConvertible.GetTypeCode()
		{
			return TypeCode.Object;
		}

		bool IConvertible.ToBoolean(IFormatProvider provider) { return ToBoolean(); }
		char IConvertible.ToChar(IFormatProvider provider) { return Convert.ToChar(ToInt64()); }
		sbyte IConvertible.ToSByte(IFormatProvider provider) { return Convert.ToSByte(ToInt64()); }
		byte IConvertible.ToByte(IFormatProvider provider) { return ToByte(); }
		short IConvertible.ToInt16(IFormatProvider provider) { return ToInt16(); }
		ushort IConvertible.ToUInt16(IFormatProvider provider) { return Convert.ToUInt16(ToInt64()); }
		int IConvertible.ToInt32(IFormatProvider provider) { return ToInt32(); }
		uint IConvertible.ToUInt32(IFormatProvider provider) { return Convert.ToUInt32(ToInt64()); }
		long IConvertible.ToInt64(IFormatProvider provider) { return ToInt64(); }
		ulong IConvertible.ToUInt64(IFormatProvider provider)
		{
			ulong ulValue;
			if (!IsFloat && ulong.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ulValue))
				return ulValue;
			return Convert.ToUInt64(ToDouble());
		}
		float IConvertible.ToSingle(IFormatProvider provider) { return ToSingle(); }
		double IConvertible.ToDouble(IFormatProvider provider) { return ToDouble(); }
		decimal IConvertible.ToDecimal(IFormatProvider provider) { return ToDecimal(); }
		DateTime IConvertible.ToDateTime(IFormatProvider provider) { throw new InvalidCastException("A JSON number cannot be converted to DateTime."); }
		string IConvertible.ToString(IFormatProvider provider) { return ToString(); }

		object IConvertible.ToType(Type conversionType, IFormatProvider provider)
		{
			if (conversionType == typeof(JsonNumber) || conversionType == typeof(object))
				return this;
			if (conversionType == typeof(string))
				return ToString();
			Type underlying = Nullable.GetUnderlyingType(conversionType);
			if (underlying != null)
				conversionType = underlying;
			if (conversionType.IsEnum)
				return Enum.ToObject(conversionType, ToInt64());
			if (Type.GetTypeCode(conversionType) == TypeCode.Object)
				throw new InvalidCastException("A JSON number cannot be converted to " + conversionType.FullName + ".");
			return Convert.ChangeType(this, conversionType, provider);
		}

		#endregion
	}
}
