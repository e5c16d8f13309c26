/*
 * The MySQL factory returns this writer, and all geocoder loading and saving comes from the base
 * class.
 */
#region Using directives

using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Threading;
using Privitix.Directory;

using NLog;
#endregion

namespace Privitix.Geo.Geocoding.DAO
{
	public class GeocoderWriterDAOMySQL : GeocoderWriterDAOSQL
	{
		public GeocoderWriterDAOMySQL()
			: base()
		{
		}
	}
}
