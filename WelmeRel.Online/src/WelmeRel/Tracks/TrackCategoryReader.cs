/*
 * Returns all track categories as bags, read through a new SQL DAO on each call.
 */
using System.Collections.Generic;
using WelmeRel.Tracks.DAO;

namespace WelmeRel.Tracks
{
	public class TrackCategoryReader : Privitix.DAO.BOReaderBase
	{
		public IEnumerable<TrackCategoryBag> GetTrackCategories()
		{
			return new TrackCategoryReaderDAOSQL().GetTrackCategories();
		}
	}
}
