/*
 * Holds the ID, privilege ID, name and description of one layout control record, as returned by
 * LayoutControlWriter.LoadOrCreate. The constructor sets every field, and afterwards only the ID
 * can change, through SetID.
 */
namespace Privitix.Web.UI.Access {
	using System;
	using Privitix.Web.UI;

	public class LayoutControlBag : IBORepresentation {
		public LayoutControlBag( int iID,
			int iPrivilegeID,
			String strName,
			String strDescription
			) {
			m_iID = iID;
			m_iPrivilegeID = iPrivilegeID;
			m_strName = strName;
			m_strDescription = strDescription;
		}

		public Int32 ID {
			get {
				return m_iID;
			}
		}

		public Int32 PrivilegeID {
			get {
				return m_iPrivilegeID;
			}
		}

		public String Name {
			get {
				return m_strName;
			}
		}

		public String Description {
			get {
				return m_strDescription;
			}
		}

		/// <summary>
		/// Names LayoutControlWriter as the business-object type behind this representation.
		/// </summary>
		public System.Type RepresentingBOType {
			get {
				return typeof(LayoutControlWriter);
			}
		}

		public void SetID( Int32 iID ) {
			m_iID = iID;
		}

		private Int32 m_iID;
		private Int32 m_iPrivilegeID;
		private String m_strName;
		private String m_strDescription;
	}
}
