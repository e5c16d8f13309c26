/*
 * Edits one location category through LocationCategoryWriterDAO. The constructor installs the DAO,
 * and Name and CustomFieldTemplateID read and write that DAO instance, so values set here live
 * there. LoadByName fills the same DAO. For templating the class asks to be skipped, and its
 * export and import hooks do nothing.
 */
using Privitix.ObjectEvent;
using Privitix.Geo.DAO;
using Privitix.Templating;
using Privitix.Directory;

namespace Privitix.Geo
{
    public class LocationCategoryWriter : EventPublishingBOItem, ITemplate
    {
        public LocationCategoryWriter()
        {
            this.SetDaoObject( new LocationCategoryWriterDAO() );
        }

        public LocationCategoryWriterDAO DAO
        {
            // The cast holds because the constructor installs a LocationCategoryWriterDAO. If
            // DaoBaseObject held another type, every property here would throw
            // InvalidCastException.
            get { return (LocationCategoryWriterDAO)this.DaoBaseObject; }
        }

        public int CustomFieldTemplateID
        {
            set {  this.DAO.CustomFieldTemplateID = value; }
            get { return this.DAO.CustomFieldTemplateID; }
        }


        public string Name
        {
            set { this.DAO.Name = value; }
            get { return this.DAO.Name; }
        }

        public void LoadByName( string strName )
        {
            this.DAO.LoadByName (strName);
        }
        #region ITemplate Members

        /// <summary>
        /// Always true, so template processing passes over location categories. The two empty
        /// methods below are the matching no-op members.
        /// </summary>
        public override bool TemplateSkipObject
        {
            get { return true; }
        }

        public virtual void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
        }

        public virtual void ImportObjectDataXML(Templating.TemplateXmlNode node, TemplateImportContext context)
        {
        }

        #endregion
    }
}
