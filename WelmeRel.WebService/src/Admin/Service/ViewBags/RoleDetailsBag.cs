/*
 * Extends RoleBag with a clone source ID, auto-allow and plugin flags, the privilege categories
 * and plugins as full bags, and a list of user IDs, all serializable.
 */
using System.Collections.Generic;

using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
	[Serialize]
	public class RoleDetailsBag : RoleBag
	{
		private int cloneSourceID;
		private bool autoAllowNewItems;
		private bool usePlugins;

		/// <summary>
		/// These lists carry the complete category and plugin bags. RoleSaveBag holds
		/// PrivilegeSaveBag entries instead.
		/// </summary>
		private List<PrivilegeCategoryBag> categoryList;
		private List<PrivilegePluginBag> pluginBagList;

		/// <summary>
		/// All three lists stay null until assigned, because neither the constructor nor the
		/// getters create them.
		/// </summary>
		private List<int> userIDs;

		public RoleDetailsBag() { }

		[Serialize]
		public int CloneSourceID
		{
			get { return this.cloneSourceID; }
			set { this.cloneSourceID = value; }
		}

		[Serialize]
		public bool AutoAllowNewItems
		{
			get { return this.autoAllowNewItems; }
			set { this.autoAllowNewItems = value; }
		}

		[Serialize]
		public bool UsePlugins
		{
			get { return this.usePlugins; }
			set { this.usePlugins = value; }
		}
		[Serialize]
		public List<PrivilegeCategoryBag> Categories
		{
			get { return this.categoryList; }
			set { this.categoryList = value; }
		}

		[Serialize]
		public List<PrivilegePluginBag> Plugins
		{
			get { return this.pluginBagList; }
			set { this.pluginBagList = value; }
		}

		[Serialize]
		public List<int> UserIDs
		{
			get { return this.userIDs; }
			set { this.userIDs = value; }
		}
	}
}
