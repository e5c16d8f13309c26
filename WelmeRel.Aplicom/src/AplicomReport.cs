/*
 * Base for parsed Aplicom reports: copies the raw bytes into a circular buffer, lets a subclass
 * parse them, and exposes the IMEI, a track point and a name-to-value status map.
 */
using System;
using Privitix.Buffer;
using Privitix.Geo;
using System.Collections.Generic;

namespace WelmeRel.Aplicom
{
	public abstract class AplicomReport
	{
		private Dictionary<string, object> m_dicStatus;
		protected Circular m_circBuff;
		private String m_strIMEI;
		private TrackPoint m_oTrackPoint;

		protected abstract void ParseData();
		protected abstract void ParseEventData();

		/// <summary>
		/// ParseData runs here, before any derived constructor body; a null array throws on Length.
		/// </summary>
		public AplicomReport(byte[] bArrData)
		{
			m_circBuff = new Circular(bArrData.Length);
			m_circBuff.Write(bArrData);

			ParseData();
		}

		public Dictionary<string, object> Status 
		{
			get
			{
				if(m_dicStatus == null)
				{
					m_dicStatus = new Dictionary<string, object>();
				}

				return m_dicStatus;
			}
		}

		public String IMEI
		{
			get { return m_strIMEI; }
			protected set { m_strIMEI = value; }
		}

		public TrackPoint TrackPoint
		{
			get { return m_oTrackPoint; }
			protected set { m_oTrackPoint = value; }
		}

		/// <summary>
		/// Uses Add, so setting the same name twice throws.
		/// </summary>
		public void SetStatus(String strName, object oValue)
		{
			Status.Add(strName, oValue);
		}

	}
}
