/*
 * Builds a "_ModifyDriverTrack" command with Operation "Set". The base constructor assembles the
 * sentences and the route from the given arguments.
 */
using Privitix.Nmea;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using System;
using WelmeRel.Online.DriverID;

namespace WelmeRel.Online.DriverID.Command
{
    public class SetDriverTrackCmdBuilder : ModifyDriverTrackCmdBuilderBase
    {

        public SetDriverTrackCmdBuilder(int iApplicationID,int iVehicleID, int iDriverID,DateTime from, DateTime to)
            : base("Set", iApplicationID,iVehicleID, iDriverID, from,to)
        {
        }
    }
}
