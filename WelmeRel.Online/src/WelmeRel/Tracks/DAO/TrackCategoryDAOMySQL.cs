/*
 * Track category row access that also doubles backslashes in IDs after the base quote doubling.
 */
using System;

namespace WelmeRel.Tracks.DAO
{
	public class TrackCategoryDAOMySQL : TrackCategoryDAOSQL
	{
		public TrackCategoryDAOMySQL ()
		{
		}

		protected override string EscapeID(string strID)
		{
			return base.EscapeID(strID).Replace("\\", "\\\\");
		}
	}
}
