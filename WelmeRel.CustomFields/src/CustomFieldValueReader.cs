/*
 * Gives read-only access to custom-field values, returning CustomFieldValueBag results looked up
 * by label, by object and namespace, by application, or by template item. Each method forwards to
 * a CustomFieldValueReaderDAO created in the constructor. The two obsolete methods first derive a
 * missing argument: the application ID from the current session, or the namespace from the calling
 * assembly.
 */
using System;
using System.Reflection;
using Privitix.Directory;
using Privitix.DAO;
using WelmeRel.CustomFields.DAO;
using System.Collections.Generic;

namespace WelmeRel.CustomFields
{
    /// <summary>
    /// Represents the CustomFieldValueReader BusinessObject.
    /// </summary>
    /// 
    public class CustomFieldValueReader : Privitix.DAO.BOReaderBase
    {
        #region Constructors

        public CustomFieldValueReader()
        {
            // Assigned directly rather than through SetDaoObject as the writers do; the DAO
            // property below casts it back.
            this.DaoBaseObject = new CustomFieldValueReaderDAO();
        }
        #endregion

        [Obsolete("Use GetCustomFieldValue(string strLabel, string strNamespace, int iObjectID, int iApplicationID)")]
        public virtual CustomFieldValueBag GetCustomFieldValue(string strLabel, string strNamespace, int iObjectID)
        {
            // Stays 0 when there is no current session, so the lookup then runs with application
            // 0.
            int iApplicationID = 0;

            Session aSession;
            if (Session.TryGetCurrentSession(out aSession))
            {
                iApplicationID = aSession.ApplicationID;
            }
                   
            return GetCustomFieldValue(strLabel, strNamespace, iObjectID, iApplicationID);
        }
    
        /// <summary>
        /// This is the preferred overload: the caller supplies the application ID, so no session is
        /// consulted.
        /// </summary>
        public virtual CustomFieldValueBag GetCustomFieldValue(string strLabel, string strNamespace, int iObjectID, int iApplicationID)
        {
            return this.DAO.GetCustomFieldValue(strLabel, strNamespace, iObjectID, iApplicationID);
        }

        [Obsolete("Do not use this method! It will return all CF's  for ANY object having the specified id. I.E you might get a POI CF for user if having same ID")]
        public virtual IEnumerable<CustomFieldValueBag> GetCustomFieldValueByObjectID(int iObjectID)
        {
            // The namespace comes from the calling assembly's name. Only WelmeRel.PointsOfInterest
            // gets "poi", and every other caller gets "user".
            string namespaceOnCallingAssembly = "user";
            // GetCallingAssembly names the assembly whose code called this method, so a wrapper in
            // another assembly changes which namespace is used.
            if (Assembly.GetCallingAssembly().GetName().Name == "WelmeRel.PointsOfInterest")
                namespaceOnCallingAssembly = "poi";

            return this.DAO.GetCustomFieldValueByObjectIDAndNamespace(iObjectID, namespaceOnCallingAssembly);
        }

        /// <summary>
        /// Here the namespace is explicit, so values of a POI and a user that share an ID can be
        /// told apart.
        /// </summary>
        public virtual IEnumerable<CustomFieldValueBag> GetCustomFieldValueByObjectIDAndNamespace(int iObjectID, string strNamespace)
        {
            return this.DAO.GetCustomFieldValueByObjectIDAndNamespace(iObjectID, strNamespace);
        }

        /// <summary>
        /// Adds the application ID to the object and namespace filter.
        /// </summary>
        public virtual IEnumerable<CustomFieldValueBag> GetCustomFieldValuesByApplicationObjectAndNamespace(int iApplicationID, int iObjectID, string strNamespace)
        {
            return this.DAO.GetCustomFieldValuesByApplicationObjectAndNamespace(iApplicationID, iObjectID, strNamespace);
        }

        /// <summary>
        /// Looks values up by template item alone.
        /// </summary>
        public virtual IEnumerable<CustomFieldValueBag> GetCustomFieldValuesByTemplateItemID(int iTemplateItemID)
        {
            return DAO.GetCustomFieldValuesByTemplateItemID(iTemplateItemID);
        }

        #region CustomFieldValue DAO
        /// <summary>
        /// Return the DAO object that process the database operations
        /// for the CustomFieldValueReader BusinessObject.
        /// </summary>
        protected CustomFieldValueReaderDAO DAO
        {
            get {
                return (CustomFieldValueReaderDAO)this.DaoBaseObject;
            }
        }
        #endregion
    }
}
