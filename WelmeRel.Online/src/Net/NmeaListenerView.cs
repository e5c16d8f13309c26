/*
 * Carries the state of one NMEA listener to a view: its identifier, whether it is started, the
 * port and address it serves, its open connection count, description, transport and protocol
 * identifier, the time and outcome of its latest connection test, and its failed logins. Every
 * property is marked for serialization, and ListenerID is serialized under the name listenerId.
 */
using System;
using System.Collections.Generic;
using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Serialization; 
using Privitix.Threading;
using Privitix.Web;
using WelmeRel.Online.Net;
using WelmeRel.Online.UnknownDevice;

namespace WelmeRel.Online.Net
{
    [Serialize]
    public class NmeaListenerView : ViewBag
    {
        [Serialize("listenerId")]
        public int ListenerID { get; set; }
        [Serialize]
        public bool IsStarted { get; set; }
        [Serialize]
        public int ServerPort { get; set; }
        [Serialize]
        public string ServerAddress { get; set; }
        [Serialize]
        public int Connections { get; set; }
        [Serialize]
        public string Description { get; set; }
        [Serialize]
        public string Transport { get; set; }
        [Serialize]
        public string ProtocolID { get; set; }
        [Serialize]
        public DateTime? LastConnectionTestDate { get; set; }
        [Serialize]
        public bool? ConnectionTestSuccess { get; set; }
        [Serialize]
        public List<FailedLoginViewBag> FailedLogins { get; set; }
    }
}
