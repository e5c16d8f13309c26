/*
 * Supplies the WelmeRel namespace to the shared _SendStop behaviour of SendStopCmdExe. Like the
 * Plain variant, it throws from Commit.
 */
using System;
using Privitix.Reflection;
using Privitix.Message;

using Privitix.Nmea;
using Privitix.DAO;
using Privitix.Geo;

using WelmeRel.Dispatch;
using WelmeRel.Dispatch.DAO;

using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;

using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Message;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3;
using System.ComponentModel;
using System.Net.Sockets;
using System.Xml.Serialization;


namespace WelmeRel.Dispatch.Command.TrackerOne
{
    /// <summary>
    /// Installable _SendStop for the "WelmeRel" namespace, despite the TrackerOne folder and
    /// description.
    /// </summary>
    [Loadable(Installable=true,
        Description="_SendStop for TrackerOne devices.")]
	public class WelmeRelSendStopCmdExe : WelmeRel.Dispatch.Command.SendStopCmdExe
    {
        public override string Namespace
        {
            get
            {
                // This is the same namespace that JobStatusCmdExe reports for the incoming
                // _JobStatus command.
                return "WelmeRel";
            }
        }

        public override void Commit()
        {
            // Any direct call to Commit fails with NotImplementedException.
            throw new NotImplementedException("Use Template Command as Alias");
        }
    }
}
