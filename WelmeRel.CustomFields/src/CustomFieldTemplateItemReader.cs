/*
 * Reads custom field template items through a CustomFieldTemplateItemReaderDAO that the
 * constructor places in the base class's DaoBaseObject. Each public query forwards its arguments
 * unchanged to the matching DAO method and returns the DAO's sequence as is. The DAO property
 * recovers the concrete DAO type from that shared base field.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.CustomFields.DAO;

namespace WelmeRel.CustomFields
{
    public class CustomFieldTemplateItemReader : BOReaderBase
    {
        public CustomFieldTemplateItemReader()
        {
            this.DaoBaseObject = new CustomFieldTemplateItemReaderDAO();
        }

        /// <summary>
        /// Maps designer item IDs to the IDs of template items the DAO reports as affected by them,
        /// passing the ID list through untouched.
        /// </summary>
        public IEnumerable<int> GetAffectedTemplateItems(IEnumerable<int> lstDesignerItemID)
        {
            return DAO.GetAffectedTemplateItems(lstDesignerItemID);
        }

        /// <summary>
        /// Read all custom field template items with matching custom field template ID
        /// </summary>
        public IEnumerable<CustomFieldTemplateItemBag> GetCustomFieldTemplateItemsByTemplateID(int iCustomFieldTemplateID)
        {
            return DAO.GetCustomFieldTemplateItemsByTemplateID(iCustomFieldTemplateID);
        }

        /// <summary>
        /// Read all custom field template items
        /// </summary>
        public IEnumerable<CustomFieldTemplateItemBag> GetAllCustomFieldTemplateItems()
        {
            return DAO.GetAllCustomFieldTemplateItems();
        }

        #region IBOReader Members

        /// <summary>
        /// The cast depends on the constructor's assignment, so replacing DaoBaseObject with
        /// another type breaks every query here.
        /// </summary>
        protected CustomFieldTemplateItemReaderDAO DAO
        {
            get { return (CustomFieldTemplateItemReaderDAO)this.DaoBaseObject; }
        }

        public Type RepresentingBOType
        {
            get { return typeof(CustomFieldTemplateItemWriter); }
        }

        #endregion
    }
}
