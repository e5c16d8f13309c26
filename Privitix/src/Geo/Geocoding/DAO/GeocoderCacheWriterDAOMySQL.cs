namespace Privitix.Geo.Geocoding.DAO
{
	/// <summary>
	/// Summary description for GeocoderCacheWriterDAOMySQL.
	/// </summary>
	public class GeocoderCacheWriterDAOMySQL : GeocoderCacheWriterDAOSQL
	{
		/// <summary>
		/// No MySQL-specific behaviour; everything comes from GeocoderCacheWriterDAOSQL.
		/// </summary>
		public GeocoderCacheWriterDAOMySQL() : base()
		{
		}
	}
}
