/*
 * Immutable value-type snapshot of a track summary, filled once by its constructors and read
 * through get-only properties. The serializer writes it as "trackInfo", renaming ID to "id" and
 * BoundingBox to "bounds". TrackCategoryID, TrackPointCount, Description and DirtyCount carry no
 * Serialize attribute. default(TrackInfoBag) has zero numbers and null strings.
 */
using System;

namespace WelmeRel.Tracks
{
	using Privitix.Geo;

	[Privitix.Serialization.Serialize("trackInfo")]
	public struct TrackInfoBag
	{
		private int m_iID;
		private int m_iOwnerID;
		private string m_strTrackCategoryID;
		private string m_strName;
		private string m_strDescription;
		private double m_dblTotalDistance;
		private int m_iTrackPointCount;
		private Privitix.Geo.BoundingBox m_bbBag;
		private Privitix.Geo.Position m_posStart;
		private Privitix.Geo.Position m_posEnd;
		private int m_iDirtyCount;

        #region Construction

		/// <summary>
		/// Delegates to the full constructor with default Positions for start and end.
		/// </summary>
		[Obsolete("Use constructor initializing all members")]
		public TrackInfoBag(int iID, int iOwnerID, string strCategoryID, string strName, string strDescription, double dblTotalDistance, int iTrackPointCount, BoundingBox bbBag, int iDirtyCount)
			: this(iID, iOwnerID, strCategoryID, strName, strDescription, dblTotalDistance, iTrackPointCount, bbBag, new Position(), new Position(), iDirtyCount)
		{
		}

		/// <summary>
		/// Being a struct constructor, it must assign every field before returning.
		/// </summary>
		public TrackInfoBag(int iID, int iOwnerID, string strCategoryID, string strName, string strDescription, double dblTotalDistance, int iTrackPointCount, BoundingBox bbBag, 
			Position posStart, Position posEnd, int iDirtyCount)
		{
			this.m_iID = iID;
			this.m_iOwnerID = iOwnerID;
			this.m_strTrackCategoryID = strCategoryID;
			this.m_iTrackPointCount = iTrackPointCount;
			this.m_strName = strName;
			this.m_strDescription = strDescription;
			this.m_dblTotalDistance = dblTotalDistance;
			this.m_iTrackPointCount = iTrackPointCount;
			this.m_bbBag = bbBag;
			this.m_posStart = posStart;
			this.m_posEnd = posEnd;
			this.m_iDirtyCount = iDirtyCount;
		}

        #endregion
		#region Properties

		[Privitix.Serialization.Serialize("id")]
		public int ID
		{
			get
			{
				return this.m_iID;
			}
		}

		[Privitix.Serialization.Serialize]
		public int OwnerId
		{
			get
			{
				return this.m_iOwnerID;
			}
		}

		public string TrackCategoryID
		{
			get
			{
				return this.m_strTrackCategoryID;
			}
		}

		public int TrackPointCount
		{
			get
			{
				return this.m_iTrackPointCount;
			}
		}

        [Privitix.Serialization.Serialize]
		public string Name
		{
			get
			{
				return this.m_strName;
			}
		}

		public string Description 
		{
			get
			{
				return this.m_strDescription;
			}
		}

        /// <summary>
        /// Asks the serializer for one decimal place of the distance.
        /// </summary>
        [Privitix.Serialization.Serialize(numDecimals = 1)]
		public double TotalDistance
		{
			get
			{
				return this.m_dblTotalDistance;
			}
		}

        [Privitix.Serialization.Serialize("bounds")]
		public BoundingBox BoundingBox
		{
			get
			{
				return this.m_bbBag;
			}
		}

        [Privitix.Serialization.Serialize]
		public Position StartPosition
		{
			get
			{
				return this.m_posStart;
			}
		}

        [Privitix.Serialization.Serialize]
		public Position EndPosition
		{
			get
			{
				return this.m_posEnd;
			}
		}

		public int DirtyCount
		{
			get
			{
				return this.m_iDirtyCount;
			}
		}
		#endregion

		/// <summary>
		/// Example: Name "Ride" and ID 7 give "Ride:7, " followed by the bounding box text.
		/// </summary>
		public override string ToString()
		{
			return String.Format("{0}:{1}, {2}", this.Name, this.ID, this.BoundingBox);
		}
	}
}
