/*
 * Exposes per-application directory operations for one session: reading live user data, link
 * records and mapped fields, computing view membership changes, importing an application template,
 * test-running a field script and exporting a user search. Each public method first obtains the
 * session for the given application through GetSession, backed by the session ID stored at
 * construction. It then checks application privileges or user-level access before reading from the
 * shared UserDataStore, ViewStore, link caches and readers. Most methods filter out or reject
 * users the session may not access.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.Directory.Security;
using Privitix.Functional.Linq;
using Privitix.Geo;
using Privitix.Link;
using Privitix.Message;
using Privitix.Serialization;
using Privitix.Templating;
using Privitix.Web.Services;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Directory.Security;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.Online.Link;
using WelmeRel.Online.Message;
using WelmeRel.Online.Notification.UserAttribute;
using WelmeRel.Online.Scripting;
using WelmeRel.VehicleTracker;

namespace WelmeRel.Online.Services.Directory
{
    using AuthorizationException = Privitix.Directory.Security.AuthorizationException;
    public class DirectoryFacade : ServiceFacadeBase
    {
        /// <summary>
        /// Session ID given at construction and handed to the base class through GetSessionID.
        /// </summary>
        private readonly long m_lSessionID;

        public DirectoryFacade(long lSessionID) { m_lSessionID = lSessionID; }

        /// <summary>
        /// Because this is an iterator method, GetSession and the privilege assert run only when
        /// the caller starts enumerating, not when the method is called. An empty userIDs array
        /// yields nothing; otherwise each stored user of the application whose ID is listed and who
        /// passes the user-level check is returned in store order.
        /// </summary>
        public IEnumerable<UserDataBag> GetUsersByID(int iApplicationID, int[] userIDs)
        {
            var session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_ReadUsers");

            foreach (var databag in UserDataStore.GetInstance().GetByApplication(iApplicationID))
                if (userIDs.Length > 0 && Array.FindIndex(userIDs, x => x == (int)databag.ID) >= 0
                    && session.CheckUserLevelAccess((int)databag.ID))
                    yield return databag;
        }

        /// <summary>
        /// Returns the first user of the application with a device whose IMEI equals strIMEI, or
        /// null when none matches. Unlike GetUsersByID, a match the session may not access raises
        /// an error from AssertUserLevelAccess instead of being skipped.
        /// </summary>
        public UserDataBag GetUserByIMEI(int iApplicationID, string strIMEI)
        {
            var session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_ReadUsers");

            var users = UserDataStore
                                .GetInstance()
                                .GetByApplication(iApplicationID)
                                .Where(user => user.Devices.Find(x => x.IMEI == strIMEI).ID > 0);

            if (users.Count() > 0)
            {
                var user = users.First();

                session.AssertUserLevelAccess((int)user.ID);

                return user;
            }
            return null;
        }

        public List<UserDataBag> GetLatestUserDataByView(int iAppID, int iViewID)
        {
            var session = GetSession(iAppID);
            var reader = UserDataStore.GetInstance();

            // Users the session may not access are removed before the view filter runs, so the
            // view only narrows an already permitted list.
            var lstUserData = session
                .FilterUserLevelDataAccess(reader
                    .GetByApplication(iAppID)
                    .ToList(), x => (int)x.ID)
                .ToList();

            if (iViewID > 0)
            {
                var viewFilter = ViewStore
                      .GetSingleton().GetFilter(iAppID, iViewID);

                // An unknown view lists nobody, as GetViewChanges and the view's pushes do.
                if (viewFilter == null)
                    return new List<UserDataBag>();

                // A user with a track point is tested using its UTC time and device activity; a
                // user without one is tested by ID alone.
                lstUserData.RemoveAll(p =>
                {
                    if (p.TrackPoint != null)
                        return !viewFilter.IsInView((int)p.ID, p.TrackPoint.UTC, p.DeviceActivity);
                    else
                        return !viewFilter.IsInView((int)p.ID);
                });
            }

            return lstUserData;
        }

        /// <summary>
        /// Builds one display string per accessible user and link namespace, keyed as
        /// result[userID][namespace message field ID]. A user who fails the user-level check gets
        /// no entry at all.
        /// </summary>
        public Dictionary<int, Dictionary<int, string>> GetLinkRecords(int iAppID, IEnumerable<int> lstUserIDs)
        {
            var session = GetSession(iAppID);

            session.AssertApplicationPrivileges("_ViewLinks");

            var userIDs = lstUserIDs.ToList();

            var tz = session.Locale.TimeZone;

            var lstRet = new Dictionary<int, Dictionary<int, string>>();

            foreach (var linkNs in LinkNamespaceCache.GetCache().GetByApplication(iAppID))
            {
                foreach (var userID in userIDs)
                {
                    if (!session.CheckUserLevelAccess(userID))
                        continue;

                    var reader = new LinkRecordReader();
                    var linkedRecords = new List<LinkRecord>(reader.GetActiveLinkRecordsAtTimestamp(
                                        linkNs.ID, userID, DateTime.UtcNow, false, linkNs.AutoLogout, tz));
                    // Friendly names of the links active now are joined by single spaces, so links
                    // "A" and "B" give "A B".
                    var fieldValue = "";
                    linkedRecords.ForEach(
                    x =>
                    {
                        if (!string.IsNullOrEmpty(fieldValue))
                            fieldValue += " ";
                        fieldValue += x.LinkFriendlyName;
                    });

                    var ugrRecord = reader
                                   .GetContainerAtTimestamp(linkNs.ID,
                                                          userID,
                                                          LinkableTypeManager.GetLinkableType(new GateUser()),
                                                          DateTime.UtcNow,
                                                          linkNs.AutoLogout,
                                                          tz);
                    // When a user container is linked at this moment, its username is put in
                    // front: with container user "bob" the example becomes "[@bob] A B", or just
                    // "[@bob]" when no links are active.
                    if (ugrRecord.ID > 0)
                    {
                        fieldValue = "[@" + ugrRecord.UserName + "]" + ((fieldValue != "") ? " " : "") + fieldValue;
                    }

                    if (!lstRet.TryGetValue(userID, out var dic))
                    {
                        dic = new Dictionary<int, string>();

                        lstRet[userID] = dic;
                    }

                    dic.Add(linkNs.MessageField.ID, fieldValue);
                }
            }

            return lstRet;
        }

        /// <summary>
        /// Collects the message fields the session may see in the device mapper. Mapped fields each
        /// pass a "_ReadMessageFields" check, every field returned by
        /// AccumulatorTypeReader.GetByApplication(iAppID, true) is added without a per-field check,
        /// and link namespace fields are added only with "_ViewLinks". The list keeps that order
        /// and is not deduplicated.
        /// </summary>
        public List<MessageField> GetMappedFields(int iAppID)
        {
            var session = GetSession(iAppID);

            DeviceMapperAuthorize authorize = new DeviceMapperAuthorize(false);

            if (!authorize.Authorize(session))
                throw new AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            var lstRet = new List<MessageField>();

            var reader = new MessageFieldReader();

            foreach (var mf in reader
                                  .GetMapped(iAppID, null)
                                  .ToList())
                if (session.CheckApplicationPrivilege("_ReadMessageFields", mf.ID))
                    lstRet.Add(mf);

            var accReader = new AccumulatorTypeReader();

            foreach (var acc in accReader
                             .GetByApplication(iAppID, true))
                lstRet.Add(acc.MessageField);

            if (session.CheckApplicationPrivilege("_ViewLinks"))
            {
                var linkFields = LinkNamespaceCache.GetCache().GetByApplication(iAppID)
                            .ConvertAll(p => p.MessageField);

                lstRet.AddRange(linkFields);
            }

            return lstRet;
        }

        /// <summary>
        /// Compares the caller's current view list (userIDs) with present view membership. A listed
        /// user now outside the view goes to Leave; an unlisted user now inside goes to Enter, but
        /// only if the session has user-level access to them. Users whose membership is unchanged
        /// are left out.
        /// </summary>
        public ViewChange GetViewChanges(int iApplicationID, int[] userIDs, int iViewID)
        {
            var session = GetSession(iApplicationID);

            var viewChange = new ViewChange { Enter = new List<UserDataBag>(), Leave = new List<int>() };
            // A view ID of zero or less uses NOPViewFilter; an ID with no stored filter returns
            // both lists empty.
            var viewFilter = iViewID > 0
                ? ViewStore.GetSingleton().GetFilter(iApplicationID, iViewID)
                : new NOPViewFilter();

            if (viewFilter == null)
                return viewChange;

            var reader = UserDataStore.GetInstance();

            foreach (var databag in reader
                                        .GetByApplication(iApplicationID))
            {
                int userID = (int)databag.ID;

                var isInView = databag.TrackPoint != null
                                    ? viewFilter.IsInView(userID, databag.TrackPoint.UTC, databag.DeviceActivity)
                                    : viewFilter.IsInView(userID);

                // For example, userIDs {3} with user 3 now outside the view and user 5 inside
                // gives Leave {3} and Enter [user 5].
                var wasInView = userIDs.Contains(userID);

                if (wasInView && !isInView)
                    viewChange.Leave.Add(userID);

                else if (!wasInView && isInView)
                {
                    if (session.CheckUserLevelAccess(userID))
                        viewChange.Enter.Add(databag);
                }
            }

            return viewChange;
        }

        public List<UserAttributeColumn> GetColumnsByApplication(int iApplicationID)
        {
            // The returned session is not used; the call still runs GetSession before the columns
            // are read.
            GetSession(iApplicationID);

            var columnsReader = new UserAttributeNotifierReader();

            return columnsReader
                          .GetColumnsByApplication(iApplicationID)
                          .ToList();
        }

        /// <summary>
        /// Updates the application's template from an XML string after a "_ImportTemplate"
        /// privilege check and a check on the document's shape.
        /// </summary>
        public void ImportTemplate(int iApplicationID, string strTemplate)
        {
            var session = GetSession(iApplicationID);

            session.AssertApplicationPrivileges("_ImportTemplate");

            var doc = new XmlDocument();
            // With no resolver set, the document does not fetch external DTDs or entities
            // referenced in the uploaded XML.
            doc.XmlResolver = null;

            doc.LoadXml(strTemplate);

            var valid = false;

            // The first child of the document's last node must carry a type attribute equal to the
            // Application template type. A missing node or attribute throws here and is treated
            // the same as a wrong type.
            try
            {
                valid = doc.LastChild.FirstChild.Attributes["type"].Value == TemplateType.Application.ToString();
            }
            catch
            {
                // ignore
            }

            if (!valid)
            {
                throw new Exception("Cannot import from this file.");
            }

            var tm = new TemplateManager();

            var tb = tm.GetTemplateByObject(iApplicationID, typeof(VehicleTrackerApplication).FullName);

            // The importer reads from a stream, so the text is written into memory, flushed so the
            // bytes reach the stream, and rewound to position 0 so the import starts at the
            // beginning.
            using (var stream = new MemoryStream())
            {
                var writer = new StreamWriter(stream);

                writer.Write(strTemplate);

                writer.Flush();

                stream.Position = 0;

                var ti = new TemplateImporter(TemplateMode.Update);

                // Runs in Update mode against the template GUID found for the application's
                // VehicleTrackerApplication object.
                ti.Import(stream, tb.TemplateGuid, Guid.Empty);
            }
        }

        /// <summary>
        /// Test-runs a field script against given parameter values and returns a serialized
        /// FieldScriptRunResult. Failed checks (rights, no output selected, unknown or inaccessible
        /// user, repeated parameter IDs, empty or overlong script, output field not found) throw.
        /// Errors raised during the script run itself are caught and returned inside the result.
        /// </summary>
        public SerializationWrapper RunFieldScript(int iApplicationID, string strScript, int iOutFieldId, int[] arrParameterFieldIds, string[] arrParameterValues, string strTrackPoint, string strUsername)
        {
            var session = GetSession(iApplicationID);

            DeviceMapperAuthorize authorize = new DeviceMapperAuthorize(true);

            if (!authorize.Authorize(session) || !session.CheckApplicationPrivilege("_EditDeviceMapperScript"))
                throw new AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            if (iOutFieldId == -1)
            {
                var ex = "Output is not selected.";
                throw new DirectoryException(ex, ex);
            }

            GateUser user = null;

            // With no username, the script runs with a GateUser that was never loaded.
            user = new GateUser();

            if (!string.IsNullOrEmpty(strUsername))
            {
                user.LoadByUsername(strUsername);

                // A user outside the application and a user the session may not access both
                // produce the same not-found exception.
                if (!session.Application.IsInApplication(user.ID))
                {
                    throw new UserNotFoundException("The user was not found.");
                }

                if (!session.CheckUserLevelAccess(user.ID))
                {
                    throw new UserNotFoundException("The user was not found.");
                }
            }

            var lstOutputIds = new List<int>();

            // Each ID in arrParameterFieldIds may appear only once; {4, 7, 4} throws on the second
            // 4.
            foreach (var i in arrParameterFieldIds)
                if (lstOutputIds.Contains(i))
                {
                    var errMsg = "Same output field cannot be used multiple times.";
                    throw new DirectoryException(errMsg, errMsg);
                }
                else
                    lstOutputIds.Add(i);

            if (strScript == null || strScript.Trim() == "")
            {
                var ex = "Script cannot be empty.";
                throw new DirectoryException(ex, ex);
            }

            // The limit comes from the site setting "FieldScriptMaxLength", with 1500 as the
            // default value; under that default, a 1501-character script is rejected.
            var scriptMaxLength = (int)SettingsManager.GetSiteSettings().GetValue("FieldScriptMaxLength",
                                                       typeof(SiteSettings).FullName,
                                                       typeof(int),
                                                       1500);

            if (strScript.Length > scriptMaxLength)
            {
                var ex = "Script is too long. Character limit: " + scriptMaxLength.ToString();

                throw new DirectoryException(ex, ex);
            }

            var reader = MessageFieldReader.GetReader();

            var input = new List<GateMessageRecord>();

            // arrParameterValues is read by the same index as arrParameterFieldIds, and field IDs
            // the reader cannot find are skipped. Boolean fields parse with bool.Parse and Double
            // fields with the session culture, so "1,5" under a comma-decimal culture is one and a
            // half. Every other type is passed as the raw string.
            for (var i = 0; i < arrParameterFieldIds.Length; i++)
            {
                var fc = reader.FindMessageField(arrParameterFieldIds[i]);

                if (fc.HasValue)
                {
                    GateMessageRecord SetData = null;

                    if (fc.Value.FieldType.FullName == "System.Boolean")
                        SetData = GateMessageRecord.NewRecord(fc.Value, bool.Parse(arrParameterValues[i]));
                    else if (fc.Value.FieldType.FullName == "System.Double")
                        SetData = GateMessageRecord.NewRecord(fc.Value, double.Parse(arrParameterValues[i], session.Locale.CultureInfo));
                    else
                        SetData = GateMessageRecord.NewRecord(fc.Value, arrParameterValues[i]);

                    input.Add(SetData);
                }
            }

            var dm = new DeviceDefinitionMapper();

            var outputField = reader.FindMessageField(iOutFieldId);

            if (outputField.HasValue)
            {
                var output = dm.NewScript(outputField.Value, strScript);

                var outputs = new List<MessageFieldDictionaryScript>();

                outputs.Add(output);

                // Without track point JSON, the script sees a TrackPoint with default position and
                // velocity at the current UTC time.
                var tp = strTrackPoint != null && strTrackPoint.Length > 0
                                ? ScriptHelper.ParseTrackPointJson(strTrackPoint)
                                : new TrackPoint(new Position(), new Velocity(), DateTime.UtcNow);

                var logger = new EditorScriptLogger();
                try
                {
                    var fe = new FieldScriptEvaluator();

                    fe.SetScriptLogger(logger);

                    var lstReturn = fe.TestRun(input, outputs, tp, user.ID);

                    // An empty result list is reported with the flag true and no values. Otherwise
                    // only the first record's data is converted to a string with culture 1033 (US
                    // English), so numbers use a dot as the decimal separator whatever the session
                    // locale.
                    if (lstReturn.Count == 0)
                    {
                        return new FieldScriptRunResult(logger, true, new string[0]).Serialize();
                    }
                    else
                    {
                        var ensure = (string)Convert.ChangeType(lstReturn[0].RecordData.Data,
                                              typeof(string),
                                              new CultureInfo(1033));

                        return new FieldScriptRunResult(logger, false, new[] { ensure }).Serialize();
                    }
                }
                catch (Exception e)
                {
                    // The same logger goes into every result, so messages logged before a failure
                    // are still returned.
                    return new FieldScriptRunResult(logger, e).Serialize();
                }
            }
            else
            {
                var ex = "Output not found.";
                throw new DirectoryException(ex, ex);
            }
        }

        /// <summary>
        /// Requires "_SiteAdminUILogin". appId is used only to obtain and check the session and is
        /// not passed to the manager.
        /// </summary>
        public IEnumerable<UserSearchBag> GetUserSearchBag(int appId)
        {
            var session = GetSession(appId);

            session.AssertApplicationPrivileges("_SiteAdminUILogin");

            var manager = new UserSearchManager();

            return manager
                    .GetUserSearchBag();
        }

        /// <summary>
        /// Writes the rows in csvArr to stream through UserSearchManager and returns a suggested
        /// file name "users_&lt;date&gt;.csv". The date is the server's current local time
        /// formatted with the session locale's SHORT_DATE pattern.
        /// </summary>
        public string ExportUserSearch(int appId, Stream stream, string[][] csvArr)
        {
            var session = GetSession(appId);

            session.AssertApplicationPrivileges("_SiteAdminUILogin");

            var manager = new UserSearchManager();

            var date = session.Locale.LocalizeDateTime("SHORT_DATE", DateTime.Now);

            manager.ExportUserSearch(appId, stream, csvArr);

            return string.Format("{0}_{1}.{2}", "users", date, "csv");
        }

        #region get and set

        /// <summary>
        /// Narrows the stored long session ID to int for the base class.
        /// </summary>
        protected override int GetSessionID
        {
            get { return (int)m_lSessionID; }
        }

        #endregion
    }
}
