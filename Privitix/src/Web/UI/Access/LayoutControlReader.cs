/*
 * Reads layout control records through a LayoutControlReaderDAO that the constructor creates. A
 * record is found either by a tab name, resolved to its privilege ID, plus a page name, or, as an
 * IBORepresentationReader, by the privilege ID stored earlier with SetPrivilegeID.
 */
namespace Privitix.Web.UI.Access {
	using System;
	using System.Collections.Generic;
	using Privitix.DAO;
	using Privitix.Directory.Security;
	using Privitix.Web.UI.Access.DAO;

	public class LayoutControlReader : BOReaderBase, IBORepresentationReaderByPrivilege, IBORepresentationReader {
		public LayoutControlReader() {
			base.DaoBaseObject = new LayoutControlReaderDAO();
		}


		public LayoutControlReaderDAO DAO {
			get {
				return (LayoutControlReaderDAO)base.DaoBaseObject;
			}
		}

		public LayoutControlBag LoadByTabAndPageName( String strTabName, String strPageName ) {
			return this.DAO.LoadByPrivilegeIDAndName(
				(new PrivilegeManager()).GetPrivilege( strTabName ).ID,
				strPageName
			);
		}

		public void SetPrivilegeID( Int32 iPrivilegeID ) {
			m_iPrivilegeID = iPrivilegeID;
		}


		#region IBORepresentationReader Members

		/// <summary>
		/// The application ID is not used here. The result depends only on m_iPrivilegeID, which
		/// stays 0 until SetPrivilegeID is called.
		/// </summary>
		public IEnumerable<IBORepresentation> GetByApplication( Int32 iApplicationID ) {
			return DAO.GetByTabPrivilege( m_iPrivilegeID );
		}

		#endregion

		private Int32 m_iPrivilegeID;
	}
}
