/*
 * Serializable entry giving one object's ID, name and whether it is checked; PrivilegeBag keeps a
 * list of these in Objects.
 */
using Privitix.Directory.Security;
using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
	[Serialize]
	public class ObjectPrivilegeBag : ViewBag
	{
		public ObjectPrivilegeBag()
		{
		}

		public ObjectPrivilegeBag(int iID, string strName, bool bChecked)
		{
			ID = iID;
			Name = strName;
			Checked = bChecked;
		}

		[Serialize("id")]
		public int ID { get; set; }

		[Serialize]
		public string Name { get; set; }

		[Serialize]
		public bool Checked { get; set; }
	}
}
