/*
 * Immutable key and value pair that also records the value's type, a description and an optional
 * measure key, with the value held as a string. The constructors and Create overloads turn numbers
 * and other values into that string. ToFRVALValueString and FromFRVALValueString write and read a
 * length-prefixed text form. Equality covers key, value, type and description but not the measure
 * key, and TemplateParser's duplicate check uses it.
 */
using System;
using System.Globalization;

namespace Privitix.Text
{
    public class TemplateVariable
    {
        readonly string m_strKey;
        readonly string m_strValue;
        readonly Type m_tValueType;
        readonly string m_strDescription;
        readonly string m_strMeasureKey;

        private TemplateVariable()
        {
        }

        public TemplateVariable(string strKey, string strValue, Type tValueType)
            : this(strKey, strValue, tValueType, null, null) { }

        /// <summary>
        /// Invariant culture keeps the decimal separator a period whatever the current culture.
        /// </summary>
        public TemplateVariable(string strKey, double d)
            : this(strKey, d.ToString(CultureInfo.InvariantCulture), typeof(double)) { }

        /// <summary>
        /// Formatted with the current culture, unlike the double overload.
        /// </summary>
        public TemplateVariable(string strKey, int i)
            : this(strKey, i.ToString(), typeof(int)) { }

        /// <summary>
        /// bool.ToString gives True or False.
        /// </summary>
        public TemplateVariable(string strKey, bool i)
            : this(strKey, i.ToString(), typeof(bool)) { }

        
        public TemplateVariable(string strKey, string strValue, Type tValueType, string strDescription)
            : this(strKey, strValue, tValueType, strDescription, null) { }

        public TemplateVariable(string strKey, string strValue, Type tValueType, string strDescription, string strMeasureKey)
        {
            if (strKey == null) throw new ArgumentNullException("strKey", "strKey is null.");
            // Null or empty value and description become empty strings; a null key or type throws,
            // while a null measure key is kept as null.
            if (String.IsNullOrEmpty(strValue)) strValue = string.Empty;
            if (tValueType == null) throw new ArgumentNullException("tValueType", "tValueType is null.");
            if (String.IsNullOrEmpty(strDescription)) strDescription = string.Empty;

            m_strKey = strKey;
            m_strValue = strValue;
            m_tValueType = tValueType;
            m_strDescription = strDescription;
            m_strMeasureKey = strMeasureKey;
        }

        public string Key { get { return m_strKey; } }
        public string Value { get { return m_strValue; } }
        public Type ValueType { get { return m_tValueType; } }
        public string Description { get { return m_strDescription; } }
        public string MeasureKey { get { return m_strMeasureKey; } }




        public static TemplateVariable Create(string strKey, double d)
        {
            if (strKey == null) throw new ArgumentNullException("strKey");
            return new TemplateVariable(strKey, d);
        }
        public static TemplateVariable Create(string strKey, int i)
        {
            if (strKey == null) throw new ArgumentNullException("strKey");
            return new TemplateVariable(strKey, i);
        }
        public static TemplateVariable Create(string strKey, string strValue)
        {
            if (strKey == null) throw new ArgumentNullException("strKey");
            if (String.IsNullOrEmpty(strValue)) strValue = string.Empty;
            return new TemplateVariable(strKey, strValue, typeof(string));
        }
        public static TemplateVariable Create<T>(string strKey, T value)
        {
            if (strKey == null) throw new ArgumentNullException("strKey");
            if (value == null) throw new ArgumentNullException("value", "value is null.");
            // Formats with the invariant culture; the recorded type is the static T, so
            // Create<object>(k, 5) records object, not int.
            return new TemplateVariable(strKey, Convert.ToString(value, CultureInfo.InvariantCulture), typeof(T));
        }


        public string ToFRVALValueString()
        {
            string valueString = "";
            // Writes the value's length, a comma, the value and the type's full name with no
            // separator: value 12 of type int gives 2,12System.Int32.
            valueString += Value.Length + "," + Value + ValueType.ToString();
            return valueString;
        }

        public static TemplateVariable FromFRVALValueString(string strKey, string strFRVALValueString)
        {
            TemplateVariable tv = null;
            if (strKey == null) { throw new ArgumentException("Key may not be null"); }
            if (strFRVALValueString == null) { throw new ArgumentException("FRVAL value string may not be null"); }

            try
            {
                // The first comma ends the length prefix; the stated length, not later commas,
                // decides where the value ends, so values may contain commas.
                int valueLengthEndIndex = strFRVALValueString.IndexOf(",");
                string descrString = strFRVALValueString.Substring(0, valueLengthEndIndex);
                int valueLength = int.Parse(descrString);
                string valueString2 = strFRVALValueString.Substring(valueLengthEndIndex + 1, strFRVALValueString.Length - valueLengthEndIndex - 1);
                string val = valueString2.Substring(0, valueLength);
                string type = valueString2.Substring(val.Length, valueString2.Length - val.Length);
                // Type.GetType returns null for an unknown name, which makes the constructor
                // throw; that, like a missing comma or bad length, surfaces as FormatException.
                Type valType = Type.GetType(type);

                tv = new TemplateVariable(strKey, val, valType);
            }
            catch (Exception)
            {
                throw new FormatException("The FRVAL value string has wrong format. Val = " + strFRVALValueString);
            }

            return tv;
        }

        public override bool Equals(object obj)
        {
            bool eq = false;
            TemplateVariable obj2 = obj as TemplateVariable;
            if (obj2 == null) return false;

            if ((Key != null && obj2.Key != null && Key.Equals(obj2.Key)) &&
                (Value != null && obj2.Value != null && Value.Equals(obj2.Value)) &&
                (ValueType != null && obj2.ValueType != null && ValueType.Equals(obj2.ValueType)) &&
                (Description != null && obj2.Description != null && Description.Equals(obj2.Description)))
            {
                eq = true;
            }

            return eq;
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields Equals compares, so equal variables hash alike.
            return (Key + Value + ValueType.ToString() + Description).GetHashCode();

        }
    }
}
