/*
 * Finds or creates the layout control record for one piece of page content under a privilege. It
 * reports whether the record was new and returns the record's values as a LayoutControlBag.
 */
namespace Privitix.Web.UI.Access {
	using System;
	using Privitix.DAO;
	using Privitix.Directory.Security;
	using Privitix.ObjectEvent;
	using Privitix.Web.UI.Access.DAO;

	public class LayoutControlWriter : EventPublishingBOItem {
		public LayoutControlWriterDAO DAO {
			get {
				return (LayoutControlWriterDAO)base.DaoBaseObject;
			}
		}

		public LayoutControlWriter()
			: base() {
			base.SetDaoObject( new LayoutControlWriterDAO() );
		}

		public LayoutControlBag LoadOrCreate( TabLayout.Page.ContentBase cb, int iPrivilegeID, out Boolean bNewAdded) {
			bNewAdded = DAO.LoadOrCreate( cb, iPrivilegeID );
			// Read after LoadOrCreate, because the DAO's properties hold the loaded or created
			// record only once that call returns.
			return new LayoutControlBag( DAO.ID, DAO.PrivilegeID, DAO.Name, DAO.Description );
		}
	}
}
