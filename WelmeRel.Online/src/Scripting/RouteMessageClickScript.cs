/*
 * Defines a click script with no publisher types and no operations, so it is not bound to any
 * signal here, and AuthorizeRun allows every run. The test helpers return a user loaded by
 * username and turn argument pairs into message records. Update saves the script, then asks the
 * server to disconnect devices of users in roles that enable the '_DeviceLogin' privilege.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Directory;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using Privitix.Message;
using Privitix.ObjectEvent;
using Privitix.Scripting;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Net;
using Privitix.Nmea.Command;
using NLog;
using Privitix.Directory.Security;
using Privitix.Reflection;

namespace WelmeRel.Online.Scripting
{
    [Loadable(
        Description = "RouteMessage click script")]
    public class RouteMessageClickScript : ClickScript, IAppScriptContainerWithoutSharedState
    {
        public override string Kind
        {
            get
            {
                return "RouteMessage";
            }
        }

        public override Type[] PublisherTypes
        {
            get
            {
                return new Type[0];
            }
        }

        public override string[] Operations
        {
            get
            {
                return new string[0];
            }
        }

        public override void AuthorizeRun(Privitix.Directory.Session session, object oPublisher, string strOperation, object arg)
        {
        }

        public override object GetTestPublisher(string strPublisherName)
        {
            GateUser testUser = new GateUser();
            testUser.LoadByUsername(strPublisherName);

            return testUser;
        }

        /// <summary>
        /// arrArgs holds pairs of field ID and value text, so its length must be even. Boolean and
        /// double fields parse their text, doubles with the invariant culture, so "3.5" reads as
        /// 3.5 everywhere; every other type keeps the raw text. Pairs whose field ID is not found
        /// are skipped.
        /// </summary>
        public override object GetTestArgs(string[] arrArgs)
        {
            List<GateMessageRecord> records = new List<GateMessageRecord>();
            for (int i = 0; i < arrArgs.Length; i += 2)
            {
                string strFieldType = arrArgs[i];
                string strText = arrArgs[i + 1];

                MessageField? field = MessageFieldReader.GetReader().FindMessageField(Int32.Parse(strFieldType));

                if (field != null)
                {
                    GateMessageRecord record = null;

                    if (field.Value.FieldType.FullName == "System.Boolean")
                    {
                        record = GateMessageRecord.NewRecord(field.Value, Boolean.Parse(strText));
                    }
                    else if (field.Value.FieldType.FullName == "System.Double")
                    {
                        record = GateMessageRecord.NewRecord(field.Value, Double.Parse(strText, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        record = GateMessageRecord.NewRecord(field.Value, strText);
                    }

                    records.Add(record);
                }
            }

            return records;
        }

        public override void Update()
        {
            // The base save runs first, so the new script is stored before any device is
            // disconnected.
            base.Update();

            // Disconnect devices of users of this application with the '_DeviceLogin' privilege
            RoleManager roleManager = _getRoleManager(this.ApplicationID);
            Privilege priv = roleManager.GetPrivilegeByName("_DeviceLogin");
            List<int> arrRoleIds = new List<int>();
            foreach (RoleTag tag in RoleTagStore.GetInstance().Get(ApplicationID))
            {
                // Only roles with the Normal tag kind that enable the privilege are collected.
                if (tag.Kind == RoleTagKind.Normal)
                {
                    if (roleManager.IsPrivilegeEnabledInRole(tag, priv))
                    {
                        arrRoleIds.Add(tag.ID);
                    }
                }
            }

            try
            {
                // No command is sent when no role qualifies.
                if (arrRoleIds.Count > 0)
                {
                    DisconnectDeviceCmdBuilder equipCmd
                        = new DisconnectDeviceCmdBuilder(
                            arrRoleIds.ToArray(),
                            DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.RoleIDs);

                    WelmeRelClientDirect.Execute(equipCmd);
                }
            }
            catch (System.Net.Sockets.SocketException exSocket)
            {
                _nlog.ErrorException(exSocket.GetType().FullName, exSocket);
                _nlog.Error("User device could not be disconnected.");
            }
        }

        /// <summary>
        /// Builds a fresh RoleManager for the application on each call.
        /// </summary>
        private static RoleManager _getRoleManager(int appId)
        {

            return new RoleManager(appId, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
        }

        private static Logger _nlog = LogManager.GetCurrentClassLogger();
    }
}
