/*
 * Serialized view of one device for command screens: its ID under the key "id", its name, its
 * available commands and its command queue status.
 */
using Privitix.Serialization;
using WelmeRel.Online.Command;
using System.Collections.Generic;


namespace WelmeRel.Directory.Service.ViewBags
{
    [Serialize()]
    public class CommandDeviceBag
    {
        public CommandDeviceBag()
        {
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public IEnumerable<GateCmdBag> Commands { get; set; }

        [Serialize]
        public CommandQueueStatusBag Status { get; set; }
    }
}
