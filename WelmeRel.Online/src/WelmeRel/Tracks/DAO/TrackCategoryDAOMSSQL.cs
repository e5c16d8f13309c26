/*
 * Concrete track category row access, keeping the base quote-doubling ID escaping.
 */
namespace WelmeRel.Tracks.DAO
{
	public class TrackCategoryDAOMSSQL : TrackCategoryDAOSQL
	{
		public TrackCategoryDAOMSSQL ()
		{
		}
	}
}
