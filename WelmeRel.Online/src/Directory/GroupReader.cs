/*
 * Wraps a group search DAO taken from the GateDAOFactory and exposes queries that each run one
 * Load or Search call on it and then read its results back, either as a DataSet or as an array of
 * GroupSearchBag values. Each method reads the DAO only after its own Load call, so the two calls
 * have to stay in that order. GroupSearchBag is a read-only value that can write itself as XML but
 * cannot be read back from XML.
 */
using System;
using Privitix.DAO;
using System.Data;
using Privitix.Directory.DAO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Nmea;
using NLog;
using Privitix.Serialization;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory.DAO;
using WelmeRel.Online.Directory.Representation;

namespace WelmeRel.Online.Directory
{
	public class GroupSearch : BOSearch
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		#region construction/destruction 

		/// <summary>
		/// Installs the group search DAO through SetDaoObject; m_searchDAO casts that object back,
		/// so the factory must hand out a GroupSearchDAOSQL or every query below throws
		/// InvalidCastException.
		/// </summary>
		public GroupSearch()
		{
			GateDAOFactory daoFactory = GateDAOFactory.GetDAOFactory();

			this.SetDaoObject(daoFactory.GetGroupSearchDAO());

		}
		
		#endregion	
		#region methods

		/// <summary>
		/// Loads the groups with the admin rights the user holds in the application, then converts
		/// what the DAO loaded into GroupSearchBag values; the conversion only sees data after the
		/// load has run.
		/// </summary>
		public GroupSearchBag[] FetchGroupsWithAdminRightsByUserAndApplication(int iUserId, int iApplicationId)
		{
			m_searchDAO.LoadGroupsAndAdminRightsByUserAndApplication(iUserId, iApplicationId);

			return m_searchDAO.ToBagArray();
		}

		/// <summary>
		/// Same query narrowed to a single group id, yet it still returns an array rather than one
		/// bag.
		/// </summary>
		public GroupSearchBag[] FetchGroupWithAdminRightsByUserAndGroupIdAndApplication(int iUserId, int iGroupId, int iApplicationId)
		{
			m_searchDAO.LoadGroupWithAdminRightsByUserAndGroupIdAndApplication(iUserId, iGroupId, iApplicationId);

			return m_searchDAO.ToBagArray();
		}

		public DataSet FetchGroupsWithRightsRelationsByUserAndApplication(int iUserId, int iApplicationId)
		{
			m_searchDAO.LoadGroupsWithRightsRelationsByUserAndApplication(iUserId, iApplicationId);
			return m_searchDAO.DataSet;
		}

		public DataSet FetchGroupsByApplication(int iApplicationId)
		{
			m_searchDAO.LoadGroupsByApplication(iApplicationId);
			return m_searchDAO.DataSet;
		}

		public DataSet FetchGroupsByApplicationAndType(int iApplicationId, string strBoType)
		{
			m_searchDAO.LoadGroupsByApplicationAndType(iApplicationId, strBoType);
			return m_searchDAO.DataSet;
		}

		public DataSet FetchGroupsByApplicationAndTypeWithRelationTables(int iApplicationId, string strBoType)
		{
			m_searchDAO.LoadGroupsByApplicationAndTypeWithRelationTables(iApplicationId, strBoType);
			return m_searchDAO.DataSet;
		}

		public DataSet FetchGroupByApplicationAndTypeWithRelationTables(int iApplicationId, string strBoType, int iGroupId)
		{
			m_searchDAO.LoadGroupByApplicationAndTypeWithRelationTables(iApplicationId, strBoType, iGroupId);
			return m_searchDAO.DataSet;
		}

		/// <summary>
		/// Returns nothing, unlike the DataSet methods: whatever the load fetched for the iCount
		/// groups is left in the DAO object.
		/// </summary>
		public void FetchGroupsTopMemberByApplicationAndType(int iApplicationId, string strBoType, int iCount)
		{
			m_searchDAO.LoadGroupsTopMemberByApplicationAndType(iApplicationId, strBoType, iCount);
		}

		public void FetchGroupsLatestCreatedByApplicationAndType(int iApplicationId, string strBoType, int iCount)
		{
			m_searchDAO.LoadGroupsLatestCreatedByApplicationAndType(iApplicationId, strBoType, iCount);
		}
		#endregion
		#region properties
		/// <summary>
		/// A property rather than a field, so it always casts whatever DaoBaseObject currently
		/// holds, repeating the cast on every access.
		/// </summary>
		private GroupSearchDAOSQL m_searchDAO
		{
			get { return ((GroupSearchDAOSQL)(this.DaoBaseObject)); }
		}

		#endregion

        #region should not be used anymore

        public DataSet FetchGroupsContainingProspectsByApplicationAndOwnerOrOperator(int iApplicationId, int iUserId)
        {
            m_searchDAO.LoadGroupsContainingProspectsByApplicationAndOwnerOrOperator(iApplicationId, iUserId);
            return m_searchDAO.DataSet;
        }

        public DataSet SearchGroupByNameOrDescrAndApplication(string strSearchString, int iApplicationId)
        {
            m_searchDAO.SearchGroupsByNameOrDescrAndApplication(strSearchString, iApplicationId);
            return m_searchDAO.DataSet;
        }
        #endregion
    }

	/// <summary>
	/// Read-only value describing one group and the admin right attached to it, filled only through
	/// the constructor; default(GroupSearchBag) has id 0, null strings and the zero value of both
	/// enums.
	/// </summary>
	public struct GroupSearchBag : IXmlSerializable
	{
		#region member variables
		private int m_iID;
		private string m_strName;
		private string m_strDescription;
		private GroupType m_groupType;
		private AdminRight m_adminRight;
		#endregion

		#region constructor

		public GroupSearchBag(int iID, string strName, string strDescription, GroupType groupType, AdminRight adminRight)
		{
			m_iID = iID;
			m_strName = strName;
			m_strDescription = strDescription;
			m_groupType = groupType;
			m_adminRight = adminRight;
		}

		#endregion

		#region properties

		public int Id
		{
			get { return m_iID; }
		}

		public string Description
		{
			get { return m_strDescription; }
		}

		public string Name
		{
			get { return m_strName; }
		}

		public AdminRight AdminRight
		{
			get { return m_adminRight; }
		}

		public GroupType GroupType
		{
			get { return m_groupType; }
		}

		#endregion

		#region nethods

		/// <summary>
		/// Writes Id, Description, Name, GroupType and AdminRight in that order, the enums as their
		/// names via ToString rather than as numbers. XmlSerializer opens the outer element for the
		/// value before calling this, so the GroupStruct element ends up nested inside it.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("GroupStruct");

			writer.WriteStartElement("Id");
			writer.WriteValue(m_iID);
			writer.WriteEndElement();

			writer.WriteStartElement("Description");
			writer.WriteValue(m_strDescription);
			writer.WriteEndElement();

			writer.WriteStartElement("Name");
			writer.WriteValue(m_strName);
			writer.WriteEndElement();

			writer.WriteStartElement("GroupType");
			writer.WriteValue(this.GroupType.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("AdminRight");
			writer.WriteValue(this.AdminRight.ToString());
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		/// <summary>
		/// Deserializing a GroupSearchBag through XmlSerializer therefore always fails with this
		/// exception; the type serves output only.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			throw new NotImplementedException("ReadXml is not implemented.");
		}

		/// <summary>
		/// Returning null is what IXmlSerializable expects here; no schema is provided.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		#endregion
	}
}
