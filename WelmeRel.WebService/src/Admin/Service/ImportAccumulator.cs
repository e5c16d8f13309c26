using System;

namespace WelmeRel.Admin.Service
{
    /// <summary>
    /// Represents an Accumulator that should be used when importing positions.
    /// </summary>
    public class ImportAccumulator
    {
        double _value;
        /// <summary>
        /// The value. Using Import of all, if Value not set, all positions will return a accumulator value of 0.
        /// </summary>
        public double Value
        {
            get { return _value; }
            // Assigning any value, even 0, marks Value as set; nothing clears the flag.
            set { _value = value; _valueSet = true; }
        }

        DateTime _dateTime;
        /// <summary>
        /// Used together with value and specifies the DateTime of the accumulator.
        /// Using Import of all, if DateTime not set, all positions will return a accumulator value of 0.
        /// </summary>
        public DateTime DateTime
        {
            get { return _dateTime; }
            // Likewise, assigning default(DateTime) still counts as set.
            set { _dateTime = value; _dateSet = true; }
        }

        /// <summary>
        /// Null means no factor was supplied.
        /// </summary>
        double? _factor = null;
        /// <summary>
        /// An optional factor to patch up the value
        /// </summary>
        public double? Factor
        {
            get { return _factor; }
            set { _factor = value; }
        }

        /// <summary>
        /// returns true if the accumulator is a valid accumulator (with value and date set)
        /// </summary>
        public bool Valid
        {
            // Factor plays no part here; both setters must have run at least once.
            get { return _valueSet && _dateSet;  }
        }

        bool _valueSet = false;
        bool _dateSet = false;
    }
}
