using System;
using System.Data;

using Privitix.DAO;
using Privitix.Reflection.DAO;

namespace Privitix.Message.DAO
{
	/// <summary>
	/// One message provider row, stored in message_provider alongside the type instance data.
	/// </summary>
	public abstract class ProviderDAOSQL : TypeInstanceDAOSQL
	{
		#region MemberVariables
		protected const string PROVIDER_TABLE = "message_provider";  // Table holding the actual data
		#endregion

		#region Construction
		public ProviderDAOSQL() : base()
		{
			AddTable(PROVIDER_TABLE);
		}
		#endregion
		#region Mebers

		/// <summary>
		/// The ID comes from msg_prov_id, not from the base table's key.
		/// </summary>
		public override int ID 
		{
			get {return GetInteger("msg_prov_id");}
		}

		public string Name 
		{
			set { SetString("msg_prov_name", value); }
			get { return GetString("msg_prov_name"); }
		}

		public bool Enabled
		{
			set { SetBool("enabled", value); }
			get { return GetBool("enabled"); }
		}

		public string Url 
		{
			set { SetString("url", value); }
			get { return GetString("url"); }
		}

		public string Username 
		{
			set { SetString("username", value); }
			get { return GetString("username"); }
		}

		public string Password 
		{
			set { SetString("password", value); }
			get { return GetString("password"); }
		}

		public int CallInterval 
		{
			set { SetInteger("call_interval", value); }
			get { return GetInteger("call_interval"); }
		}

        public long CustomLong
        {
			set { SetLong("custom_long", value); }
			get { return GetLong("custom_long"); }
        }

        public string CustomString
        {
			set { SetString("custom_string", value); }
			get { return GetString("custom_string"); }
        }
        public int CallTimeout
        {
            set { SetInteger("call_timeout", value); }
            get { return GetInteger("call_timeout"); }
        }

        public string RouteLabel
        {
            set { SetString("route_label", value); }
            get { return GetString("route_label"); }
        }

		public bool DefaultProvider
		{
			set { SetBool("default_provider", value); }
			get { return GetBool("default_provider"); }
		}
        public virtual DateTime Created
        {
            get
            {
                return GetUtcDateTime("created");
            }
        }
		/// <summary>
		/// Loads the message provider with the given id.
		/// </summary>
		/// <param name="iID">The id of the message provider.</param>
		public override void LoadByID(int iID)
		{
			// Build the query needed to select this row
			string strQuery = "SELECT * FROM message_provider WHERE msg_prov_id = " + iID;

			// Call the method needed to execute it and load the row into DataSet
			this.Fill(strQuery, PROVIDER_TABLE);
		}
		/// <summary>
		/// Populates inherited provider with provider(s) with the given name
		/// </summary>
		/// <param name="strName">Name of the message provider to load</param>
		public virtual void LoadByName(string strName)
		{
			// Update query with passed name
			string strQuery = "SELECT * FROM message_provider WHERE msg_prov_name = '" + DAOBase.EscapeString(strName) + "'";

			// Call the method needed to execute it and load the row into DataSet
			this.Fill(strQuery, PROVIDER_TABLE);
		}

		/// <summary>
		/// Deletes every queued message for this provider in one statement. The multi-table DELETE
		/// ... FROM ... JOIN form is written in SQL Server syntax.
		/// </summary>
		public void RemoveItemsInQueue()
		{
			this.ExecuteNonQuery("DELETE provider_message \r\n"
				+ "\t\t\t\t\tFROM provider_message\r\n"
				+ "\t\t\t\t\t\t INNER JOIN provider_message_queue\r\n"
				+ "\t\t\t\t\t\t   ON provider_message_queue.provider_message_queue_id = provider_message.queue_id\r\n"
				+ "\t\t\t\t   WHERE provider_message_queue.msg_prov_id = " + this.ID);
		}

		#endregion
	}
}
