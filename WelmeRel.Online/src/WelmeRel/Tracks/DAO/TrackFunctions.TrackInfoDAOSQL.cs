/*
 * Maps one track_info row onto typed properties, each reading or writing its column through the
 * base item's getters and setters. The bounding box is a cached object built from the min/max
 * columns. A box assigned through the setter is copied back into those columns only when Update
 * runs, and OnLoaded drops the cache so that a reload rebuilds it. Update also fills defaults for
 * new rows. A user_groups table is attached on demand to answer group visibility, and SetDirty
 * does nothing here until database-specific subclasses replace it.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Tracks.DAO
{
	public class TrackInfoDAOSQL : DAOItem
	{
		private const string m_strTableName = "track_info";
		/// <summary>
		/// Set once user_groups has been added to the item, so AddTable runs at most once per
		/// instance.
		/// </summary>
		private bool m_bUserGroupTableAdded = false;
		/// <summary>
		/// Cached box, null until BoundingBox is first read or set, and reset by OnLoaded.
		/// </summary>
		private BoundingBox m_box = null;
		/// <summary>
		/// True only after the BoundingBox setter ran; it tells Update to copy the box into the
		/// columns.
		/// </summary>
		private bool	m_bBoxUpdated = false;
		
		/// <summary>
		/// Single-row pooling mode is passed to the base; the SQL Server and MySQL subclasses only
		/// add their own SetDirty.
		/// </summary>
		protected TrackInfoDAOSQL() : base(m_strTableName, PoolingMode.SingleRow) {}

		public override void LoadByID(int iID)
		{
			string strSQL = "SELECT ti.* FROM track_info ti WHERE ti.track_info_id = " + iID;
			Fill(strSQL, m_strTableName);
			// An empty base table after Fill means no row matched the ID.
			if (IsBaseEmpty) throw new TrackInfoNotFoundException("TrackInfo not found for ID = " + iID);
		}

		public virtual string Name
		{
			get { return GetString("name"); }
			set { SetString("name", value); }
		}

		public virtual string Description
		{
			get { return GetString("description"); }
			set { SetString("description", value); }
		}

		public virtual int OwnerID
		{
			get { return GetInteger("owner_id"); }
			set { SetInteger("owner_id", value); }
		}

		public virtual string TrackCategoryID
		{
			get { return GetString("track_category_id"); }
			set { SetString("track_category_id", value); }
		}

		public virtual double MinLongitude
		{
			get { return GetDouble("min_longitude"); }
			set { SetDouble("min_longitude", value); }
		}

		public virtual double MaxLongitude
		{
			get { return GetDouble("max_longitude"); }
			set { SetDouble("max_longitude", value); }
		}
		
		public virtual double MinLatitude
		{
			get { return GetDouble("min_latitude"); }
			set { SetDouble("min_latitude", value); }
		}

		public virtual double MaxLatitude
		{
			get { return GetDouble("max_latitude"); }
			set { SetDouble("max_latitude", value); }
		}

		public virtual double MinAltitude
		{
			get { return GetDouble("min_altitude"); }
			set { SetDouble("min_altitude", value); }
		}

		public virtual double MaxAltitude
		{
			get { return GetDouble("max_altitude"); }
			set { SetDouble("max_altitude", value); }
		}

		public virtual DateTime MinTimeStamp
		{
			// The timestamp and its milliseconds live in separate columns and are combined here.
			get { return GetUtcDateTimeWithMilliSeconds("min_time_stamp", "min_milliseconds"); }
			set { SetUtcDateTimeWithMilliseconds("min_time_stamp", "min_milliseconds", value); }
		}

		public virtual DateTime MaxTimeStamp
		{
			get { return GetUtcDateTimeWithMilliSeconds("max_time_stamp", "max_milliseconds"); }
			set { SetUtcDateTimeWithMilliseconds("max_time_stamp", "max_milliseconds", value); }
		}

		public virtual Position StartPosition
		{
			get { return new Position(GetDouble("start_longitude"), GetDouble("start_latitude")); }
			set 
			{ 
				SetDouble("start_longitude", value.Longitude);
				SetDouble("start_latitude", value.Latitude);
			}
		}

		public virtual Position EndPosition
		{
			get { return new Position(GetDouble("end_longitude"), GetDouble("end_latitude")); }
			set 
			{ 
				SetDouble("end_longitude", value.Longitude);
				SetDouble("end_latitude", value.Latitude);
			}
		}
		
		public virtual int DirtyCount
		{
			get { return GetInteger("dirty_count"); }
			set { SetInteger("dirty_count", value); }
		}

		public virtual double TotalDistance
		{
			get { return GetDouble("total_distance"); }
			set { SetDouble("total_distance", value); }
		}

		public virtual bool Deleted
		{
			get { return GetBool("deleted"); }
			set { SetBool("deleted", value); }
		}

		public virtual int ParentTrackInfoID
		{
			get { return GetInteger("parent_track_info_id"); }
			set { SetInteger("parent_track_info_id", value); }
		}

		public virtual int ParentOwnerID
		{
			get { return GetInteger("parent_owner_id"); }
			set { SetInteger("parent_owner_id", value); }
		}

		public DateTime DirtyTimeStamp
		{
			get { return GetUtcDateTime("dirty_time_stamp"); }
			set { SetUtcDateTime("dirty_time_stamp", value); }
		}

		public BoundingBox BoundingBox
		{
			get 
			{ 
				// Built once from the current column values. Later changes through MinLongitude
				// and the other properties are not seen until OnLoaded clears the cache. A box
				// that is only read here is never written back by Update, because only the setter
				// raises m_bBoxUpdated.
				if (m_box == null)
				{
					m_box = new BoundingBox(MinLongitude, MaxLongitude, MinLatitude, MaxLatitude, MinAltitude, MaxAltitude, 0, 0, MinTimeStamp, MaxTimeStamp);
				}

				return m_box;
			}

			set
			{
				m_box = value;
				m_bBoxUpdated = true;
			}
		}

		public override string BOType
		{
			// The getter always yields an empty string, and the setter ignores its value and
			// stores an empty bo_type.
			get { return string.Empty; }
			set { SetString("bo_type", string.Empty); }
		}

		public override void Update()
		{
			// Deleted rows go straight to the base update, skipping the defaults and the box
			// write-back.
			if (IsBaseDataRowDeleted)
			{
				base.Update();
				return;
			}

			if (IsBaseNew)
			{
				// New rows without a category get _main, the same category the recorder's
				// life-track lookup queries.
				if (GetString("track_category_id") == null)
				{
					SetString("track_category_id", "_main");
				}
				// An explicit false is written whenever the column reads as false, so the new row
				// has the column assigned before it is stored.
				if (!GetBool("deleted"))
				{
					SetBool("deleted", false);
				}
			}
			
			// Copies an assigned box into the eight columns through the property setters, then
			// clears the flag so a second Update does not repeat the copy. A null box is skipped.
			if (m_bBoxUpdated && m_box != null)
			{
				MinLongitude = m_box.MinX;
				MaxLongitude = m_box.MaxX;
				MinLatitude = m_box.MinY;
				MaxLatitude = m_box.MaxY;
				MinAltitude = m_box.MinZ;
				MaxAltitude = m_box.MaxZ;
				MinTimeStamp = m_box.MinTime;
				MaxTimeStamp = m_box.MaxTime;
				m_bBoxUpdated = false;
			}

			base.Update();
		}
		
		protected override void OnLoaded(string strTableName)
		{
			// Dropping the cache forces BoundingBox to rebuild from the freshly loaded columns,
			// and it discards any box assigned but not yet saved.
			m_box = null;
			m_bBoxUpdated = false;
		}

		public bool GetTrackVisibilityInGroup(string strGroupName, int iAppId)
		{
			bool bResult = false;
			if (!m_bUserGroupTableAdded)
			{
				AddTable("user_groups");
				m_bUserGroupTableAdded = true;
			}
			// The group name is escaped before it is quoted into the SQL. The joins keep only
			// user_groups rows in which this track's owner belongs to the named group of the given
			// application.
			string SQL = String.Format("SELECT ug.* FROM user_groups ug " +
				"INNER JOIN groups g ON g.group_name = '{0}' AND g.application_id = {1} AND g.group_id = ug.group_id "  +
				"INNER JOIN track_info ti ON ti.owner_id = ug.user_id AND track_info_id = {2}" , EscapeString(strGroupName), iAppId, ID);
			Fill(SQL, "user_groups");
			// With no matching membership the track counts as not visible, and false is returned.
			if (!IsDerivedTableEmpty("user_groups"))
				bResult = GetBool("user_groups", "enable_public_tracks");
			return bResult;
		}

		public virtual int SetDirty(List<int> lstUserIDs, DateTime dtFrom, DateTime dtTo)
		{
			// Reports 0 rows affected; the SQL Server and MySQL subclasses replace this with their
			// own UPDATE.
			return 0;
		}
	}
}
