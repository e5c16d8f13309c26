/*
 * Extends the base category writer with typed properties that read and write named column values,
 * sets a default zoom range when a new category is saved, and deletes a category's locations.
 */
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Geo.DAO;

namespace WelmeRel.PointsOfInterest.DAO
{
	/// <summary>
	/// An extended writer class.
	/// </summary>
	public class LocationCategoryWriterDAO : Privitix.Geo.DAO.LocationCategoryWriterDAO
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public LocationCategoryWriterDAO()
		{
			
		}

		public int MinZoom { get { return GetInteger("min_zoom"); } set { SetInteger("min_zoom", value); } }
		public int MaxZoom { get { return GetInteger("max_zoom"); } set { SetInteger("max_zoom", value); } }
		public string IconSrc { get { return GetString("icon_src"); } set { SetString("icon_src", value); } }
		public string IconSrcActive { get { return GetString("icon_src_active"); } set { SetString("icon_src_active", value); } }
		public int CustomFieldTemplateID { get { return GetInteger("custom_field_template_id"); } set { SetInteger("custom_field_template_id", value); } }
        public int GeocodingTolerance { get { return GetInteger("gc_tolerance"); } set { SetInteger("gc_tolerance", value); } }
		/// <summary>
		/// The enum is stored as its integer value and cast back on read.
		/// </summary>
		public LocationCategoryWriter.AddressOptions GeocodingAddressOptions { get { return (LocationCategoryWriter.AddressOptions)GetInteger("gc_address_options"); } set { SetInteger("gc_address_options", (int)value); } }
        public int ApplicationID { get { return GetInteger("application_id"); } set { SetInteger("application_id", value); } }

		public override void Update()
		{
			// Only new records with both zooms at zero get the default. For example, 0 and 0
			// become 1 and 7, but 0 and 5 are kept as they are. These values are set before
			// base.Update so that they are saved.
			if (this.IsBaseNew && MinZoom == 0 && MaxZoom == 0)
			{
				// Apply system default value.
				MinZoom = 1;
				MaxZoom = 7;
			}

			base.Update();
		}

		public void Clear(int iCategoryID)
		{
			// This removes only the location rows of the category, and the category row itself
			// remains.
			ExecuteNonQuery("DELETE FROM location WHERE location_category_id = " + iCategoryID);
		}
	}
}
