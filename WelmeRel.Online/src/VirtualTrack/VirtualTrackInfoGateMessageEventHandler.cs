/*
 * Delegate returning GateMessages for a parent user ID between start and end times.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.VirtualTrack
{
    public delegate IEnumerable<WelmeRel.Online.Message.GateMessage> VirtualTrackInfoGateMessageEventHandler(int iParentUserID, DateTime dtStartTime, DateTime dtEndTime);
}
