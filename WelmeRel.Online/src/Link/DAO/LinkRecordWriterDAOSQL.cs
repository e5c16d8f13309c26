using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using NLog;
using Privitix.Link;

namespace WelmeRel.Online.Link.DAO
{
	/// <summary> A DAO-class MySQL. </summary>
	public class LinkRecordWriterDAOMySQL : LinkRecordWriterDAOSQL
	{
		/// <summary> Constructor. </summary>
		public LinkRecordWriterDAOMySQL()
		{
		}

	}


	/// <summary> A DAO-class MS SQL. </summary>
	public class LinkRecordWriterDAOMSSQL : LinkRecordWriterDAOSQL
	{
		/// <summary> Constructor. </summary>
		public LinkRecordWriterDAOMSSQL()
		{

		}

	}


	/// <summary> A SQL DAO-item. </summary>
	public abstract class LinkRecordWriterDAOSQL : DAOItem
	{

		/// <summary> 
		/// Obtains a NLog logger
		/// </summary>
		private static Logger m_logger = LogManager.GetCurrentClassLogger();

		/// <summary> Constructor. </summary>
		public LinkRecordWriterDAOSQL() : 
			base("link_record")
		{
		}

		/// <summary> Loads by identifier. </summary>
		/// <param name="iID">The identifier.</param>
		public override void LoadByID(int iID)
		{
			// Loads the single record with this primary key.
			Fill("SELECT * FROM link_record WHERE link_record_id = " + iID);
		}


		/// <summary> Gets/sets the user id. </summary>
		/// <value> The user id. </value>
		public int UserID
		{
			get { return GetInteger("user_id");	}
			set { SetInteger("user_id", value); }
		}

		/// <summary> Gets/sets the link id. </summary>
		/// <value> The link id. </value>
		public int LinkID
		{
			get { return GetInteger("link_id"); }
			set { SetInteger("link_id", value); }
		}


		/// <summary> Gets/sets the link-record namespace. </summary>
		/// <value> The link-record namespace. </value>
		public LinkNamespace Namespace
		{
			get { return LinkNamespaceCache.GetCache().GetByID(GetInteger("link_ns_id")); }
			set { SetInteger("link_ns_id", value.ID); }
		}


		/// <summary> Gets/sets the linkable type. </summary>
		/// <value> The linkable name. </value>
		public LinkableType LinkableType
		{
			get { return LinkableTypeManager.GetLinkableType(GetInteger("link_type_id")); }
			// The link type column allows null; it is set through SetIntegerNull even though a
			// value ID is passed.
			set { SetIntegerNull("link_type_id", value.ID); }
		}


		/// <summary> Gets/sets the timestamp. </summary>
		/// <value> The timestamp. </value>
		public DateTime Timestamp
		{
			get { return GetUtcDateTime("timestamp");}
			set { 
				// The date column is written alongside the timestamp so that date-based range
				// filters in the queries stay consistent. Setting the timestamp any other way
				// would leave the date stale.
				SetUtcDateTime("timestamp", value);
				SetUtcDateTime("date", value.Date);
			}
		}

		/// <summary> Gets/sets the end. </summary>
		/// <value> The end. </value>
		public DateTime End
		{
			get { return GetUtcDateTime("ends");}
			set { SetUtcDateTime("ends", value);}
		}



		/// <summary> Gets/sets a value indicating whether the action is a link. </summary>
		/// <value> The action. </value>
		public LinkAction Action
		{
			get { return GetBool("is_detach") ? LinkAction.Detach : LinkAction.Link;}
			// Stored as the is_detach flag: true only for Detach.
			set { SetBool("is_detach", value == LinkAction.Detach );}
		}


		/// <summary> Gets/sets the type of the business logic object. </summary>
		/// <value> The type of the business logic object. </value>
		public override string BOType
		{
			// This DAO exposes no business-object type.
			get
			{
				return null;
			}
			set
			{
			}
		}

		/// <summary> Remove records matching the specified arguments. </summary>
		/// <param name="iApplicationID">The application id.</param>
		/// <param name="iNamespaceID">The namespace id.</param>
		/// <param name="arrUserIDs">The user-id array.</param>
        /// <param name="arrLinkIDs">The link-id array.</param>
        /// <param name="iLinkTypeID">The link-type-id.</param>
		/// <param name="dtFrom">The period start.</param>
		/// <param name="dtTo">The period end.</param>
        internal int RemoveRecords(int iApplicationID, int iNamespaceID, IEnumerable<int> arrUserIDs, IEnumerable<int> arrLinkIDs, int iLinkTypeID, DateTime dtFrom, DateTime dtTo)
		{
            string timestampFrom = DAOBase.BuildDateTimeString(dtFrom);
            string timestampTo = DAOBase.BuildDateTimeString(dtTo);
            string dateFrom = DAOBase.BuildDateTimeString(dtFrom.Date);
            string dateTo = DAOBase.BuildDateTimeString(dtTo.Date);

            // Unlike the reader, BETWEEN here includes both ends. Default bounds of
            // DateTime.MinValue and MaxValue still produce explicit range conditions.
            string strSQL = "DELETE FROM link_record WHERE timestamp BETWEEN " + timestampFrom + " AND " + timestampTo + " AND date BETWEEN " + dateFrom + " AND " + dateTo + " ";

			// The namespace takes priority over the application. With neither set, all namespaces
			// match. An application with no namespaces matches no records.
			if (iNamespaceID > 0) {
				strSQL += "AND link_ns_id = " + iNamespaceID + " ";
			}
			else if (iApplicationID > 0) {
				// obtain all namespaces within provided application, build IN selection
				List<int> lstNamespaceIDs = LinkNamespaceCache.GetCache().GetByApplication(iApplicationID).ConvertAll( x => x.ID);
				
				if(lstNamespaceIDs.Count > 0)
					strSQL += "AND link_ns_id IN " + DAOBase.BuildWhereInSQLString(lstNamespaceIDs) + " ";
				else
					strSQL += "AND 1 = 0 ";
			}

            // An empty user list means all users.
            if (arrUserIDs.Count() > 0)
            {
                strSQL += "AND user_id IN " + DAOBase.BuildWhereInSQLString(arrUserIDs) + " ";
            }

            // The link-type filter is added only when link IDs are given, so iLinkTypeID is
            // ignored otherwise.
            if (arrLinkIDs.Count() > 0)
            {
                strSQL += "AND link_id IN " + DAOBase.BuildWhereInSQLString(arrLinkIDs) + " ";
                strSQL += "AND link_type_id = " + iLinkTypeID;
            }

            // Returns the number of rows affected.
            return ExecuteNonQuery(strSQL);
		}
	}
}
