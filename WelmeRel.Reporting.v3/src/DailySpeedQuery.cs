/*
 * Adds no members to SpeedQuery; both constructors only forward to the matching base constructors.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Summarizes speed 
	/// </summary>
	[Privitix.Reflection.Loadable(Installable=true)]
	public class DailySpeedQuery : SpeedQuery
	{
		public DailySpeedQuery()
		{
		}

		public DailySpeedQuery(int iID, string strName, QueryTexts queryText, IList<Index> indexes)
			: base(iID, strName, queryText, indexes)
		{
		}
	}
}
