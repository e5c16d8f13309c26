/*
 * Serializable settings for one field in a user template bag's Items map: visibility, a required
 * flag and an untyped default value such as a string, null or string array.
 */
using Privitix.Validation.Client;
using Privitix.Serialization;
using Privitix.Web;

namespace WelmeRel.Online.Directory
{
	[Serialize()]
	public  class UserTemplateItemBag : ViewBag
	{
		public UserTemplateItemBag()
		{
		}

		#region Properties ----------------------------------------

		[Serialize()]
		public bool Visible { get; set; }

		[Serialize()]
        public bool Required { get; set; }

		[Serialize()]
        public object DefaultValue { get; set; }
		#endregion
	}
}
