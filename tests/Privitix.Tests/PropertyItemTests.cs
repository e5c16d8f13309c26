using Privitix.Directory;
using Xunit;

namespace Privitix.Tests
{
	[Collection("Database")]
	public class PropertyItemTests
	{
		/// <summary>
		/// A property item of an instance stored without a value (as the PropertyManager saves them for the geocoder
		/// settings and the dispatch job fields) takes the value of a later save.
		/// </summary>
		[Fact]
		public void ItemStoredAsNullTakesTheValueOfALaterSave()
		{
			PropertyManager manager = new PropertyManager();
			PropertyMeta city = new PropertyMeta("City", "unittest.items", "none", typeof(string));
			manager.SavePropertyItem(7, new PropertyItem(null, city));

			manager.SavePropertyItem(7, new PropertyItem("Lund", city));

			Assert.Equal("Lund", manager.GetPropertyItem("City", "unittest.items", 7)?.Value);
		}
	}
}
