/*
 * Splits a raw device message on commas and exposes its IMEI and package flag. It also gives
 * access to the pipe-separated analogue field, which it splits once and caches.
 */
using System;
using Privitix.Nmea;
using Privitix.Geo;

namespace WelmeRel.Jalneria
{
	public class Jalneria2Sentence : Sentence
	{
		private string[] m_arrAD = null;

		public Jalneria2Sentence(byte[] arrData)
			: base(arrData, new char[] { ',' }, null)
		{
		}

		public string IMEI
		{
			get
			{
				return GetField(1);
			}
		}

		public string PackageFlag
		{
			get
			{
				// This is the third character of field 0; for example '$$A12' gives 'A'.
				return GetField(0).Substring(2, 1);
			}
		}
		public string GetAdField(int iIndex)
		{
			if (m_arrAD == null)
			{
				int i = GetField(2) == "AFF" ? 1 : 0;
				string strTemp = GetField(18 + i);
				m_arrAD = strTemp?.Split('|');
			}
			// An index past the end, or a missing field, returns null.
			return (m_arrAD != null && m_arrAD.Length >= iIndex + 1) ? m_arrAD[iIndex] : null;
		}
	}
}
