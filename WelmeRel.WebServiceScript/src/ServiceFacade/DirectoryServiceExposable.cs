/*
 * Exposes directory reads to scripts as the directory object. Each method passes this instance's
 * application ID to a private directory facade or accumulator facade, converts the returned bags
 * into exposable wrappers and, for collections, packs them into a script array with the shared
 * global. getServerTime instead converts the host's clock through the application's time-zone
 * resource.
 */
using System;
using System.Collections.Generic;
using Privitix.Functional.Linq;
using WelmeRel.Online.Scripting;
using Jint;
using Jint.Native;
using WelmeRel.WebServiceScript.ServiceFacade;
using Privitix.Collections;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Scripting.WebServiceScript;
using WelmeRel.Online.Accumulator;
using Privitix.Localization;

namespace WelmeRel.WebServiceScript.ServiceFacade
{
    [TopEditorObject("directory")]
    [EditorDescription("directory api")]
    public class DirectoryServiceExposable : WebServiceScriptExposable
    {
        #region attributes
        private readonly DirectoryScriptFacade m_facade = new DirectoryScriptFacade();
        private readonly AccumulatorScriptFacade m_accFacade = new AccumulatorScriptFacade();
        #endregion

        #region ctor

        public DirectoryServiceExposable(int iApplicationID, IGlobal global) :
            base(iApplicationID, global)
        {
            
        }
        #endregion

        #region methods

        [EditorDescription("Gets user by id", "Gets user by id<br>", new Type[] { typeof(GateUserExposable) })]
        public GateUserExposable getUserByID(int iUserID)
        {
            // The facade takes an array of IDs, so a single-element array is passed and only the
            // first returned user is converted.
            IEnumerable<UserDataBag> usersList = m_facade.GetUsersByID(this.ApplicationID, new int[]{iUserID});
            return this.ToGateUserExposable(usersList.First());
        }

        [EditorDescription("Gets user by IMEI", "Gets user by IMEI<br>", new Type[] { typeof(GateUserExposable) })]
        public GateUserExposable getUserByIMEI(string strIMEI)
        {
            return this.ToGateUserExposable(m_facade.GetUserByIMEI(this.ApplicationID, strIMEI));
        }

        [EditorDescription("Gets users by application id", "Gets users by application id<br>", new Type[] { typeof(GateUserExposable) })]
        public JsArray getUsers()
        {
            // Passes 0 as the view argument; the returned list is converted one-to-one into
            // GateUserExposable items.
            List<UserDataBag> lsitUserDataBags = m_facade.GetLatestUserDataByView(this.ApplicationID, 0);
            IEnumerable<GateUserExposable> gatUsersExposable = lsitUserDataBags.ConvertAll(gub =>this.ToGateUserExposable(gub));

            return this.CreateJsArray(gatUsersExposable, Global);
        }

        [EditorDescription("Get Devices by UserID", "Get Devices by UserID<br>", new Type[] { typeof(DeviceExposable) })]
        public JsArray getDevices(int iUserID)
        {
            List<DeviceBag> listDevices = new List<DeviceBag>();

            // LINQ query
            IEnumerable<UserDataBag> usersList = m_facade.GetUsersByID(this.ApplicationID, new int[] { iUserID });
            // The count check guards First(), so an unknown user ID yields an empty array instead
            // of reaching First() on an empty sequence.
            if (usersList.Count() > 0)
            {
                listDevices.AddRange(usersList.First().Devices);
            }

            // Devices named exactly Email or Cell Phone are dropped by a case-sensitive
            // comparison; for example devices Tracker, Email and email leave Tracker and email.
            listDevices.RemoveAll(p => p.Name == "Email" || p.Name == "Cell Phone");
            // Convert to DeviceExposable
            return this.CreateJsArray(listDevices.ConvertAll<DeviceExposable>(p=>this.ToDeviceExposable(p)), Global);
        }

        [EditorDescription("Get latest records for the specified user id")]
        public JsArray getLatestRecords(int iUserID)
        {
            // LINQ query
            IEnumerable<UserDataBag> usersList = m_facade.GetUsersByID(this.ApplicationID, new int[] { iUserID });

            List<UserDynamicDataPushBag.MessageRecord> listRecords = new List<UserDynamicDataPushBag.MessageRecord>();

            if (usersList.Count() > 0)
            {
                // Only the values of the RecordData pairs are kept, in their enumeration order;
                // the integer keys are discarded.
                foreach (KeyValuePair<int, UserDynamicDataPushBag.MessageRecord> v in usersList.First().RecordData)
                {
                    listRecords.Add(v.Value);
                }
            }

            // Convert to GateMessageRecordExposable 
            List<GateMessageRecordExposable> listGateMessageRecordExposable = new List<GateMessageRecordExposable>();
            foreach (var v in listRecords)
            {
                // Each wrapper gets the record, its own time and the shared global.
                listGateMessageRecordExposable.Add(new GateMessageRecordExposable(v.Record, v.Time, Global));
            }
            return this.CreateJsArray(listGateMessageRecordExposable, Global);
        }

        [EditorDescription("Get latest accumulator values for the specified user id", 
            "Get latest accumulator values for the specified user id. Returns an array of AccumulatorData objects.",
            new Type[] { typeof(AccumulatorDataExposable) })]
        public JsArray getLatestAccumulatorValues(int iUserID)
        {
            // Values come from the accumulator facade, not the directory facade, but are scoped by
            // the same application ID and user ID.
            IEnumerable<AccumulatorData> values = m_accFacade.GetLatestAccumulatorValues(ApplicationID, iUserID);

            List<AccumulatorDataExposable> listExposable = new List<AccumulatorDataExposable>();

            foreach (var v in values)
            {
                listExposable.Add(new AccumulatorDataExposable(v, Global));
            }

            return this.CreateJsArray(listExposable, Global);
        }

        [EditorDescription("Gets the current application time.", "<b>session.directory.getServerTime()</b>\r\n\r\nGets the current application time.\r\n",
            new Type[] { })]
        public JsDate getServerTime()
        {
            // DateTime.Now is the host's local time; the application's time-zone resource converts
            // it, so scripts see the application's clock rather than the server's.
            DateTime dateTime = new TimeZoneManager().GetApplicationResource(ApplicationID).ToLocalTime(DateTime.Now);
            // The result is wrapped as a script Date through the global's Date class, so scripts
            // can use it like a native date.
            return this.Global.DateClass.New(dateTime);
        }
        #endregion
        
        #region events
        #endregion
    }
}
