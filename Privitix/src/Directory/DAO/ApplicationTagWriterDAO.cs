/*
 * Writes application tags. The abstract class plugs tag_applications and its tagged_application_id
 * column into the generic tag writer, so that writer's child id lists become the current and
 * original lists of tagged application ids. It also reads and writes the tag's role_tag_kind, and
 * can delete all tag links of one application at once. ApplicationTagReaderDAO uses the public
 * constants to query the same table.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Summary of ApplicationTagWriterDAOMSSQL
    /// </summary>
    internal class ApplicationTagWriterDAOMSSQL : ApplicationTagWriterDAO
    {
        public ApplicationTagWriterDAOMSSQL() : base()
        {}
    }

    internal class ApplicationTagWriterDAOMySQL : ApplicationTagWriterDAO
    {
        public ApplicationTagWriterDAOMySQL() : base()
        {}
    }

    /// <summary>
    /// Summary of ApplicationTagWriterDAO
    /// </summary>
    internal abstract class ApplicationTagWriterDAO : TagWriterDAOSQL
    {
        public const string TAG_APPLICATIONS_TABLE = "tag_applications";
        public const string TAG_APPLICATIONS_TAGGED_APPLICATION_ID_COLUMN = "tagged_application_id";

        public ApplicationTagWriterDAO() : base()
        {}

        protected override string ChildTableName
        {
            get {return TAG_APPLICATIONS_TABLE;}
        }

        protected override string ChildObjectIDColumn
        {
            get {return TAG_APPLICATIONS_TAGGED_APPLICATION_ID_COLUMN;}
        }

        protected override Type TagType
        {
            get {return typeof(ApplicationTag);}
        }

        public List<int> ApplicationIDs
        {
            get { return this.ChildObjectIDs; }
        }

        public List<int> OriginalApplicationIDs
        {
            get { return this.OriginalChildObjectIDs; }
        }

        public ApplicationTagKind ApplicationTagKind
        {
	        // role_tag_kind is stored as an integer. The reader queries treat null or 0 as
	        // ordinary tags and 1 or 2 as special ones.
	        get { return (ApplicationTagKind)GetInteger("role_tag_kind"); }
	        set { SetInteger("role_tag_kind", (int)value); }
        }

        internal void RemoveTaggedApplication(int iApplicationID)
        {
            // Runs the DELETE directly with ExecuteNonQuery rather than through rows of the
            // DataSet. It removes that application from every tag, not only from the tag this
            // object holds.
            string strCmd = String.Format("DELETE FROM tag_applications WHERE tagged_application_id = {0}", iApplicationID);
            ExecuteNonQuery(strCmd);
        }
    }
}
