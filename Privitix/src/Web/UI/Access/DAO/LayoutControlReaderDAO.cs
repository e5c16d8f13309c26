/*
 * Reads rows of the layout_control table into LayoutControlBag objects. Each query method first
 * stores its SQL text in m_strSQL and then walks the rows from Execute(); GetSqlCommand returns
 * whatever text was stored last. LoadByID and LoadByPrivilegeIDAndName keep only the first row and
 * return null when nothing matches. GetAll and GetByTabPrivilege are iterators, so one instance
 * should run one query at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Web.UI.Access.DAO
{
    public class LayoutControlReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Holds the query of the most recent call and is shared by every method of the instance.
        /// </summary>
        private string m_strSQL = null;

        public LayoutControlBag LoadByID(int iID)
        {
            LayoutControlBag oTabBag = null;
            // The id is compared as a quoted value; only the first returned row is turned into a
            // bag.
            m_strSQL = "SELECT * FROM layout_control WHERE layout_control_id = '"+iID+"'";
            foreach (IDataReader dr in Execute())
            {
                oTabBag = new LayoutControlBag(
                    GetInteger( dr, "layout_control_id"),
                    GetInteger( dr, "privilege_id" ),
                    GetString( dr, "name" ),
                    GetString( dr, "description" )
                    );
                // Later rows are ignored, and if no row comes back the bag stays null.
                break;
            }
            return oTabBag;
        }

        public LayoutControlBag LoadByPrivilegeIDAndName( int iPrivilegeID, String strName )
        {
            LayoutControlBag aBag = null;
            m_strSQL = "SELECT * FROM layout_control WHERE privilege_id = " + iPrivilegeID +" AND name = '"+ EscapeString( strName )+"'";

            foreach (IDataReader dr in Execute())
            {
                // Privilege id and name come from the arguments rather than the row; only id and
                // description are read from it.
                aBag = new LayoutControlBag(
                    GetInteger(dr, "layout_control_id"),
                    iPrivilegeID,
                    strName,
                    GetString(dr, "description")
                );
                break;
            }
            return aBag;
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        /// <summary>
        /// Because of yield return, m_strSQL is set only when the caller starts enumerating, not
        /// when this method is called.
        /// </summary>
        internal IEnumerable<IBORepresentation> GetAll()
        {
            m_strSQL = "SELECT * FROM layout_control";
            foreach (IDataReader dr in Execute())
            {
                yield return new LayoutControlBag(
                    GetInteger(dr, "layout_control_id"),
                    GetInteger(dr, "privilege_id"),
                    GetString(dr, "name"),
                    GetString(dr, "description"));
            }
        }

        internal IEnumerable<IBORepresentation> GetByTabPrivilege(int iPrivilegeID)
        {
            m_strSQL = "SELECT * FROM layout_control where privilege_id = " + iPrivilegeID;
            foreach (IDataReader dr in Execute())
            {
                // Every row is built with the requested privilege id instead of the column value.
                yield return new LayoutControlBag(
                    GetInteger(dr, "layout_control_id"),
                    iPrivilegeID,
                    GetString(dr, "name"),
                    GetString(dr, "description"));
            }

        }
    }

}
