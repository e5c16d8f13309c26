/*
 * Serializable view of a gate command. The constructor copies ID, name and description from a
 * GateCmd and adds a device type ID passed in by the caller, because the command object does not
 * supply one.
 */
using Privitix.DAO;
using Privitix.Serialization;
using Privitix.Web;
using WelmeRel.Online.Command;

namespace WelmeRel.Directory.Service.view.Command
{
    [Serialize]
    public class Command : ViewBag
    {
        public Command(GateCmd cmd, int iDeviceTypeID)
        {
            ID = cmd.ID;
            Name = cmd.Name;
            Description = cmd.Description;
            DeviceTypeID = iDeviceTypeID;
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public string Description { get; set; }

        [Serialize("deviceTypeId")]
        public int DeviceTypeID { get; set; }
    }
}
