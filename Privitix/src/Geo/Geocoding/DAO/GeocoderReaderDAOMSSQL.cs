namespace Privitix.Geo.Geocoding.DAO
{
	/// <summary>
	/// Summary description for GeocoderReaderDAOMSSQL.
	/// </summary>
	public class GeocoderReaderDAOMSSQL : GeocoderReaderDAOSQL
	{
		/// <summary>
		/// No SQL Server-specific behaviour; everything comes from GeocoderReaderDAOSQL.
		/// </summary>
		public GeocoderReaderDAOMSSQL() : base()
		{
		}
	}
}
