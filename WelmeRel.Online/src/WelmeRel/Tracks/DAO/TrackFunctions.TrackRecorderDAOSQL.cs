/*
 * Maps one track_recorder row. Loader methods fill it by ID, by owner and ID, by owner and
 * category, or as the owner's _main recorder, and each throws TrackRecorderNotFoundException when
 * no row comes back. Most properties read and write a single column. The last valid and last
 * uncertain track points are instead spread over prefixed column groups and cached in fields that
 * the setters refresh and OnLoaded clears. A null track point is stored as a MinValue timestamp
 * with zeroed values and read back as null. The SQL Server and MySQL subclasses add nothing.
 */
using System;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Tracks.DAO
{
	public abstract class TrackRecorderDAOSQL : DAOItem
	{
    protected TrackRecorderDAOSQL() : base("track_recorder", PoolingMode.SingleRow) { }

    public override void LoadByID(int iID)
    {
			string sqlQuery = "SELECT * FROM track_recorder WHERE track_recorder_id = " + iID;
			Fill(sqlQuery);
			if (IsBaseEmpty)
				throw new TrackRecorderNotFoundException("TrackRecorder was not found for ID = " + iID);
    }

		public virtual void LoadLifeTrackRecorderByUserID(int iUserID)
		{
			// The life recorder is the owner's recorder in the _main category.
			string sqlQuery = "SELECT tr.* FROM track_recorder tr WHERE tr.owner_id = " + iUserID +  " AND tr.track_category_id = '_main'";
			Fill(sqlQuery);
			if (IsBaseEmpty)
				throw new TrackRecorderNotFoundException("TrackRecorder was not found for ID = " + iUserID);
		}
		
		public virtual void LoadByOwnerAndID(int iUserID, int iID)
		{
			string sqlQuery = "SELECT * FROM track_recorder WHERE owner_id = " + iUserID + " AND track_recorder_id = " + iID;
			Fill(sqlQuery);
			if (IsBaseEmpty)
				throw new TrackRecorderNotFoundException("TrackRecorder not found for user");
		}

		public virtual void LoadByOwnerAndCategory(int iUserID, string strCategory)
		{
			// The category is escaped before it is quoted into the SQL.
			string sqlQuery = "SELECT * FROM track_recorder WHERE owner_id = " + iUserID + " AND track_category_id = '" + EscapeString(strCategory) + "'";  
			Fill(sqlQuery);
			if (IsBaseEmpty)
				throw new TrackRecorderNotFoundException("TrackRecorder not found for user");
		}

		/// <summary>
		/// The cached flags let a stored point, including a null one, be returned without rereading
		/// the columns.
		/// </summary>
		bool _lastValidCached = false;
		TrackPoint _lastValid;

		bool _lastUncertainCached = false;
		TrackPoint _lastUncertain;

		protected override void OnLoaded(string strTableName)
		{
			// Clearing both flags after a load makes the next getter read the new row's columns
			// instead of returning a point from an earlier row.
			_lastUncertainCached = false;
			_lastValidCached = false;

			base.OnLoaded(strTableName);
		}

		public virtual string Name
		{
			get { return GetString("name"); }
			set { SetString("name", value); }
		}

		public virtual int OwnerID
		{
			get { return GetInteger("owner_id"); }
			set { SetInteger("owner_id", value); }
		}

		public virtual int MainRecorderID
		{
			get { return GetInteger("main_recorder_id"); }
			set { SetInteger("main_recorder_id", value); }
		}

		public virtual int TrackInfoID
		{
			get { return GetInteger("track_info_id"); }
			set { SetIntegerNull("track_info_id", value); }
		}

		public virtual string TrackCategoryID
		{
			get { return GetString("track_category_id"); }
			set { SetString("track_category_id", value); }
		}

		public virtual bool Recording
		{
			get { return GetBool("recording"); }
			set { SetBool("recording", value); }
		}

		public virtual TrackPoint LastValidTrackPoint
		{
			get
			{
				if (_lastValidCached == false)
				{
					// last_valid has no _valid column, so a point read from it is always marked
					// valid.
					_lastValid = GetTrackPoint("last_valid", false);
					_lastValidCached = true;
				}
				return _lastValid;
			}
			set
			{
				// Writes the columns and the cache together, so the getter returns this same
				// object without rebuilding it.
				SetTrackPoint(value, "last_valid", false);
				_lastValid = value;
				_lastValidCached = true;
			}
		}

		public virtual TrackPoint LastUncertainTrackPoint
		{
			get
			{
				if (_lastUncertainCached == false)
				{
					_lastUncertain = GetTrackPoint("last_uncertain", true);
					_lastUncertainCached = true;
				}
				return _lastUncertain;
			}
			set
			{
				SetTrackPoint(value, "last_uncertain", true);
				_lastUncertain = value;
				_lastUncertainCached = true;
			}
		}

		public virtual double TimeFilter
		{
			get { return GetDouble("time_filter"); }
			set { SetDouble("time_filter", value); }
		}

		public virtual double DistanceFilter
		{
			get { return GetDouble("distance_filter"); }
			set { SetDouble("distance_filter", value); }
		}

		public virtual double DirectionFilter
		{
			get { return GetDouble("direction_filter"); }
			set { SetDouble("direction_filter", value); }
		}

		public virtual double DirectionThreshold
		{
			get { return GetDouble("direction_threshold"); }
			set { SetDouble("direction_threshold", value); }
		}

		public virtual double SpeedFilter
		{
			get { return GetDouble("speed_filter"); }
			set { SetDouble("speed_filter", value); }
		}

		public virtual double RestartTime
		{
			get { return GetDouble("restart_time"); }
			set { SetDouble("restart_time", value); }
		}

		public virtual double RestartDistance
		{
			get { return GetDouble("restart_distance"); }
			set { SetDouble("restart_distance", value); }
		}

		public virtual double RestartInterval
		{
			get { return GetDouble("restart_interval"); }
			set { SetDouble("restart_interval", value); }
		}

		public virtual double RestartIntervalOffset
		{
			get { return GetDouble("restart_interval_offset"); }
			set { SetDouble("restart_interval_offset", value); }
		}

		public virtual double SmsTimeFilter
		{
			get { return GetDouble("sms_time_filter"); }
			set { SetDouble("sms_time_filter", value); }
		}

		public virtual bool Motion
		{
			get { return GetBool("motion"); }
			set { SetBool("motion", value); }
		}

		void SetTrackPoint(TrackPoint tp, string strColumnPrefix, bool bHasValidColumn)
		{
			// A null point, or a missing Position or Velocity, writes MinValue and zeros. For
			// example, null stores a MinValue timestamp and 0 for longitude, latitude, ground
			// speed and heading.
			SetUtcDateTime(strColumnPrefix + "_time_stamp", (tp != null ? tp.UTC : DateTime.MinValue));
			Position pos = (tp != null ? tp.Position : null);
			SetDouble(strColumnPrefix + "_longitude", (pos != null ? pos.Longitude : 0));
			SetDouble(strColumnPrefix + "_latitude", (pos != null ? pos.Latitude : 0));
			Velocity vel = (tp != null ? tp.Velocity : null);
			SetDouble(strColumnPrefix + "_ground_speed", (vel != null ? vel.GroundSpeed : 0));
			SetDouble(strColumnPrefix + "_heading", (vel != null ? vel.Heading : 0));
			// Only the last_uncertain group has a _valid column.
			if (bHasValidColumn)
				SetBool(strColumnPrefix + "_valid", (tp != null ? tp.Valid : false));
		}

		TrackPoint GetTrackPoint(string strColumnPrefix, bool bHasValidColumn)
		{
			DateTime dt = GetUtcDateTime(strColumnPrefix + "_time_stamp");
			// A MinValue timestamp marks an empty slot, so a null point written by SetTrackPoint
			// reads back as null. A point whose UTC was MinValue also comes back as null.
			if (dt == DateTime.MinValue)
				return null;
			return new TrackPoint(
				new Position(GetDouble(strColumnPrefix + "_longitude"), GetDouble(strColumnPrefix + "_latitude")),
				new Velocity(GetDouble(strColumnPrefix + "_ground_speed"), GetDouble(strColumnPrefix + "_heading")),
				dt,
				bHasValidColumn ? GetBool(strColumnPrefix + "_valid") : true );
		}
	}

	public class TrackRecorderDAOMSSQL : TrackRecorderDAOSQL
	{
		public TrackRecorderDAOMSSQL() : base() {}
	}
	
	public class TrackRecorderDAOMySQL : TrackRecorderDAOSQL
	{
		public TrackRecorderDAOMySQL() : base() {}
	}
}
