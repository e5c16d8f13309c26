/*
 * Holds one named client rule and its parameter value, and turns them into a key/value pair for
 * JSON output. Each subclass fixes the rule name and passes its own value; an optional display
 * message changes the pair's shape.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Validation.Framework.Attributes
{
    /// <summary>
    /// Abstract class used for returning JSON type information about various validation rules, such as MaxLength, IsDate, etc...
    /// Is constructed with a key and value
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class ValidationAttribute : Attribute  
    {
        private readonly string _attributeName;
        private readonly object _value;
        /// <summary>
        /// Left null by the two-argument constructor, which selects the bare form in
        /// ReturnValidationJson.
        /// </summary>
        private readonly string _displayMessage;

        protected ValidationAttribute(string attributeName, object value)
        {
            _attributeName = attributeName;
            _value = value;
        }

        protected ValidationAttribute(string attributeName, object value, string displayMessage)
        {
            _attributeName = attributeName;
            _value = value;
            _displayMessage = displayMessage;

        }

        /// <summary>
        /// A null or empty message gives the plain pair, for example ("max", 10). With the message
        /// "Too big" it gives ("max", {"params": 10, "message": "Too big"}). The key stays the same
        /// in both forms, so callers collecting pairs by key see one entry per rule name.
        /// </summary>
        public KeyValuePair<string, object> ReturnValidationJson
        {
            get
            {
                if (string.IsNullOrEmpty(_displayMessage))
                {
                    return new KeyValuePair<string, object>(_attributeName, _value);
                }
                else
                {
                    return new KeyValuePair<string, object>(_attributeName, new Dictionary<string, object>()
                                                                                {
                                                                                    {"params", _value},
                                                                                    {"message", _displayMessage}
                                                                                });
                }
            }
        }
        
    }
}
