/*
 * Builds a "_ModifyDriverTrack" command with Operation "Clear". All other arguments go unchanged
 * to the base, which assembles and routes the message.
 */
using Privitix.Nmea;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using System;
using WelmeRel.Online.DriverID;

namespace WelmeRel.Online.DriverID.Command
{
    public class ClearDriverTrackCmdBuilder : ModifyDriverTrackCmdBuilderBase
    {
         public ClearDriverTrackCmdBuilder(int iApplicationID, int iVehicleID, int iDriverID, DateTime from, DateTime to)
            : base("Clear", iApplicationID, iVehicleID, iDriverID, from, to)
        {
        }
    }
}
