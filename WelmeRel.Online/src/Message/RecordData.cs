using System;
using Privitix.Serialization;
using NLog;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Base class used to hold data for records.
    /// </summary>
    [Serialize()]
    public abstract class RecordData
    {
        #region Attributes
        /// <summary>
        /// Holds the object holding the actual data: strings, DateTimes or a value type.
        /// </summary>
        protected object ObjData = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Subclasses pass the raw value here; the base class stores it untyped and the subclasses
        /// cast it back in Data.
        /// </summary>
        public RecordData(object data)
        {
            ObjData = data;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the data.
        /// </summary>
        [Serialize()]
        public abstract object Data { get; }

        /// <summary>
        /// Returns the type of the data.
        /// </summary>
        [Serialize()]
        public abstract Type DataType { get; }
                
        #endregion

        #region overridden Functions
        /// <summary>
        /// String representation of the data value, "Type = Value"
        /// </summary>
        /// <returns>ToString</returns>
        public override string ToString()
        {
            // Prints the stored object, for example "System.Int32 = 5".
            return string.Format("{0} = {1}", DataType, ObjData);
        }

        /// <summary>
        /// Tests the supplied object to test if it's of the same data type and value as this RecordData object.
        /// </summary>
        /// <param name="obj">The object to test</param>
        /// <returns>True if the object is of the same data tupe and value as this object.</returns>
        public override bool Equals(object obj)
        {
            bool bRet = false;
            RecordData val = obj as RecordData;
            if (val != null)
            {
                // Both the type and the value must match, so an int 5 and a double 5.0 are not
                // equal. Two null Data values are equal.
                bRet = val.DataType.Equals(this.DataType) && object.Equals(val.Data, this.Data);
            }
            return bRet;
        }

        /// <summary>
        /// Returns the hash code of this object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Combines the type and value hashes, so two equal RecordData objects give the same
            // hash code and match as keys in hash-based collections.
            return DataType.GetHashCode() ^ (Data == null ? 0 : Data.GetHashCode());
        }
        #endregion
    }

    /// <summary>
    /// Holds one of the value types double, bool, DateTime or int.
    /// </summary>
    [Serialize()]
    public class ValueTypeRecordData<T> : RecordData where T : struct
    {
        #region Constructor

        public ValueTypeRecordData(T dData)
            : base(dData)
        {
            // Any other struct type is rejected at construction with NotSupportedException, so
            // only these four types ever reach Data.
            if (typeof(T).Equals(typeof(double)) ||
                typeof(T).Equals(typeof(bool)) ||
                typeof(T).Equals(typeof(DateTime)) ||
                typeof(T).Equals(typeof(int)))
            { }
            else
                throw new NotSupportedException(typeof(T).FullName + " is not supported");
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the data.
        /// </summary>
        [Serialize()]
        public override object Data
        {
            // Unboxes to T; this cannot fail because the base only ever receives a T from this
            // constructor.
            get { return (T)ObjData; }
        }

        /// <summary>
        /// Returns the type of the data.
        /// </summary>
        [Serialize()]
        public override Type DataType
        {
            get
            {
                return typeof(T);
            }
        }
        #endregion

    }

    /// <summary>
    /// The TextRecordData class is used to indicate that the value it is holding is one of the more advanced
    /// value types encoded as a string (DateTime, double).
    /// </summary>
    [Serialize()]
    public class TextRecordData : RecordData
    {
        #region Constructor
        /// <summary>
        /// A null string is accepted and stored as is.
        /// </summary>
        public TextRecordData(string strData)
            : base(strData)
        {

        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the data.
        /// </summary>
        /// <returns>string</returns>
        [Serialize()]
        public override object Data
        {
            // Returns the raw string; no parsing into DateTime or double is done here.
            get { return (string)ObjData; }
        }


        /// <summary>
        /// Returns the type of the data.
        /// </summary>
        [Serialize()]
        public override Type DataType
        {
            get
            {
                return typeof(string);
            }
        }
        #endregion
    }
}
