/*
 * Wraps a track-summary DAO: every property reads and writes straight through it, so this object
 * keeps only two pieces of state of its own. Update() saves through the base class, adding one to
 * DirtyCount unless a caller set DirtyCount or the item is marked for removal. Setting Deleted to
 * true raises a "Removing" signal carrying a fresh Guid, and the next Update() raises "Update"
 * with that same Guid after saving. Callers therefore set Deleted and then call Update() so that
 * both signals pair up. SetDirty bumps dirty counts for many users in one DAO call, without
 * loading objects.
 */
using WelmeRel.Tracks.DAO;
using Privitix.DAO;
using Privitix.Geo;
using System;
using System.Collections.Generic;
using Privitix.ObjectEvent;

namespace WelmeRel.Tracks
{
    [Privitix.Serialization.Serialize]
    public class TrackInfo : BOItem, IPublisher
	{
        /// <summary>
        /// Casts the DAO held by the base class; a DAO of another type makes every member throw
        /// InvalidCastException.
        /// </summary>
        private TrackInfoDAOSQL _DAO { get { return (TrackInfoDAOSQL)this.DaoBaseObject; } }
		/// <summary>
		/// Set only by the DirtyCount setter, so the next Update() saves the caller's value instead
		/// of incrementing it; Update() clears it.
		/// </summary>
		private bool _bCustomDirtyCount = false;
		/// <summary>
		/// Correlation id shared by the "Removing" and "Update" signals; Guid.Empty means no
		/// removal signal is waiting for a save.
		/// </summary>
		private Guid _guid = Guid.Empty;

		public TrackInfo()
		{
			this.SetDaoObject(TrackDAOFactory.GetDAOFactory().GetTrackInfoDAO());
		}

        public TrackInfo(TrackInfoDAOSQL trackInfoDAO)
		{
            this.SetDaoObject(trackInfoDAO);
		}

        public bool GetTrackVisibilityInGroup( string strGroupName, int iAppId )
        {
            return _DAO.GetTrackVisibilityInGroup( strGroupName, iAppId );
        }

        [Privitix.Serialization.Serialize]
		public virtual string Name 
		{
			get 
			{
				return _DAO.Name;
			}
			set 
			{
				_DAO.Name = value;
			}
		}

        [Privitix.Serialization.Serialize]
		public virtual string Description 
		{
			get 
			{
				return _DAO.Description;
			}
			set 
			{
				_DAO.Description = value;
			}
		}

        [Privitix.Serialization.Serialize]
		public virtual int OwnerID 
		{
			get 
			{
				return _DAO.OwnerID;
			}
			set 
			{
				_DAO.OwnerID = value;
			}
		}

		public virtual string TrackCategoryID 
		{
			get 
			{
				return _DAO.TrackCategoryID;
			}
			set 
			{
				_DAO.TrackCategoryID = value;
			}
		}

        [Privitix.Serialization.Serialize]
		public virtual BoundingBox BoundingBox 
		{
			get 
			{
				return _DAO.BoundingBox;
			}
			set 
			{
				_DAO.BoundingBox = value;
			}
		}

		public virtual double TotalDistance 
		{
			get 
			{
				return _DAO.TotalDistance;
			}
			set 
			{
				_DAO.TotalDistance = value;
			}
		}

		public virtual DateTime MinTimeStamp 
		{
			get 
			{
				return _DAO.MinTimeStamp;
			}
			set 
			{
				_DAO.MinTimeStamp = value;
			}
		}

		public virtual DateTime MaxTimeStamp 
		{
			get 
			{
				return _DAO.MaxTimeStamp;
			}
			set 
			{
				_DAO.MaxTimeStamp = value;
			}
		}

		public virtual Position StartPosition 
		{
			get 
			{
				return _DAO.StartPosition;
			}
			set 
			{
				_DAO.StartPosition = value;
			}
		}

		public virtual Position EndPosition 
		{
			get 
			{
				return _DAO.EndPosition;
			}
			set 
			{
				_DAO.EndPosition = value;
			}
		}

