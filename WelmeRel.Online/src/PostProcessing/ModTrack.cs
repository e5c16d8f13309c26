using Privitix.Geo;
using WelmeRel.Online.PostProcessing.DAO;
using Jayrock.Json;
using WelmeRel.Tracks;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace WelmeRel.Online.PostProcessing
{
	/// <summary>
	/// This class represents modified track
	/// </summary>
	class ModTrack
	{
		/// <summary>
		/// Original points are kept in arrival order; GetTrack and GetModifications both walk this
		/// list, so their output follows it.
		/// </summary>
		private IList<TrackPoint> m_lstOriginalTPs = new List<TrackPoint>();
		/// <summary>
		/// Keyed by track point ID, so a second modification for the same point replaces the first.
		/// </summary>
		private IDictionary m_hashModifiedTPs = new Hashtable();
		/// <summary>
		/// Created only when a nonzero odometer value arrives, so tracks without odometer data
		/// never allocate it.
		/// </summary>
		private IDictionary m_hashOdometer = null;
		private FatPointBuffer m_fpBuffer = new FatPointBuffer();

		/// <summary>
		/// Constructor
		/// </summary>
		public ModTrack(int iOriginalTrackInfoID)
		{
			OriginalTrackInfoID = iOriginalTrackInfoID;
		}

		/// <summary>
		/// Adds original TrackPoint
		/// </summary>
		/// <param name="tpOriginal">Original track point</param>
		/// <param name="dblOdo">Odometer value, 0 if none</param>
		public void AddOriginalTrackPoint(TrackPoint tpOriginal, double dblOdo)
		{
			// Add original TrackPoint
			m_lstOriginalTPs.Add(tpOriginal);

			// Zero means no reading, so a real reading of exactly 0 is never stored and reads back
			// as 0 anyway.
			if (dblOdo != 0)
			{
				if (m_hashOdometer == null)
				{
					m_hashOdometer = new Hashtable();
				}

				// Save odometer value if any
				m_hashOdometer[tpOriginal.ID] = dblOdo;
			}
		}

		/// <summary>
		/// Adds modified TrackPoint
		/// </summary>
		/// <param name="tpModified">Modifed track point</param>
		/// <param name="status">Status of modification</param>
		public void AddModification(TrackPoint tpModified, TPModificationStatus status)
		{
			AddModification(new ModifiedTrackPoint(tpModified, status));
		}

		/// <summary>
		/// Adds modifed TrackPoint
		/// </summary>
		/// <param name="modTP">Modifed TrackPoint</param>
		public void AddModification(ModifiedTrackPoint modTP)
		{
			// Modifications for IDs not among the original points are stored but never appear in
			// GetTrack or GetModifications.
			m_hashModifiedTPs[modTP.ID] = modTP;
		}

		/// <summary>
		/// Get and set Fat Point Buffer
		/// </summary>
		public FatPointBuffer FPBuffer
		{
			set
			{
				m_fpBuffer = value;
			}
			get
			{
				return m_fpBuffer;
			}
		}

		/// <summary>
		/// Gets modified track
		/// </summary>
		/// <remarks>
		/// This method takes list of original TP and find that TP in hashtable
		/// of modified TP by key ID. When match occures ModifiedTP is added to returning list,
		/// otherwise original TP is added. Deleted TP are left out.
		/// </remarks>
		/// <returns>Modified track as list of trackpoints</returns>
		public IEnumerable<ModifiedTrackPoint> GetTrack()
		{
			ModifiedTrackPoint mtp = null;
			// Unmodified points are wrapped fresh on every enumeration, so each pass yields new
			// wrapper objects for them.
			foreach (TrackPoint tpOriginal in m_lstOriginalTPs)
			{
				mtp = new ModifiedTrackPoint(tpOriginal);

				// If trackpoint is modified add modified TrackPoint instead
				if (m_hashModifiedTPs.Contains(mtp.ID))
				{
					ModifiedTrackPoint modTP = (ModifiedTrackPoint) m_hashModifiedTPs[mtp.ID];

					if (modTP.Status != TPModificationStatus.Deleted)
					{
						mtp = modTP;
					}
					else
					{
						// A Deleted status drops the point from the track entirely instead of
						// replacing it.
						mtp = null;
					}
				}

				if (mtp != null)
					yield return mtp;
			}
		}

		/// <summary>
		/// Get modifications
		/// </summary>
		public IEnumerable<TPModification> GetModifications()
		{
			ModifiedTrackPoint mtp = null;
			// Unlike GetTrack, deleted points are included here, carrying their Deleted status.
			foreach (TrackPoint tpOriginal in m_lstOriginalTPs)
			{
				// If TrackPoint is not modified, TP MUST NOT be included (different from GetTrack)
				if (m_hashModifiedTPs.Contains(tpOriginal.ID))
				{
					mtp = (ModifiedTrackPoint)m_hashModifiedTPs[tpOriginal.ID];
					TPModification tpModification = new TPModification(tpOriginal, mtp, mtp.Status);
					yield return tpModification;
				}
			}
		}

		/// <summary>
		/// Gets odometer value for original TrackPoint
		/// </summary>
		/// <param name="tp">TrackPoint</param>
		/// <returns>Odometer value</returns>
		public double GetOdometerValue(TrackPoint tp)
		{
			// Points without a stored reading, and tracks with no readings at all, both return 0.
			double dblOdometerValue = 0;

			if (m_hashOdometer != null && m_hashOdometer.Contains(tp.ID))
			{
				dblOdometerValue = (double) m_hashOdometer[tp.ID];
			}

			return dblOdometerValue;
		}

		/// <summary>
		/// Gets a TrackInfo id that this instance refers to.
		/// </summary>
		public int OriginalTrackInfoID { get; private set; }
	}
}
