/*
 * Extends RoleBag with a clone source ID, an auto-allow flag, user IDs, and privileges and plugins
 * both held as PrivilegeSaveBag lists, all serializable.
 */
using System.Collections.Generic;

using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
	[Serialize]
	public class RoleSaveBag : RoleBag
	{
		private int cloneSourceID;
		private bool autoAllowNewItems;

		private List<PrivilegeSaveBag> privilegeSaveBagList;
		/// <summary>
		/// Plugins uses the same PrivilegeSaveBag type as Privileges, so both lists share one entry
		/// shape. Unlike RoleDetailsBag, this class has no UsePlugins flag.
		/// </summary>
		private List<PrivilegeSaveBag> pluginBagList;

		private List<int> userIDs;

		public RoleSaveBag() { }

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
		public List<PrivilegeSaveBag> Privileges
		{
			get { return this.privilegeSaveBagList; }
			set { this.privilegeSaveBagList = value; }
		}

		[Serialize]
		public List<PrivilegeSaveBag> Plugins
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
