/*
 * Lists NmeaRouter objects and finds them by source user name, case-insensitively, using the
 * invariant culture. CreateByUsername returns an existing router or adds one made by the
 * overridable DoCreateRouter, so through it each name gets one router.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.Net {
	public class NmeaRouterList : System.Collections.ArrayList {

		public NmeaRouterList() {
		}

		public virtual NmeaRouter CreateByUsername(string strUsername) {
			NmeaRouter nr = m_FindRouter(strUsername);

			if (nr == null) {
				nr = DoCreateRouter(strUsername);
				this.Add(nr);
			}

			return nr;
		}

		public virtual void Remove(string strUsername) {
			NmeaRouter nr = m_FindRouter(strUsername);
			if (nr != null) {
				base.Remove(nr);
			}
		}

		protected virtual NmeaRouter DoCreateRouter(string strUsername) {
			return new NmeaRouter(strUsername);
		}

		public virtual bool IsUsernameInList(string strUsername) {
			return (m_FindRouter(strUsername) != null);
		}

		/// <summary>
		/// Linear scan that returns the first match, or null.
		/// </summary>
		private NmeaRouter m_FindRouter(string strUsername) {
			NmeaRouter nrAnswer = null;

			foreach (NmeaRouter nr in this) {
				if (string.Compare(nr.SourceUserName, strUsername, StringComparison.InvariantCultureIgnoreCase) == 0) {
					nrAnswer = nr;
					break;
				}
			}

			return nrAnswer;
		}
	}
}
