/*
 * Holds a tag's ID, name, description and application ID, which are set once in the constructor
 * and then only read through getters. Equals and GetHashCode both use ID, name and description, so
 * equal tags always get equal hash codes and can act as set members or dictionary keys. Resolve
 * and SupportedVariables let a template parser fill TAG_NAME with the tag's name. Subclasses
 * supply RepresentingBOType.
 */
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Text;

namespace Privitix.Directory
{
    /// <summary>
    /// Read-only tag data, also used as a template resolver that only supports TAG_NAME.
    /// </summary>
    [Serialize]
    public abstract class Tag : ITemplateResolver
    {
        private int m_iID = 0;
        [Serialize("id")]
        public int ID
        {
            get { return m_iID; }
        }
        
        private string m_strName = null;
        [Serialize("name")]
        public string Name
        {
            get { return m_strName; }
        }
        
        private string m_strDescription = null;
        [Serialize("description")]
        public string Description
        {
            get { return m_strDescription; }
        }
        /// <summary>
        /// Unlike the three fields above, this field carries no Serialize attribute.
        /// </summary>
        private int m_iApplicationID = 0;
        public int ApplicationID
        {
            get { return m_iApplicationID; }
        }

        public Tag (int iID, string strName, string strDescription, int iApplicationID)
        {
            m_iID = iID;
            m_strName = strName;
            m_strDescription = strDescription;
            m_iApplicationID = iApplicationID;
        }

        /// <summary>
        /// Returns null when the constructor was given a null name.
        /// </summary>
        public override string ToString()
        {
            return m_strName;
        }

        /// <summary>
        /// Equality compares ID, name and description. ApplicationID plays no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool bRet = false;
            
            if (obj == null)
                bRet = false;
            else if(!(obj is Tag))
                bRet = false;
            else
            {
                Tag t = (Tag) obj;
                // Names and descriptions compare by string value with ==, so two tags with null
                // names count as equal on that part.
                bRet = t.m_iID == this.m_iID && t.m_strName == this.m_strName && t.m_strDescription == this.m_strDescription;
            }

            return bRet;
        }
        public override int GetHashCode()
        {
            // Plain concatenation has no separator: ID 1 with name "2x" and ID 12 with name "x"
            // produce the same string.
            string strName = m_iID.ToString() + m_strName + m_strDescription;
            return strName.GetHashCode();
        }

        abstract public Type RepresentingBOType{get;}

        #region ITemplateResolver Members

        /// <summary>
        /// Variables other than TAG_NAME resolve to an empty string and never throw.
        /// </summary>
        public TemplateVariable Resolve(TemplateParser p, string strVariable)
        {
            // Both switch branches replace this value, so it never reaches the return.
            TemplateVariable ret = new TemplateVariable(strVariable, string.Empty, typeof(string));
            switch (strVariable)
            {
                case "TAG_NAME":
                    // If Name is null, TAG_NAME resolves to null rather than to an empty string.
                    ret = new TemplateVariable(strVariable, Name, typeof(string));
                    break;
                default:
                    ret = new TemplateVariable(strVariable, string.Empty, typeof(string));
                    break;
            }

            return ret; 
        }

        public List<TemplateVariable> SupportedVariables
        {
            get 
            {
                // A new list is built on each read, so callers can change it without affecting the
                // tag or other callers.
                List<TemplateVariable> ret = new List<TemplateVariable>();
                ret.Add(new TemplateVariable("TAG_NAME",string.Empty,typeof(string)));
                return ret; 
            }
        }

        #endregion
    }
}
