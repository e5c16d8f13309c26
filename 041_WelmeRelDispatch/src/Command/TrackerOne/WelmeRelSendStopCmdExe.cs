using System;
using Privitix.Reflection;
using Privitix.Message;

using Privitix.Nmea;
using Privitix.Gate;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Protocol;
using Privitix.Protocol.Moxa.SocketHandlers;

using WelmeRel.Dispatch;
using WelmeRel.Dispatch.DAO;

using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Incoming;
using WelmeRel.Online.Command.Reporting;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Command.Outgoing.Messages;
using WelmeRel.Online.Command.Outgoing.SMS;
using WelmeRel.Online.Command.Outgoing.Speak;
using WelmeRel.Online.Command.Outgoing.Email;

using WelmeRel.Online;
using WelmeRel.Online.Device;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Handlers;
using WelmeRel.Online.Licensing;
using WelmeRel.Online.Message;
using WelmeRel.Online.Reporting;
using WelmeRel.Online.Reporting.MSSQL;
using WelmeRel.Online.Util;
using WelmeRel.Reporting.v3;
using System.ComponentModel;
using System.Net.Sockets;
using Privitix.Communication;
using WelmeRel.Online.Directory.Forms.Controls;
using System.Xml.Serialization;

using WelmeRel.Dispatch.Gui;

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
                return "WelmeRel";
            }
        }

        /// <summary>
        /// Always throws; the message says this command is to be used through a template command
        /// alias.
        /// </summary>
        public override void Commit()
        {
            throw new NotImplementedException("Use Template Command as Alias");
        }
    }
}
