namespace Privitix.Geo.Geocoding.DAO
{
	/// <summary>
	/// Summary description for GeocoderCacheWriterDAOMSSQL.
	/// </summary>
	public class GeocoderCacheWriterDAOMSSQL : GeocoderCacheWriterDAOSQL
	{
		/// <summary>
		/// No SQL Server-specific behaviour; everything comes from GeocoderCacheWriterDAOSQL.
		/// </summary>
		public GeocoderCacheWriterDAOMSSQL() : base()
		{
		}
	}
}
