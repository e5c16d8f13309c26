/*
 * Carries a location category's ID and name as a mutable value type, which the serialization layer
 * maps to "id" and "name" and which names LocationCategoryWriter as the business object it stands
 * for. Being a struct, each assignment, cast or boxing copies both fields.
 */
using System;
using Privitix.Serialization;

namespace Privitix.Geo
{
    [Serialize()]
    public struct LocationCategoryBag : IBORepresentation
    {
        int m_iLocationCategoryID;
        string m_strCategoryName;

        /// <summary>
        /// No checks are made, so a null name is stored as is, and LocationCategoryReader's
        /// underscore filter later calls StartsWith on it.
        /// </summary>
        public LocationCategoryBag(int iLocationCategoryID, string strCategoryName)
        {
            m_iLocationCategoryID = iLocationCategoryID;
            m_strCategoryName = strCategoryName;
        }

        [Serialize("id")]
        public int ID
        {
            get { return m_iLocationCategoryID; }
            set { m_iLocationCategoryID = value; }
        }

        [Serialize("name")]
        public string Name
        {
            get { return m_strCategoryName; }
            set { m_strCategoryName = value; }
        }

        #region IBORepresentation Members

        public string Description
        {
            get { return "Location category."; }
        }

        public Type RepresentingBOType
        {   
            get { return typeof(LocationCategoryWriter); }
        }

        #endregion
    }
}
