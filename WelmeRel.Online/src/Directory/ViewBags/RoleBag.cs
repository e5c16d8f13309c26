/*
 * Holds the shapes of role data exchanged with the page. RoleBag is the base, with an ID and a
 * required name. RoleDetailsBag adds the clone source, an auto-allow flag, a plugin switch,
 * privilege categories, plugins and user IDs for display. RoleSaveBag carries the same role data
 * back in the flat PrivilegeSaveBag form, and RoleStateBag reports a role's ID, name and one of
 * four states.
 */
using System.Collections.Generic;

using Privitix.Directory.Security;
using Privitix.Web;
using Privitix.Serialization;
using Privitix.Validation.Client;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class RoleBag : ViewBag
    {
        public RoleBag()
        {
		}

        // @used by DataSource
		[Serialize("id")]
		public int ID { get; set; }

		[Serialize]
		[Required]
		public string Name { get; set; }

		[Serialize]
        public string Description { get; set; }
    }

    [Serialize]
    public class RoleDetailsBag : RoleBag
    {
        public RoleDetailsBag()
        {
        }

		[Serialize]
        // @used by DataSource
        public int CloneSourceID { get; set; }

		[Serialize]
		public bool AutoAllowNewItems { get; set; }

		[Serialize]
        public bool UsePlugins { get; set; }

		[Serialize]
		public List<PrivilegeCategoryBag> Categories { get; set; }

		[Serialize]
		public List<PrivilegePluginBag> Plugins { get; set; }

		[Serialize]
		public List<int> UserIDs { get; set; }
	}

    [Serialize]
    public class RoleSaveBag : RoleBag
    {
        public RoleSaveBag()
        {
        }

		[Serialize]
        // @used by DataSource
        public int CloneSourceID { get; set; }

		[Serialize]
		public bool AutoAllowNewItems { get; set; }

		/// <summary>
		/// Privileges arrive as a flat list of save bags, unlike the category grouping in
		/// RoleDetailsBag.
		/// </summary>
		[Serialize]
		public List<PrivilegeSaveBag> Privileges { get; set; }

		[Serialize]
		public List<PrivilegeSaveBag> Plugins { get; set; }

		[Serialize]
		public List<int> UserIDs { get; set; }
	}

	[Serialize]
	public class RoleStateBag : ViewBag
	{
		/// <summary>
		/// Unknown is the first member and so the default state of a new RoleStateBag.
		/// </summary>
		public enum RoleState
		{
			Unknown,
			AllEnabled,
			AllDisabled,
			Mixed
		}

		[Serialize(Name = "id")]
		public int ID { get; set; }

		[Serialize]
		public string Name { get; set; }

		[Serialize]
		public RoleState State { get; set; }

		public RoleStateBag()
		{
		}

		public RoleStateBag(int iRoleID, string strRoleName, RoleState state)
		{
			ID = iRoleID;
			Name = strRoleName;
			State = state;
		}
	}
}
