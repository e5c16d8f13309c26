/*
 * Maps one row of the link_item table to typed properties. A caller first loads a row by numeric
 * id or by its string id: each builds a SELECT and hands it to Fill. The caller then reads or
 * writes the application_id, string_id and name columns through the base class's typed getters and
 * setters. BOType reports which business object type the row belongs to.
 */
using System;
using System.Text;
using System.Data;
using Privitix.DAO;
using NLog;


namespace Privitix.Link.DAO
{
    /// <summary>
    /// DAO object for link_item table.
    /// </summary>
    /// 

    public class LinkItemDAO : DAOItem
    {
        // create a logger
        private static Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passes the table name to the base class, so the column accessors below act on link_item
        /// rows.
        /// </summary>
        public LinkItemDAO() : base("link_item")
        {
        }

        #region Implementation of method

        #region LoadByID

        override public void LoadByID(Int32 iID)
        {
            // get the row data by id
            String sql = "SELECT * FROM link_item WHERE link_item_id = " + iID;
            Fill(sql);
        }

        public void LoadByStringID(String strID) {
            // The id is text here, so it is quoted and passed through DAOBase.EscapeString before
            // being placed in the query.
            string sql = "SELECT * FROM link_item WHERE string_id = '" + DAOBase.EscapeString(strID) + "'";
            Fill(sql);
        }

        #endregion // LoadByID

        #endregion // Implementation of method

        #region Variable and property accessor

        /// <summary>
        /// GET/SET the link_item's application_id.
        /// </summary>
        public Int32 ApplicationID
        {
            get { return this.GetInteger("application_id"); }
            set { this.SetInteger("application_id", value); }
        }

       
        /// <summary>
        /// GET/SET the link_item's string_id.
        /// </summary>
        public String StringID
        {
            get { return this.GetString("string_id"); }
            set { this.SetString("string_id", value); }
        }

        /// <summary>
        /// GET/SET the link_item's name.
        /// </summary>
        public String Name
        {
            get { return this.GetString("name"); }
            set { this.SetString("name", value); }
        }

        #endregion // Variable and property accessor


        #region Implement Abstract methods

        /// <summary>
        /// Override property.
        /// 
        /// </summary>
        override public String BOType
        {
            get { return typeof(Privitix.Link.LinkItem).FullName; }
            // Assignments are ignored; the type name stays fixed to the LinkItem class.
            set { }
        }

        #endregion // Implement Abstract methods

    }
}
