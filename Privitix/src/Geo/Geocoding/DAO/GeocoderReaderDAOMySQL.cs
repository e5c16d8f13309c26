namespace Privitix.Geo.Geocoding.DAO
{
	/// <summary>
	/// Summary description for GeocoderReaderDAOMySQL.
	/// </summary>
	public class GeocoderReaderDAOMySQL : GeocoderReaderDAOSQL
	{
		/// <summary>
		/// No MySQL-specific behaviour; everything comes from GeocoderReaderDAOSQL.
		/// </summary>
		public GeocoderReaderDAOMySQL() : base()
		{
		}
	}
}
