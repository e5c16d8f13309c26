using System;
using System.Collections.Generic;

namespace Privitix
{
	public static class Algorithm
	{
		/// <summary>
		/// Binary search over a list sorted in ascending order. compare(item) returns the sought
		/// key compared with item (negative: the key lies before item). Returns the index of a
		/// match, or the bitwise complement of the insertion point (negative) as Array.BinarySearch
		/// does.
		/// </summary>
		public static int BinarySearch<T>(IList<T> list, Func<T, int> compare)
		{
			int iLow = 0;
			int iHigh = list.Count - 1;
			while (iLow <= iHigh)
			{
				int iMid = iLow + ((iHigh - iLow) >> 1);
				int iOrder = compare(list[iMid]);
				if (iOrder == 0)
					return iMid;
				if (iOrder < 0)
					iHigh = iMid - 1;
				else
					iLow = iMid + 1;
			}
			return ~iLow;
		}
	}
}
