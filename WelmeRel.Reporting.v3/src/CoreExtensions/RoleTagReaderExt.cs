using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Directory.Security;

namespace WelmeRel.Reporting.v3.CoreExtensions
{
	/// <summary>
	/// Role lookups the core reader lacks.
	/// </summary>
	public class RoleTagReaderExt
	{
		/// <summary>
		/// The master (template) roles of every application.
		/// </summary>
		public IEnumerable<RoleTag> GetMasterRoles()
		{
			List<RoleTag> lstRoles = new List<RoleTag>();
			PrivilegeManager privilegeManager = new PrivilegeManager();
			foreach (ApplicationBag application in new ApplicationReader().GetAll(0, -1))
			{
				foreach (RoleTag role in privilegeManager.GetRoles(application.ID))
				{
					if (role.Kind == RoleTagKind.Master)
						lstRoles.Add(role);
				}
			}
			return lstRoles;
		}
	}
}
