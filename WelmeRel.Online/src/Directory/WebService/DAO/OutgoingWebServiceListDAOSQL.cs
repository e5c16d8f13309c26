/*
 * Loads outgoing web service rows from the outgoing_web_service table and exposes each one as an
 * OutgoingWebServiceDAOSQL built from its row.
 */
using System;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Online.Directory.WebService.DAO
{
    public class OutgoingWebServiceListDAOSQL : DAOList
	{
        public OutgoingWebServiceListDAOSQL() : base("outgoing_web_service")
        {
        }

        public void LoadByNamespace(string strNamespace)
        {
			// The namespace goes through EscapeString before it is placed inside the quoted
			// literal, and an exact match is required.
			string sSQL =
				"SELECT * " +
				"FROM outgoing_web_service " +
				"WHERE namespace ='" + EscapeString(strNamespace) + "'";

			Fill(sSQL);
        }

        protected override Type GetItemType()
        {
            return typeof(OutgoingWebServiceDAOSQL);
        }

        public override object this[int index]
        {
            get
            {
                OutgoingWebServiceDAOSQL OutgoingWebServices = null;

                try
                {
                    // Each read wraps the row in a new item object; a bad index surfaces as
                    // ArgumentOutOfRangeException.
                    OutgoingWebServices = new OutgoingWebServiceDAOSQL((DataRow)BaseTable.Rows[index]);
                }
                catch (IndexOutOfRangeException)
                {
                    throw new ArgumentOutOfRangeException();
                }

                return OutgoingWebServices;
            }
            set
            {
                throw new NotImplementedException("Not implemented");
            }
        }
    }
}
