/*
 * Runs queued outgoing commands when a queue processes pending items. ProcessPending takes the
 * OutgoingCmd stored in a CmdQueueItem and loads its target device. It initialises the command
 * from the item and then with that device, and sets the session's application ID. It then runs
 * PendingCommit and writes the command's progress back to the item.
 */
using System;
using System.Collections.Generic;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.DAO;
using WelmeRel.Online.Net;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using Privitix.Directory;


namespace WelmeRel.Online
{
    public class ScheduledCmdSender : IQueueSender
    {
        public bool Send(Queue queue, QueueItem item)
        {
            throw new NotImplementedException();
        }

        public bool ProcessPending(Queue queue, QueueItem item, object oArgument)
        {
            CmdQueueItem qi = item as CmdQueueItem;
            // An item that is not a CmdQueueItem and an item without an OutgoingCmd both end at
            // the NotFoundException below.
            OutgoingCmd cmd = qi?.GateCmd as OutgoingCmd;
            bool bOk = false;

            if (cmd != null)
            {
                WelmeRel.Online.Directory.Device device = new WelmeRel.Online.Directory.Device();
                device.LoadByID(qi.ClientDeviceID);            

                cmd.Init(qi);
                cmd.Init(null, null, null, null, device);
                Session.CurrentSession.ApplicationID = qi.ApplicationID; //NOTE: This is the application that originally started the command 
                bOk = cmd.PendingCommit(oArgument, qi.CustomState);
                qi.UpdateProgress(cmd.StepCurrent, cmd.StepMax, cmd.StepDesc, cmd.CustomState);
            }
            else
                throw new NotFoundException("Command has been deleted!");

            return bOk;
        }

        public bool IsOnline(Queue queue)
        {           
            // The queue is reported as online in every case.
            return true;
        }

      
    }
}
