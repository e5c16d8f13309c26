/*
 * Converts coordinate doubles to Int32 scaled by 10,000,000 and back, keeping seven decimal
 * places. For example, 1.5 becomes 15000000. The cast truncates toward zero, and magnitudes above
 * about 214.748 do not fit in Int32.
 */
#region NameSpaces

using System;
using System.Data.Common;

#endregion

namespace Privitix.DAO
{
    class DAODataConversion
	{
        internal const int TRACK_POINT_MULTIPLIER = 10000000;

        #region Conversion functions

        internal static Int32 CoordinateToInt(double dblCoordinateValue)
        {
            return (Int32)(dblCoordinateValue * TRACK_POINT_MULTIPLIER);
        }

        internal static double IntToCoordinate(Int32 iCoordinateValue)
        {
            return (iCoordinateValue) / (double)TRACK_POINT_MULTIPLIER;
        }

		#endregion
    }
}
