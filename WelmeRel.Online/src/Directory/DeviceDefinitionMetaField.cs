using System;
using System.Linq;
using System.Xml.Serialization;
using Privitix.Serialization;
using System.Globalization;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Abstracts the meta data per field. Meta data is used in Command Center and in Reports.
    /// </summary>
    public class DeviceDefinitionMetaField
    {
        /// <summary>
        /// The field name
        /// </summary>
        public string Name { get; protected set; }
        /// <summary>
        /// The field type
        /// </summary>
        public string TypeName { get; protected set; }
        /// <summary>
        /// The value.
        /// 
        /// Note that the value will have type that corresponds to the TypeName. For example: "System.String", "System.Int32", "System.Boolean", "System.Double".
        /// </summary>
        public object Value { get; protected set; }

        /// <summary>
        /// Default ctor
        /// </summary>
        /// <param name="strName">field name</param>
        private DeviceDefinitionMetaField(string strName)
        {
            // Every constructor except the bag one goes through this check; the bag constructor
            // repeats it, so Name is never null or empty.
            if (string.IsNullOrEmpty(strName))
                throw new ArgumentException("Name is null or empty");

            this.Name = strName;
        }

        /// <summary>
        ///  Ctor.
        /// </summary>
        /// <param name="name">Field name</param>
        /// <param name="type">Field type. Valid types: string, int, bool and double.</param>
        /// <param name="value">Field value. Note that convert will be made if not correct instance of supplied type. </param>
        public DeviceDefinitionMetaField(string name, Type type, object value)
            : this(name)
        {
            if (value == null)
                throw new ArgumentNullException("Value");

            if (type == null)
                throw new ArgumentNullException("Type");

            // Only double, string, bool and int are accepted, matching the types ConvertFromString
            // and ConvertToString handle, so any value can be written to a bag and read back.
            if (type != typeof(double)
                    && type != typeof(string)
                    && type != typeof(bool)
                    && type != typeof(int))
            {
                throw new InvalidOperationException("Not supported type: " + type.FullName);
            }

            // An exact type match is stored as given; otherwise the value is converted with the
            // invariant culture, so the string "1.5" becomes 1.5 as a double and the string "7"
            // becomes 7 as an int.
            if (value.GetType() != type)
            {
                try
                {
                    this.Value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // Every conversion failure becomes an InvalidCastException, whatever Convert
                    // threw.
                    throw new InvalidCastException(string.Format("Cannot convert '{0}' from {1} type to {2} type.", value.ToString(), value.GetType().FullName, type.FullName));
                }
            }
            else
            {
                this.Value = value;
            }

            this.TypeName = type.FullName;
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="strName">Field name</param>
        /// <param name="strType">Field Type. String will be converted to object of this type.</param>
        /// <param name="strValue">Field Value.  String will be converted to object of specified in strType.</param>
        /// <param name="cultureInfo">Culture info to be used during parsing of 'strValue'</param>
        public DeviceDefinitionMetaField(string strName, string strType, string strValue, CultureInfo cultureInfo)
            : this(strName)
        {
            // The type name is taken as given, so it must be a full name such as "System.Int32"; a
            // short name like "int" is rejected.
            this.Value = this.ConvertFromString(strValue, strType, cultureInfo);
            this.TypeName = strType;
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="bag"></param>
        public DeviceDefinitionMetaField(DeviceDefinitionMetaFieldBag bag)
        {
            if (bag == null)
                throw new ArgumentNullException("Bag");

            if (string.IsNullOrEmpty(bag.Name))
                throw new ArgumentException("Name is null or empty");

            this.Name = bag.Name;
            // Bags always use the invariant culture, which matches ToBag, so a value written by
            // ToBag reads back the same.
            this.Value = ConvertFromString(bag.Value, bag.TypeName, CultureInfo.InvariantCulture);
            this.TypeName = bag.TypeName;
        }

        /// <summary>
        /// Convert from string to object of supplied type
        /// </summary>
        /// <param name="strValue"></param>
        /// <param name="strType"></param>
        /// <param name="cultureInfo"></param>
        /// <returns>object of supplied type</returns>
        protected object ConvertFromString(string strValue, string strType, CultureInfo cultureInfo)
        {
            if (strValue == null)
                throw new ArgumentNullException("value");

            if (cultureInfo == null)
                throw new ArgumentNullException("cultureInfo");

            if (string.IsNullOrEmpty(strType))
                throw new ArgumentException("type is null or empty");

            if (strType == typeof(double).FullName)
            {
                // Only double parsing uses the culture; for "1,5" a culture with a comma decimal
                // separator gives 1.5, while the invariant culture gives 15 because it reads the
                // comma as a group separator.
                return double.Parse(strValue, cultureInfo);
            }
            else if (strType == typeof(bool).FullName)
            {
                // bool and int are parsed without the culture, so bool accepts only "True" or
                // "False" in any letter case.
                return bool.Parse(strValue);
            }
            else if (strType == typeof(string).FullName)
            {
                return strValue;
            }
            else if (strType == typeof(int).FullName)
            {
                return int.Parse(strValue);
            }
            else
            {
                throw new InvalidOperationException("Not supported type: " + strType);
            }
        }

        /// <summary>
        /// Convert a supplied value to it's string equivalent
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="cultureInfo">Culture info used to convert "value"</param>
        /// <returns></returns>
        protected string ConvertToString(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            if (cultureInfo == null)
                throw new ArgumentNullException("cultureInfo");

            if (value.GetType() == typeof(double)
                    || value.GetType() == typeof(string)
                    || value.GetType() == typeof(bool)
                    || value.GetType() == typeof(int))
            {
                // Doubles are formatted with the given culture; ToBag and ConvertToString always
                // pass the invariant culture, so stored text always uses a dot as the decimal
                // separator.
                return Convert.ToString(value, cultureInfo);
            }
            else
                throw new InvalidOperationException("Not supported type: " + value.GetType().FullName);
        }

        /// <summary>
        /// Convert instance to a serializable bag
        /// </summary>
        /// <returns></returns>
        public DeviceDefinitionMetaFieldBag ToBag()
        {
            DeviceDefinitionMetaFieldBag bag = new DeviceDefinitionMetaFieldBag();
            bag.Name = this.Name;
            bag.TypeName = this.TypeName;
            bag.Value = ConvertToString(Value, CultureInfo.InvariantCulture);
            return bag;
        }

        /// <summary>
        /// Convert the current value to a string
        /// </summary>
        /// <returns></returns>
        public string ConvertToString()
        {
            return ConvertToString(this.Value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// serialize using XML serialization. Used in Web site.
    /// </summary>
    [Serializable]
    [XmlType("DeviceDefinitionMetaField")]
    [Serialize("DeviceDefinitionMetaField")]
    public class DeviceDefinitionMetaFieldBag
    {
        /// <summary>
        /// name
        /// </summary>
        [Serialize]
        public string Name { get; set; }
        /// <summary>
        /// type
        /// </summary>
        [Serialize]
        public string TypeName { get; set; }
        /// <summary>
        /// value
        /// </summary>
        [Serialize]
        public string Value { get; set; }

        /// <summary>
        /// A public parameterless constructor is needed for XML serialization.
        /// </summary>
        public DeviceDefinitionMetaFieldBag()
        {
        }
    }
}
