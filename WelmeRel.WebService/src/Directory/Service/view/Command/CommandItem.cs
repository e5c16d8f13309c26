/*
 * Builds a serializable view of one queued command: the second constructor copies each field of a
 * CmdQueueItemBag into a matching property, and the Serialize attributes mark which properties are
 * written out, four of them under explicit lower-case names.
 */
using System;
using Privitix.Serialization;
using Privitix.Web;
using WelmeRel.Online.Command;

namespace WelmeRel.Directory.Service.view.Command
{
    [Serialize]
    public class CommandItem : ViewBag
    {
        /// <summary>
        /// Leaves every property at its default, so an instance can be filled through the setters
        /// instead of from a queue item.
        /// </summary>
        public CommandItem()
        {
        }

        /// <summary>
        /// Some fields are renamed while copying: CommandName becomes Name, StepDesc becomes
        /// StepDesciption, CurrentStep becomes Step, the Client-prefixed IDs and name lose the
        /// prefix, and DeliveryStatus becomes Status.
        /// </summary>
        public CommandItem(CmdQueueItemBag queueItem)
        {
            ID = queueItem.ID;
            Name = queueItem.CommandName;
            StepDesciption = queueItem.StepDesc;
            ErrorDescription = queueItem.ErrorDesc;
            MaxSteps = queueItem.MaxSteps;
            Step = queueItem.CurrentStep;
            DeviceID = queueItem.ClientDeviceID;
            UserID = queueItem.ClientUserID;
            UserName = queueItem.ClientUserName;
            // TimestampClient, TimestampQueued and TimestampDelivered map to the three TimeStamp
            // properties in that order.
            TimeStamp = queueItem.TimestampClient;
            TimeStampQueued = queueItem.TimestampQueued;
            TimeStampDelivered = queueItem.TimestampDelivered;
            Status = queueItem.DeliveryStatus;
            UserDisplayName = queueItem.UserDisplayName;
            CommandID = queueItem.CommandID;
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public string StepDesciption { get; set; }

        [Serialize]
        public string ErrorDescription { get; set; }

        [Serialize]
        public int MaxSteps { get; set; }

        [Serialize]
        public int Step { get; set; }

        [Serialize("deviceId")]
        public int DeviceID { get; set; }

        [Serialize("userId")]
        public int UserID { get; set; }

        [Serialize]
        public string UserName { get; set; }

        [Serialize]
        public DateTime TimeStamp { get; set; }

        [Serialize]
        public DateTime TimeStampQueued { get; set; }

        [Serialize]
        public DateTime TimeStampDelivered { get; set; }

        [Serialize]
        public Privitix.Message.DeliveryStatus Status { get; set; }

        [Serialize]
        public string UserDisplayName { get; set; }

        [Serialize("commandId")]
        public int CommandID { get; set; }
    }
}
