using System;

using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory {
	/// <summary>
	/// Class containing data concerning <see cref="Group">Group</see> member specific settings, 
  /// their language, skin and file references.
	/// </summary>
	public class GroupSettings : Settings
	{
		#region	Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public GroupSettings()
		{
			// Every instance gets its own group settings DAO from the factory.
			SetDaoObject (DirDAOFactory.GetDAOFactory ().GetGroupSettingsDAO ());
		}
		#endregion
		/// <summary>
		/// Load settings defined within a <see cref="Namespace"/>.
		/// </summary>  
		virtual
		public void LoadByNamespaceAndGroupID(System.String strNameSpace, System.Int32 iGroupID)
		{
      // Loads the settings for one group within the given namespace.
      m_DAO.LoadByNamespaceAndGroupID(strNameSpace, iGroupID);
		}

    private GroupSettingsDAOSQL m_DAO
    {
      get { return (GroupSettingsDAOSQL)DaoBaseObject; }
    }
	}
}
