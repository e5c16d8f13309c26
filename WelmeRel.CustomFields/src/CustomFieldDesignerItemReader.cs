/*
 * Reads custom field designer items by passing each query to a CustomFieldDesignerItemReaderDAO,
 * which the constructor stores in the base class's DaoBaseObject. Both lookup methods reach that
 * object through the DAO property, which casts it back to the concrete type.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.CustomFields.DAO;

namespace WelmeRel.CustomFields
{
    public class CustomFieldDesignerItemReader : BOReaderBase
    {
        public CustomFieldDesignerItemReader()
        {
            this.DaoBaseObject = new CustomFieldDesignerItemReaderDAO();
        }

        public IEnumerable<CustomFieldDesignerItemBag> GetCustomFieldDesignerItems(int iCustomFieldDesignerID)
        {
            return DAO.GetCustomFieldDesignerItemsByDesignerID(iCustomFieldDesignerID);
        }

        /// <summary>
        /// Selects by application ID and namespace instead of a single designer ID, returning
        /// whatever sequence the DAO yields.
        /// </summary>
        public IEnumerable<CustomFieldDesignerItemBag> GetCustomFieldDesignerItems(int iApplicationID, string strNamespace)
        {
            return DAO.GetCustomFieldDesignerItems(iApplicationID, strNamespace);
        }

        #region IBOReader Members

        /// <summary>
        /// The cast succeeds only while DaoBaseObject still holds the object assigned in the
        /// constructor.
        /// </summary>
        protected CustomFieldDesignerItemReaderDAO DAO
        {
            get { return (CustomFieldDesignerItemReaderDAO)this.DaoBaseObject; }
        }

        public Type RepresentingBOType
        {
            get { return typeof(CustomFieldTemplateItemWriter); }
        }

        #endregion
    }
}
