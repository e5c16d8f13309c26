/*
 * Builds a _ResetAccumulator command carrying an accumulator type id and a reset time, routed over
 * tcp to one device. The time is written in round-trip "o" format with the invariant culture, and
 * ResetAccumulatorCmdExe parses it back with RoundtripKind to keep its offset or kind.
 */
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Reflection;
using System;
using System.Globalization;
using Privitix.Nmea.Command;

namespace WelmeRel.Online.Accumulator.Command
{
    //# !Acc.Reset(4,2009-03-17T17:10:00.000+01:00)
    //FRCMD _ResetAccumulator ROUTE(device,45,tcp)
    //FRVAL AccumulatorTypeID=4
    //FRVAL ResetTime=2009-03-17T17:10:00.000+01:00
    //FRCST
    /// <summary>
	/// Encoded command for resetting an accumulator type at a date time for all user accounts
	/// </summary>
	public class ResetAccumulatorCmdBuilder : FRCMD
	{
		public ResetAccumulatorCmdBuilder(int iAccumulatorTypeID, DateTime resetTime, int iDeviceID)
            : base(null, "_ResetAccumulator", ParameterType.Nmea, 0, (string[])null)
		{
			AddSentence(new FRVAL("AccumulatorTypeID", iAccumulatorTypeID));
			AddSentence(new FRVAL("ResetTime", resetTime.ToString("o", CultureInfo.InvariantCulture)));

            // A device id of 0 or less routes the command instead to the device named _BACKGROUND
            // owned by the command user.
            if (iDeviceID <= 0)
            {
                GateUser sys = new GateUser();
                sys.LoadByUsername(User.CMD_USERNAME);
                WelmeRel.Online.Directory.Device dev = new WelmeRel.Online.Directory.Device();
                dev.LoadByNameAndOwner("_BACKGROUND", sys);
                iDeviceID = dev.ID;
            }
            SetRoute(new ROUTE("device", iDeviceID.ToString(), "tcp"));
		}

        public ResetAccumulatorCmdBuilder(int iAccumulatorTypeID, DateTime resetTime)
            : this(iAccumulatorTypeID, resetTime, 0)
		{
		}
	}
}