		public virtual int DirtyCount 
		{
			get 
			{
				return _DAO.DirtyCount;
			}
			set 
			{
				// Example: set DirtyCount to 5, then Update() saves 5, not 6.
				_bCustomDirtyCount = true;
				_DAO.DirtyCount = value;
			}
		}

		/// <summary>
		/// Will allways reflect what is in DAO-object
		/// </summary>
		public virtual bool Deleted 
		{
			get
			{ 
				return _DAO.Deleted;
			}
			set
			{
				// Only true raises "Removing"; setting false still stamps DirtyTimeStamp.
				if(value)
				{
					// Each true assignment makes a new Guid, so setting it twice before Update()
					// leaves only the latest Guid for the "Update" signal.
					_guid = Guid.NewGuid();
					ObjectEventManager eventManager = new ObjectEventManager();
					eventManager.Signal(this, "Removing", _guid);
				}
				// Stamped on every assignment, true or false, before the flag itself.
				_DAO.DirtyTimeStamp = DateTime.UtcNow;
				_DAO.Deleted = value;
			}
		}

		/// <summary>
		/// TrackInfoID of parent 
		/// </summary>
		public virtual int ParentTrackInfoID
		{
			get
			{
				return _DAO.ParentTrackInfoID;
			}
			set
			{
				_DAO.ParentTrackInfoID = value;
			}
		}

		/// <summary>
		/// User ID of parent track
		/// </summary>
		public virtual int ParentOwnerID
		{
			get
			{
				return _DAO.ParentOwnerID;
			}
			set
			{
				_DAO.ParentOwnerID = value;
			}
		}

		/// <summary>
		/// The last time the dirty count changed
		/// </summary>
		public DateTime DirtyTimeStamp
		{
			get
			{
				return _DAO.DirtyTimeStamp;
			}
			set
			{
				_DAO.DirtyTimeStamp = value;
			}
		}

		public override string ToString()
		{
			return String.Format("{0}", BoundingBox);
		}

		public virtual TrackInfoBag ToTrackInfoBag()
		{
			// Copies the current DAO values into a value-type bag; later changes to this object do
			// not reach the copy.
			return new TrackInfoBag(this.ID, 
				this.OwnerID,
				this.TrackCategoryID,
				this.Name,
				this.Description,
				this.TotalDistance, 
				this.DirtyCount,
				this.BoundingBox,
				this.StartPosition,
				this.EndPosition,
				this.DirtyCount);
		}

		/// <summary>
		/// Update Track Information
		/// </summary>
		public override void Update()
		{
			// Example: DirtyCount 3 and no custom value gives 4 at save time. Items marked for
			// removal or removed keep their count.
			if(!IsMarkedForRemoval && !IsRemoved && !_bCustomDirtyCount)
			{
				_DAO.DirtyCount = _DAO.DirtyCount + 1;
			}

			// Reset before saving so a custom count covers exactly one Update() call.
			_bCustomDirtyCount = false;
			
			base.Update();

			// Signalled only after base.Update() returns, so listeners see the saved state.
			if(_guid != Guid.Empty)
			{
				ObjectEventManager eventManager = new ObjectEventManager();
				eventManager.Signal(this, "Update", _guid);
				_guid = Guid.Empty;
			}
		}

		/// <summary>
		/// Set dirty count +1 
		/// Do not update BoundingBox, DetailsOfLatestPosition and others
		/// </summary>
		public static int SetDirty(List<int> lstUserIDs, DateTime dtFrom, DateTime dtTo)
		{
			// An empty list returns 0 without touching the DAO; a null list throws
			// NullReferenceException here.
			if ( lstUserIDs.Count == 0 )
				return 0;

			TrackInfoDAOSQL dao = TrackDAOFactory.GetDAOFactory().GetTrackInfoDAO();
			return dao.SetDirty(lstUserIDs, dtFrom, dtTo);
		}
	}
}
