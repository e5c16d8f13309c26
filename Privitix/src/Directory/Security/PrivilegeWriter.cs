using Privitix.DAO;
using Privitix.Directory.Security.DAO;
using Privitix.Templating;

namespace Privitix.Directory.Security
{
	/// <summary>
	/// Template handler registered under this type's full name by PrivilegeManager.Save and Remove;
	/// changing the name or namespace breaks lookup of existing template entries.
	/// </summary>
	public class PrivilegeWriter
		: BOItem, ITemplate
    {
		#region Constructor
        public PrivilegeWriter()
        {
            // Binds this item to the same SQL DAO type that PrivilegeManager uses to write
            // privileges.
            this.SetDaoObject( new PrivilegeWriterDAOSQL() );
        }
		#endregion

        #region ExportObjectDataXML

        /// <summary>
        /// Export xml operation of templating. 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="context"></param>
        public void ExportObjectDataXML(  TemplateXmlWriter writer,  TemplateExportContext context )
        {
        }
        #endregion

        #region ImportObjectDataXML

        /// <summary>
        /// Import xml operation of templating.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="context"></param>
        public void ImportObjectDataXML( TemplateXmlNode node, TemplateImportContext context )
        {
        }
        #endregion
    }
}
