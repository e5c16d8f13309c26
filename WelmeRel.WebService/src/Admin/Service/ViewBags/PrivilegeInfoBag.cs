/*
 * Pairs a list of privilege categories with a list of privilege plugins in one serializable view
 * bag.
 */
using System.Collections.Generic;

using Privitix.Serialization;
using Privitix.Web;

namespace WelmeRel.Admin.Service.ViewBags
{
	[Serialize]
	public class PrivilegeInfoBag : ViewBag
	{
		private List<PrivilegeCategoryBag> listCagetory;
		private List<PrivilegePluginBag> listPlugins;

		public PrivilegeInfoBag() {}

		/// <summary>
		/// Keeps the caller's list references as given, null included; no copy is made, so later
		/// changes to those lists show through.
		/// </summary>
		public PrivilegeInfoBag(List<PrivilegeCategoryBag> listCategories, List<PrivilegePluginBag> listPlugins)
		{
			this.Categories = listCategories;
			this.Plugins = listPlugins;
		}

		[Serialize]
		public List<PrivilegeCategoryBag> Categories
		{
			get { return this.listCagetory; }
			set { this.listCagetory = value; }
		}

		[Serialize]
		public List<PrivilegePluginBag> Plugins
		{
			get { return this.listPlugins; }
			set { this.listPlugins = value; }
		}
	}
}
