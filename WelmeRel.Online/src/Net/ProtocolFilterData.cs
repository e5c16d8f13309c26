/*
 * Holds one parsed piece of protocol input, a track point plus status values, until
 * Protocol.ToWelmeRel merges it. The constructor copies the status entries into its own
 * dictionary, so later changes to the caller's dictionary do not reach it. A null dictionary
 * leaves it empty.
 */
using System.Collections.Generic;
using Privitix.Geo;

namespace WelmeRel.Online.Net {
	/// <summary>
	/// Encapsulate the protocol filter data input to WelmeRel Server via Protocol.ToWelmeRel().
	/// </summary>
	public class ProtocolFilterData {
		private TrackPoint m_tp = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();
		private bool m_bEndParsing = false;

		public ProtocolFilterData(TrackPoint tp, Dictionary<string, object> dicStatus,
			bool bEndParsing) {

			m_tp = tp;
			if (dicStatus != null) {
				foreach (string strKey in dicStatus.Keys) {
					m_dicStatus[strKey] = dicStatus[strKey];
				}
			}
			m_bEndParsing = bEndParsing;
		}

		public TrackPoint TrackPoint {
			get {
				return m_tp;
			}
		}

		public bool EndParsing {
			get {
				return m_bEndParsing;
			}
		}

		public IEnumerable<string> Keys {
			get {
				return m_dicStatus.Keys;
			}
		}

		public object GetValue(string strKey) {
			return m_dicStatus[strKey];
		}
	}
}
