using System;

using Privitix.DAO;

namespace Privitix.Link.DAO
{
    /// <summary>
    /// One row of link_type: a BO type that link records can point at.
    /// </summary>
    internal class LinkableTypeWriterDAOSQL : DAOItem
    {
        private const string TABLE_NAME = "link_type";

        internal LinkableTypeWriterDAOSQL()
            : base(TABLE_NAME)
        {
        }

        /// <summary>
        /// Loads the type unless it is marked deleted.
        /// </summary>
        public override void LoadByID(int iID)
        {
            LoadByID(iID, false);
        }

        internal void LoadByID(int iID, bool bIncludeDeleted)
        {
            Fill("SELECT * FROM " + TABLE_NAME + " WHERE link_type_id = " + iID + (bIncludeDeleted ? "" : " AND deleted = 0"));
        }

        internal string TypeName
        {
            get { return GetString("type_name"); }
            set { SetString("type_name", value); }
        }

        internal string AssemblyName
        {
            get { return GetString("assembly_name"); }
            set { SetString("assembly_name", value); }
        }

        internal bool Deleted
        {
            get { return GetBool("deleted"); }
            set { SetBool("deleted", value); }
        }

        /// <summary>
        /// link_type has no bo_type column; the row always stands for LinkableTypeWriter and the
        /// setter ignores assignments.
        /// </summary>
        public override string BOType
        {
            get { return typeof(LinkableTypeWriter).FullName; }
            set { }
        }
    }
}
