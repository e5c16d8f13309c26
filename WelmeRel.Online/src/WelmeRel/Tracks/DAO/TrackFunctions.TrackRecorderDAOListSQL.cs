using System;
using System.Data.Common;
using Privitix.DAO;

namespace WelmeRel.Tracks.DAO
{
#if false
	// A second, shorter copy of the base: the one built is in TrackRecorderListDAOSQL.cs.
	/// <summary>
	/// Each subclass sets the item type its list creates, so the list matches the database flavour.
	/// </summary>
	public abstract class TrackRecorderListDAOSQL : DAOList
	{
		public TrackRecorderListDAOSQL() {}
	}
#endif

	public class TrackRecorderListDAOMSSQL : TrackRecorderListDAOSQL
	{
		public TrackRecorderListDAOMSSQL()
			: base()
		{ }

		protected override Type GetItemType()
		{
			return typeof(TrackRecorderDAOMSSQL);
		}
	}

	public class TrackRecorderListDAOMySQL : TrackRecorderListDAOSQL
	{
		public TrackRecorderListDAOMySQL()
			: base()
		{ }

		protected override Type GetItemType()
		{
			return typeof(TrackRecorderDAOMySQL);
		}
	}
}
