/*
 * Base for outgoing "_ModifyDriverTrack" commands. The constructor builds the whole message at
 * once: it routes it over tcp to the "_CMDDEVICE" device owned by the command user, and it adds
 * one FRVAL sentence per field. Subclasses only fix the Operation text, and
 * ModifyDriverTrackCmdExe reads the same field names back.
 */
using Privitix.Nmea;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using System;
using WelmeRel.Online.DriverID;


namespace WelmeRel.Online.DriverID.Command
{
    public abstract class ModifyDriverTrackCmdBuilderBase : FRCMD
    {
        public ModifyDriverTrackCmdBuilderBase(string strOperation, int iApplicationID, int iVehicleID, int iDriverID, DateTime from, DateTime to)
            : base(null, "_ModifyDriverTrack", ParameterType.Nmea, 0)
        {
            GateUser user = new GateUser();
            user.LoadByUsername(User.CMD_USERNAME);

            Device device = new Device();
            device.LoadByNameAndOwner("_CMDDEVICE", user);

            this.SetRoute(new ROUTE("device", device.ID.ToString(), "tcp"));

            this.AddSentence(new FRVAL("Operation", strOperation));

            // ApplicationID is left out when it is not positive, so the executing side keeps its
            // default of 0.
            if (iApplicationID > 0)
            {
                this.AddSentence(new FRVAL("ApplicationID", iApplicationID));
            }

            // DriverID is sent when the vehicle ID or the driver ID is positive; otherwise the receiver's
            // driver ID stays 0.
            if (iVehicleID > 0 || iDriverID > 0)
            {
                this.AddSentence(new FRVAL("DriverID", iDriverID));
            }
            
            // VehicleID, From and To are always sent, whatever their values.
            this.AddSentence(new FRVAL("VehicleID", iVehicleID));

            this.AddSentence(new FRVAL("From", from));

            this.AddSentence(new FRVAL("To", to));
        }
    }
}
