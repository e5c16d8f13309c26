/*
 * Presents one custom field to scripts as a read-only name/value pair, built either from a value
 * bag, using its label as the name, or from two plain strings.
 */
using System;
using Jint.Native;
using System;


namespace WelmeRel.Online.Scripting
{    
    /// <summary>
    /// Custom field
    /// </summary>
    [EditorDescription("Custom field")]
    public class CustomFieldValueExposable : Exposable
    {
        private string m_strName;
        private string m_strValue;

        /// <summary>
        /// Copies the label and value out of the bag once, so later changes to the bag are not
        /// seen; a null bag throws.
        /// </summary>
        public CustomFieldValueExposable(CustomFields.CustomFieldValueBag bag)
        {
            if (bag == null)
                throw new ArgumentNullException("bag");

            this.m_strName = bag.FieldLabel;
            this.m_strValue = bag.Value;
        }

        /// <summary>
        /// Unlike the bag constructor, this accepts a null name or value without checks.
        /// </summary>
        public CustomFieldValueExposable(string strName, string strValue)
        {
            this.m_strName = strName;
            this.m_strValue = strValue;
        }

        /// <summary>
        /// Name of the custom field
        /// </summary>
        [EditorDescription("Name of the custom field")]
        public string name
        {
            get { return m_strName; }
        }

        /// <summary>
        /// Value of the custom field
        /// </summary>
        [EditorDescription("Value of the custom field")]
        public string value
        {
            get { return m_strValue; }
        }
    }
}
