/*
 * Builds the privilege tree a role editor shows and the shape it posts back. Categories hold lists
 * of PrivilegeBag entries, plugin entries are categories with their own ID and checked flag, and
 * each privilege may carry per-object entries. PrivilegeSaveBag is the reduced ID-and-checked form
 * that nests itself for objects. PrivilegeInfoBag bundles the category and plugin lists.
 */
using System.Collections.Generic;

using Privitix.Directory.Security;
using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class PrivilegeCategoryBag : ViewBag
    {
        public PrivilegeCategoryBag()
        {
        }

        /// <summary>
        /// Starts with an empty privilege list; the parameterless constructor leaves Privileges
        /// null.
        /// </summary>
        public PrivilegeCategoryBag(string name)
        {
            Name = name;
            Privileges = new List<PrivilegeBag>();
        }

		[Serialize]
		public string Name { get; set; }

		[Serialize]
        public List<PrivilegeBag> Privileges { get; set; }
    }

    [Serialize]
    public class PrivilegePluginBag : PrivilegeCategoryBag
    {
        public PrivilegePluginBag()
        {
        }

        /// <summary>
        /// Delegates with Checked set to false.
        /// </summary>
        public PrivilegePluginBag(int id, string name)
            : this(id, name, false)
        {
        }

        public PrivilegePluginBag(int id, string name, bool bChecked)
            : base(name)
        {
            ID = id;
            Checked = bChecked;
        }

		[Serialize("id")]
		public int ID { get; set; }
		
		[Serialize]
        public bool Checked { get; set; }
    }

	[Serialize]
	public class PrivilegeBag : ViewBag
    {
		/// <summary>
		/// Both other constructors chain here, so Objects starts as an empty list in every
		/// constructor. Its setter is private, so callers add to the list rather than replace it.
		/// </summary>
		public PrivilegeBag()
        {
			Objects = new List<ObjectPrivilegeBag>();
		}

		public PrivilegeBag(Privilege priv, bool bChecked) : this()
		{
			ID = priv.ID;
			Name = priv.Name;
			Description = priv.Description;
			Kind = priv.Kind;
            SupportInstanceLevelAccess = priv.SupportInstanceLevelAccess;
            Checked = bChecked;
		}

		public PrivilegeBag(int id, string name, string description, PrivilegeKind kind, bool supportInstanceLevelAccess, bool bChecked)
			: this()
		{
			ID = id;
			Name = name;
			Description = description;
			Kind = kind;
            SupportInstanceLevelAccess = supportInstanceLevelAccess;
			Checked = bChecked;
		}

		[Serialize("id")]
		public int ID { get; set; }

		[Serialize]
		public string Name { get; set; }

		[Serialize]
		public string Description { get; set; }

		[Serialize]
		public PrivilegeKind Kind { get; set; }

		[Serialize]
        public bool SupportInstanceLevelAccess { get; set; }

		[Serialize]
		public bool Checked { get; set; }

		[Serialize]
		public List<ObjectPrivilegeBag> Objects { get; private set; }
	}

	[Serialize]
	public class PrivilegeSaveBag : ViewBag
	{
		public PrivilegeSaveBag()
		{
			// Objects starts empty. Nested entries use the same type, so the list can go as deep
			// as the posted data.
			Objects = new List<PrivilegeSaveBag>();
		}

		[Serialize("id")]
		public int ID { get; set; }

		[Serialize]
		public bool Checked { get; set; }

		[Serialize]
		public List<PrivilegeSaveBag> Objects { get; set; }
	}

    [Serialize]
    public class PrivilegeInfoBag : ViewBag
    {
		public PrivilegeInfoBag()
		{
        }

        /// <summary>
        /// Both lists are stored as given, not copied.
        /// </summary>
        public PrivilegeInfoBag(List<PrivilegeCategoryBag> listCategories, List<PrivilegePluginBag> listPlugins)
		{
            Categories = listCategories;
            Plugins = listPlugins;
        }

        [Serialize]
        public List<PrivilegeCategoryBag> Categories { get; set; }

        [Serialize]
        public List<PrivilegePluginBag> Plugins { get; set; }
    }
}
