/*
 * Read-only value carrying one track category's ID, name, description and two flags for
 * serialization; only the constructor sets the properties.
 */
using Privitix.Serialization;

namespace WelmeRel.Tracks
{
	[SerializeAttribute("trackCategory")]
	public struct TrackCategoryBag
	{
		/// <summary>
		/// Calling this() first assigns every field of the struct before the auto-properties are
		/// set.
		/// </summary>
		public TrackCategoryBag(string strID, string strName, string strDescription, bool bVirtual, bool bDataInherited)
			: this()
		{
			this.ID = strID;
			this.Name = strName;
			this.Description = strDescription;
			this.Virtual = bVirtual;
			this.DataInherited = bDataInherited;
		}

		[SerializeAttribute("id")]
		public string ID { get; private set; }

		[SerializeAttribute]
		public string Name { get; private set; }
		
		[SerializeAttribute]
		public string Description { get; private set; }
		
		[SerializeAttribute]
		public bool Virtual { get; private set; }
		
		[SerializeAttribute]
		public bool DataInherited { get; private set; }
	}
}
