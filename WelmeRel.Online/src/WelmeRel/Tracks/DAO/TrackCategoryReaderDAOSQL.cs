using System.Collections;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;
using NLog;

namespace WelmeRel.Tracks.DAO
{
    /// <summary>
    /// Reads all rows of the track_category table.
    /// </summary>
	public class TrackCategoryReaderDAOSQL : DAOReaderBase
	{
		string m_strSQL;

		#region Constructors
		public TrackCategoryReaderDAOSQL()
		{
		}

		#endregion // Constructors


		/// <summary>
		/// Lazy: the query runs when enumeration starts, and each row becomes one TrackCategoryBag.
		/// </summary>
		public IEnumerable<TrackCategoryBag> GetTrackCategories()
		{
			m_strSQL = "SELECT * FROM " + "track_category";
			foreach (IDataReader reader in this.Execute())
			{
				yield return new TrackCategoryBag(
					GetString(reader, "track_category_id" ), GetString(reader, "name"), 
					GetString(reader, "description"), GetBool(reader, "virtual"), GetBool(reader, "inherited")
				);
			}
		}
		
		/// <summary>
		/// Defines the SQL command to attempt to execute.
		/// </summary>
		/// <returns>An SQL string</returns>
		protected override string GetSqlCommand ()
		{
			return m_strSQL;
		}

	}
}
