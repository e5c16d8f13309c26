/*
 * Stores one custom-field value: the text Value that an object, identified by ObjectID and
 * Namespace, holds for a template item. Update checks the value against its template item and
 * designer item, clears the cache entry for the object's ID and namespace, and then saves. Remove
 * first records the object ID and namespace, so the next Update can still clear the right cache
 * key for a removal. ToBag copies all fields into a CustomFieldValueBag.
 */
using System;
using Privitix.DAO;
using WelmeRel.CustomFields.DAO;

namespace WelmeRel.CustomFields
{
    /// <summary>
    /// Represents the CustomFieldValueWriter BusinessObject.
    /// </summary>
    /// 

    public class CustomFieldValueWriter : Privitix.DAO.BOItem
    {
        /// <summary>
        /// These fields hold the cache key saved by Remove; they stay 0 and null if the value was
        /// new or already removed when Remove ran.
        /// </summary>
        private int _iRemovedObjectID = 0;
        private string _strRemovedNamespace = null;

        #region Constructors

        public CustomFieldValueWriter()
        {
            this.SetDaoObject(new CustomFieldValueWriterDAO());
        }
        #endregion

        #region CustomFieldValueWriter DAO

        /// <summary>
        /// Return the DAO object that process the database operations
        /// for the CustomFieldValueWriter BusinessObject.
        /// </summary>
        public CustomFieldValueWriterDAO DAO
        {
            get {
                return (CustomFieldValueWriterDAO)this.DaoBaseObject;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Identity property
        /// </summary>
        public int ObjectID
        {
            get { return this.DAO.ObjectID; }
            set { this.DAO.ObjectID = value; }
        }

        /// <summary>
        /// Identity property
        /// </summary>
        public int TemplateItemID
        {
            get { return this.DAO.TemplateItemID; }
            set { this.DAO.TemplateItemID = value; }
        }

        /// <summary>
        /// Identity property
        /// </summary>
        public string Value
        {
            get { return this.DAO.Value; }
            set { this.DAO.Value = value; }
        }

        /// <summary>
        /// Identity property
        /// </summary>
        public string Namespace
        {
            get { return this.DAO.Namespace; }
            set { this.DAO.Namespace = value; }
        }

        #endregion

        #region Methods

        public void LoadCustomFieldValue(int iTemplateItemID, int iObjectID)
        {
            this.DAO.LoadCustomFieldValue(iTemplateItemID, iObjectID);
        }
        /// <summary>
        /// Return BusinessObject as a Bag
        /// </summary>
        /// <returns></returns>
        public CustomFieldValueBag ToBag()
        {
            CustomFieldValueBag aBag = new CustomFieldValueBag();

            aBag.ID = this.ID;
            aBag.TemplateItemID = this.TemplateItemID;
            aBag.ObjectID = this.ObjectID;
            aBag.Namespace = this.Namespace;
            aBag.Value = this.Value;

            return aBag;
        }

        /// <summary>
        /// With false, the cached entry for this object is left as is; otherwise it is cleared
        /// before base.Update writes.
        /// </summary>
        public void Update(bool bClearCache)
        {
            // Removals skip validation, so the required or numeric checks cannot block deleting a
            // value.
            if (!IsMarkedForRemoval)
                _validate();

            if (bClearCache)
            {
                // For a removal the key saved by Remove is used; a value of object 42 in namespace
                // "poi" clears key (42, "poi").
                if (IsMarkedForRemoval)
                    CustomFieldValueCache.GetCache().ClearKey(_iRemovedObjectID, _strRemovedNamespace);
                else
                    CustomFieldValueCache.GetCache().ClearKey(ObjectID, Namespace);
            }

            base.Update();
        }

        public override void Update()
        {
            // The parameterless save always clears the object's cache key.
            Update(true);
        }

        public override void Remove()
        {
            // Captured before base.Remove, and only for a stored value not yet removed, so a
            // second Remove keeps the first key.
            if (!this.IsNew && !this.IsRemoved)
            {
                _iRemovedObjectID = this.ObjectID;
                _strRemovedNamespace = this.Namespace;
            }

            base.Remove();
        }

        #endregion

        private void _validate()
        {
            // Two loads: the template item supplies the Required flag and the designer item ID,
            // and the designer item supplies the type.
            CustomFieldTemplateItemWriter aTemplateItem = new CustomFieldTemplateItemWriter();
            aTemplateItem.LoadByID(TemplateItemID);

            CustomFieldDesignerItemWriter aDesignerItem = new CustomFieldDesignerItemWriter();

            aDesignerItem.LoadByID(aTemplateItem.DesignerItemID);

            // A required value must not be empty; an empty string throws before anything is saved.
            if (aTemplateItem.Required && Value.Equals(String.Empty))
            {
                throw new ArgumentException("The Value is required. It cannot be empty");
            }

            // Check if Number type
            if (aDesignerItem.Type == "Number" && !Value.Equals(String.Empty))
            {
                // Check the value
                try
                {
                    // Uses the same normalisation as template defaults: "2,50" parses as 2.5 and
                    // is stored as "2.5".
                    double value = double.Parse(Value.Replace(",", "."), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                    Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Thrown before base.Update runs, so an unparsable number is never written.
                    throw new ArgumentException(String.Format("Cannot parse {0} to a Number", Value));
                }

            }

        }
    }
}
