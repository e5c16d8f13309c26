/*
 * Edits one layout_control row through DAOItem. The loaders fill the base data set by id or by
 * privilege and name, and the properties read and write its columns. LoadOrCreate combines a
 * lookup with an insert when nothing is found.
 */
using System;
using Privitix.DAO;
using static Privitix.Web.UI.TabLayout.Page;

namespace Privitix.Web.UI.Access.DAO
{
    public class LayoutControlWriterDAO : DAOItem
    {
        public LayoutControlWriterDAO()
            : base( "layout_control" )
        {
        }

        public override void LoadByID(int iID)
        {
            this.Fill("SELECT * FROM layout_control WHERE layout_control_id = "+iID);
        }

        public void LoadByNameAndTabPrivilege( int iPrivilegeID, String strName )
        {
            // The name is passed through EscapeString before it goes into the quoted literal.
            this.Fill("SELECT * FROM layout_control WHERE privilege_id = "+iPrivilegeID+ " AND name = '"+EscapeString( strName )+"'");
        }

        public int PrivilegeID
        {
            get { return GetInteger( "privilege_id" );}
            set { SetInteger("privilege_id", value);}
        }

        public String Name
        {
            get { return GetString( "name" );}
            set { SetString("name", value);}
        }

        public String Description
        {
            get { return GetString( "description" );}
            set { SetString("description", value);}
        }

        /// <summary>
        /// Looks up the row by privilege and cb.Title; if the fill left the base empty, it sets
        /// privilege, title and description and stores them with Update. For example, privilege 3
        /// with a title that has no row yet inserts it and returns true, while an existing match is
        /// left unchanged and returns false.
        /// </summary>
        internal bool LoadOrCreate( ContentBase cb, int iPrivilegeID)
        {
            LoadByNameAndTabPrivilege(iPrivilegeID, cb.Title);
            bool isNew = IsBaseEmpty;
            if( isNew )
            {
                SetInteger("privilege_id", iPrivilegeID);
                SetString("name", cb.Title);
                SetString("description", cb.Description);
                Update();
            }
            return isNew;
        }
    }
}
