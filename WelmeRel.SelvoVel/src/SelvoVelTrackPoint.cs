/*
 * Base for parsed SelvoVel records: stores the raw text as the original message and collects named
 * status values that subclasses add through AddStatus.
 */
using System.Collections.Generic;
using Privitix.Buffer;
using Privitix.Message;
using Unit = Privitix.Unit;

using WelmeRel.Online.Directory;

namespace WelmeRel.SelvoVel
{
	public abstract class SelvoVelTrackPoint : DeviceTrackPoint
	{
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		protected SelvoVelTrackPoint( string strData )
		{
			SetOriginalMessage( strData );
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}

		protected void AddStatus( string strName, object oValue )
		{
			// Indexer assignment overwrites a repeated name, keeping the last value.
			m_dicStatus[strName] = oValue;
		}
	}
}
