using System.Data;
using Privitix.DAO;

namespace WelmeRel.Online.Directory.WebService.DAO
{
	/// <summary>
	/// Data access row for one outgoing web service endpoint, backed by the outgoing_web_service
	/// table; each property reads or writes one column of the loaded row.
	/// </summary>
	public class OutgoingWebServiceDAOSQL : DAOItem
	{
		public OutgoingWebServiceDAOSQL() : base("outgoing_web_service")
        {
		}

		/// <summary>
		/// Copies the given row into this object's own table, so the instance can be used without a
		/// further query.
		/// </summary>
		public OutgoingWebServiceDAOSQL(DataRow dataRow) : base("outgoing_web_service")
        {
			DataSet.Tables[BaseTableName].ImportRow(dataRow);
		}

        /// <summary>
        /// Namespace used when sending to web service.
        /// </summary>
        public string Namespace
        {
            get
            {
                return GetString("namespace");
            }
            set
            {
                SetString("namespace", value);
            }
        }

        /// <summary>
        /// Url to the web service.
        /// </summary>
        public string Url
        {
            get
            {
                return GetString("url");
            }
            set
            {
                SetString("url", value);
            }
        }

        /// <summary>
        /// Optional username to send to the web service.
        /// </summary>
        public string Username
        {
            get
            {
                return GetString("username");
            }
            set
            {
                SetString("username", value);
            }
        }

        /// <summary>
        /// Optional Password to send to the web service.
        /// </summary>
        public string Password
        {
            get
            {
                return GetString("password");
            }
            set
            {
                SetString("password", value);
            }
        }

        /// <summary>
        /// Read from and written to the call_interval column as a double; no unit is set here.
        /// </summary>
        public double CallInterval
        {
            get
            {
                return GetDouble("call_interval");
            }
            set
            {
                SetDouble("call_interval", value);
            }
        }

        /// <summary>
        /// Used by the web service implementor to store additional information needed to setup the object.
        /// The class must take care of serializing any values to the string manually.
        /// </summary>
        public string CustomString
        {
            get
            {
                return GetString("custom_string");
            }
            set
            {
                SetString("custom_string", value);
            }
        }

        /// <summary>
        /// Used by the web service implementor to store additional information needed to setup the object.
        /// The class must take care of serializing any values to the string manually.
        /// </summary>
        public long CustomLong
        {
            get
            {
                return GetLong("custom_long");
            }
            set
            {
                SetLong("custom_long", value);
            }
        }

        /// <summary>
        /// Stored in the timeout column; no unit or range is enforced here.
        /// </summary>
        public int Timeout
        {
            get
            {
                return GetInteger("timeout");
            }
            set
            {
                SetInteger("timeout", value);
            }
        }

        /// <summary>
        /// Loads the row whose outgoing_web_service_id equals iID; the id is an int, so only digits
        /// and a sign can enter the SQL text.
        /// </summary>
        public override void LoadByID(int iID)
        {
			string sQuery = "SELECT * " +
							"FROM outgoing_web_service " + 
							"WHERE outgoing_web_service_id = " + iID;
			Fill(sQuery);

			// An unknown id throws instead of leaving an empty object, so callers never see a
			// blank endpoint.
			if(IsBaseEmpty)
            {
                throw new NotFoundException("OutgoingWebServices entry not found in database");
            }
		}

		/// <summary>
		/// This item reports no business object type, and assigning one has no effect.
		/// </summary>
		public override string BOType
		{
			get { return null; }
			set {}
		}
    }
}
