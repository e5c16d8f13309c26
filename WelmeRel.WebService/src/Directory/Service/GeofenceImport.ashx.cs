/*
 * Handles an HTTP upload of a KML file and imports its polygons as geofences for the caller's
 * application. The request is first checked for size, then authenticated from the appId and
 * sessionId parameters and checked for geofence upload rights. After that the file is parsed and
 * its geofences are grouped by name. Each one is saved in its own transaction, and existing
 * geofences are updated through custom-ID import references. The saved geofences are then attached
 * to tags, and a JSON summary is written back. A static lock lets only one import run at a time in
 * the process, and all database work happens between a DAO round-trip start and its matching end.
 */
namespace WelmeRel.Directory.Service
{
    using Privitix.DAO;
    using Privitix.Directory;
    using Privitix.Serialization;
    using Privitix.Threading;
    using WelmeRel.Directory;
    using WelmeRel.Import;
    using WelmeRel.Online.Directory;
    using WelmeRel.Online.Geofence;
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Configuration;
    using System.Xml;

    /// <summary>
    /// ASP.NET creates a fresh instance for each request because IsReusable returns false, so the
    /// logger field is per request and only the static lock is shared.
    /// </summary>
    public class GeofenceImport : IHttpHandler
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This is the process-wide lock taken with a zero timeout in ProcessRequest, so a second
        /// upload arriving during an import fails at once instead of waiting.
        /// </summary>
        static object ms_Pending = new Object();

        /// <summary>
        /// This is the single reply shape for every outcome; fields left unset stay null in the
        /// serialized output.
        /// </summary>
        [Serialize]
        public struct JsonResponse
        {
            [Serialize]
            public string Message;

            [Serialize]
            public string Detail;

            [Serialize]
            public string[] Rejected;

            /// <summary>
            /// Lets a JsonResponse be passed straight to Response.Write, which writes its JSON
            /// text.
            /// </summary>
            public static implicit operator string(JsonResponse self)
            {
                return Json.ToJson(self);
            }
        }

        /// <summary>
        /// Authenticates the session and then checks rights in order: geofence authorization first,
        /// then the optional named application privileges. It throws on any failure and returns the
        /// session, whose ApplicationID scopes the whole import.
        /// </summary>
        public static Privitix.Directory.Session AuthorizeUpload(HttpContext context, params string[] privileges)
        {
            string sApplicationID = context.Request["appId"];
            string sSessionID = context.Request["sessionId"];
            // Convert.ToInt32 gives 0 for a missing appId and throws FormatException for
            // non-numeric text, which ProcessRequest reports as UNKNOWN_ERROR.
            int applicationID = Convert.ToInt32(sApplicationID);
            int sessionID = DAOBase.DecryptID(sSessionID);
            AuthenticationManager mgr = new AuthenticationManager();
            // validate session id
            mgr.Authenticate(sessionID,
                HttpContext.Current == null ? string.Empty : HttpContext.Current.Request.UserHostAddress,
                applicationID);
            // The current session is read only after Authenticate has run, and it is the session
            // whose rights are checked below.
            Privitix.Directory.Session session = Privitix.Directory.Session.CurrentSession;

            // check geofence upload privileges as well
            Online.Geofence.Security.GeofenceAuthorize auth = new Online.Geofence.Security.GeofenceAuthorize(true);
            if (!auth.Authorize(session))
            {
                throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            // Privileges are asserted only when some are passed; ProcessRequest passes
            // "_ImportGeofence".
            if (privileges.Length > 0)
            {
                session.AssertApplicationPrivileges(privileges);
            }
            return session;
        }

        /// <summary>
        /// Finds tags with this name in the application and merges the given geofence IDs into each
        /// of them. If none exist, it creates one tag holding those IDs. Description and the two
        /// flags are used only when creating. It returns the found tags or the single new one, and
        /// callers wrap it in an AutoTransaction.
        /// </summary>
        public static IList<GeofenceTag> CreateOrUpdateTag(int iApplicationID, string strTagName, string strDescription, bool bAlwaysVisible, bool bUseInGeocoding, IEnumerable<int> lstGeofenceIDs)
        {
            GeofenceTagReader gTagReader = new GeofenceTagReader();
            IEnumerable<GeofenceTag> enumGeofenceTag = gTagReader.GetByApplicationAndName(iApplicationID, strTagName);
            List<GeofenceTag> lstGeofenceTags = new List<GeofenceTag>(enumGeofenceTag);
            if (lstGeofenceTags.Count > 0)
            {
                // tags found
                foreach (GeofenceTag gTag in lstGeofenceTags)
                {
                    GeofenceTagWriter gTagWriter = new GeofenceTagWriter();
                    // Each match is reloaded through a writer by ID so its geofence list can be
                    // changed and saved.
                    gTagWriter.LoadByID(gTag.ID);

                    foreach (int iGeofenceID in lstGeofenceIDs)
                    {
                        // Skipping known IDs keeps the list free of duplicates, e.g. a tag holding
                        // {4, 7} given {7, 9} ends with {4, 7, 9}.
                        if (!gTagWriter.GeofencesIDs.Contains(iGeofenceID))
                        {
                            gTagWriter.GeofencesIDs.Add(iGeofenceID);
                        }
                    }
                    gTagWriter.Update();
                }
            }
            else
            {
                // tag does not exists create the new tag
                lstGeofenceTags.Add(GeofenceFacade._AddTag(strTagName, strDescription, iApplicationID, bAlwaysVisible, bUseInGeocoding, string.Empty, lstGeofenceIDs));
            }
            return lstGeofenceTags;
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // A zero timeout means a held lock raises LockTimeoutException right away, which
                // the outer catch turns into the "multiple uploads" reply.
                using (TimedLock timedLock = TimedLock.Lock(ms_Pending, 0, "GeofenceImport.ProcessRequest"))
                {
                    context.Response.ContentType = "text/html; charset=UTF-8";

                    HttpRuntimeSection section = context.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
                    // MaxRequestLength is in kilobytes; 100 KB is held back and the rest converted
                    // to bytes. With 4096 KB this gives 3996 * 1024 = 4,091,904 bytes, and the
                    // message below shows Math.Round(3.996, 1), which prints 4 MB.
                    int requestLengthMax = (section.MaxRequestLength-100) * 1024;

                    // ContentLength covers the whole request body, so multipart framing counts
                    // toward the limit along with the file.
                    if (context.Request.ContentLength > requestLengthMax)
                    {
                        JsonResponse jsonResponse = new JsonResponse();
                        jsonResponse.Message = "ERROR: File size too large. Maximum allowed size is: " + Math.Round(requestLengthMax / 1024000d, 1) + " MB";
                        context.Response.Write(jsonResponse);
                        // Each early exit writes its JSON, completes the request and returns, so
                        // no later step runs.
                        context.ApplicationInstance.CompleteRequest();
                        return;
                    }

                    // -1 is only a placeholder; it is always replaced by the session's
                    // ApplicationID or the method returns.
                    int iApplicationID = -1;
                    try
                    {
                        Privitix.Directory.Session s = AuthorizeUpload(context, "_ImportGeofence");
                        iApplicationID = s.ApplicationID;
                    }
                    catch (AuthenticationException ex)
                    {
                        JsonResponse jsonResponse = new JsonResponse();
                        // Concatenating the exception uses its ToString, so the reply carries the
                        // type and stack trace, not just the message.
                        jsonResponse.Message = "ERROR: " + ex;
                        context.Response.Write(jsonResponse);
                        context.ApplicationInstance.CompleteRequest();
                        return;
                    }
                    catch (Privitix.Directory.Security.AuthorizationException ex)
                    {
                        JsonResponse jsonResponse = new JsonResponse();
                        jsonResponse.Message = "ERROR: " + ex;
                        context.Response.Write(jsonResponse);
                        context.ApplicationInstance.CompleteRequest();
                        return;
                    }
                    catch (Exception ex)
                    {
                        JsonResponse jsonResponse = new JsonResponse();
                        jsonResponse.Message = "UNKNOWN_ERROR: " + ex;
                        context.Response.Write(jsonResponse);
                        context.ApplicationInstance.CompleteRequest();
                        return;
                    }

                    // Only Files[0] is read below; any further uploaded files are ignored.
                    if (context.Request.Files.Count == 0)
                    {
                        JsonResponse jsonResponse = new JsonResponse();
                        jsonResponse.Message = "ERROR: No file found.";
                        context.Response.Write(jsonResponse);
                        context.ApplicationInstance.CompleteRequest();
                        return;
                    }

                    // This is an optional shared tag name; when it is empty, no tag of this kind
                    // is made.
                    string tagName = context.Request["tagName"];

                    // create document name tag (can not have parameter equal to tagName!)
                    bool createGlobalDocumentNameTag = true;
                    try
                    {
                        string sCreateDocTag = context.Request["createGlobalDocumentNameTag"];
                        // Convert.ToBoolean returns false for a missing (null) parameter, so
                        // omitting it turns the flag off; only unparseable text throws and keeps
                        // the true default.
                        createGlobalDocumentNameTag = Convert.ToBoolean(sCreateDocTag);
                    }
                    catch (Exception ex)
                    {
                        m_nlog.WarnException("Failed to get boolean create doc tag request parameter, default to true", ex);
                    }

                    // create individual tag for each imported polygons (same name as document tag above)
                    bool createTagPerPolygon = true;
                    try
                    {
                        string sCreateTagPerPolygon = context.Request["createTagPerPolygon"];
                        // Same parsing as above: absent means false, and bad text keeps true.
                        createTagPerPolygon = Convert.ToBoolean(sCreateTagPerPolygon);
                    }
                    catch (Exception ex)
                    {
                        m_nlog.WarnException("Failed to get boolean create tags request parameter, default to true", ex);
                    }

                    // always visible
                    bool createAlwaysVisible = false;

                    // create use in geocoding
                    bool createUseInGeocoding = true;
                    try
                    {
                        string sCreateUseInGeocoding = context.Request["useInGeocoding"];
                        // Same parsing again, for the flag passed to every tag created by this
                        // import.
                        createUseInGeocoding = Convert.ToBoolean(sCreateUseInGeocoding);
                    }
                    catch (Exception ex)
                    {
                        m_nlog.WarnException("Failed to get boolean useInGeocoding request parameter, default to true", ex);
                    }

                    HttpPostedFile file = context.Request.Files[0];
                    string filename = file.FileName;

                    m_nlog.Info("Importing polygon geofences from KML file:", filename);

                    // One reader and one writer serve every geofence; they map a custom ID to a
                    // stored geofence ID so re-imports update rather than duplicate.
                    ImportRefReader importReader = new ImportRefReader();
                    ImportRefWriter importWriter = new ImportRefWriter();

                    WelmeRel.Online.Geofence.KmlParser.KmlDocument document;

                    // The round trip is closed in the finally below, which also runs when the
                    // parse-error branches return early.
                    DAOFactory.StartRoundTrip(DAOFactory.PoolID.Default);
                    try
                    {
                        try
                        {
                            // parse kml file
                            try
                            {

                                KmlParser kmlParser = new KmlParser();

                                // note KmlParser must be instantiated outside .InputStream since the getter does some magic that the parser needs to be initialized for
                                document = kmlParser.Parse(file.InputStream);
                            }
                            catch (XmlException ex)
                            {
                                JsonResponse jsonResponse = new JsonResponse();
                                jsonResponse.Message = "ERROR - Invalid KML(XML) file: " + ex.Message;
                                context.Response.Write(jsonResponse);
                                context.ApplicationInstance.CompleteRequest();
                                return;
                            }
                            catch (Exception ex)
                            {
                                JsonResponse jsonResponse = new JsonResponse();
                                jsonResponse.Message = "ERROR: " + ex.Message;
                                context.Response.Write(jsonResponse);
                                context.ApplicationInstance.CompleteRequest();
                                return;
                            }

                            // count geofence names, since we add #id to the name if the import file contains multiple geometries with the same name
                            Dictionary<string, IList<GeofenceBag>> dictDupes = new Dictionary<string, IList<GeofenceBag>>();
                            foreach (GeofenceBag bag in document.Geofences)
                            {
                                IList<GeofenceBag> lstBag;
                                if (!dictDupes.TryGetValue(bag.Name, out lstBag))
                                {
                                    lstBag = new List<GeofenceBag>();
                                    lstBag.Add(bag);
                                    dictDupes.Add(bag.Name, lstBag);
                                }
                                else
                                {
                                    lstBag.Add(bag);
                                }
                            }

                            // import polygons
                            List<Geofence> lstAllSaved = new List<Geofence>();
                            List<string> lstFailed = new List<string>();
                            // This counts every bag attempted across all groups. It is the total
                            // shown in Detail and the fallback label for failed bags that have no
                            // name.
                            int i = 0;
                            foreach (KeyValuePair<string, IList<GeofenceBag>> kvp in dictDupes)
                            {
                                List<Geofence> lstSaved = new List<Geofence>();
                                for (int iDupeCount = 0; iDupeCount < kvp.Value.Count; iDupeCount++)
                                {
                                    GeofenceBag bag = kvp.Value[iDupeCount];
                                    try
                                    {
                                        // Each bag gets its own transaction and its own catch, so
                                        // one bad polygon is reported as rejected and the loop
                                        // goes on; Commit is reached only after every step for
                                        // that bag succeeds.
                                        using (AutoTransaction transaction = new AutoTransaction())
                                        {
                                            PolygonGeofence gfPoly = new PolygonGeofence();
                                            if (!string.IsNullOrEmpty(bag.CustomID))
                                            {
                                                // if geofence has custom id, check if it is an update or an insert
                                                ImportRefBag refBag = importReader.GetByCustomID(typeof(Geofence).ToString(), bag.CustomID);
                                                // A positive RefID means this custom ID was imported
                                                // before, so that geofence is loaded and
                                                // overwritten; otherwise a new one is inserted.
                                                if (refBag.RefID > 0)
                                                {
                                                    gfPoly.LoadByID((int)refBag.RefID);
                                                    // An existing geofence owned by another application
                                                    // is refused; the exception is caught below and the
                                                    // bag is listed as rejected.
                                                    if (gfPoly.ApplicationID != iApplicationID)
                                                    {
                                                        throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                                                    }
                                                }
                                            }

                                            gfPoly.ApplicationID = iApplicationID;
                                            // Only names that repeat get an index, e.g. three bags
                                            // named "Park" become "Park (0)", "Park (1)" and "Park
                                            // (2)", while a lone "Park" stays unchanged.
                                            gfPoly.Name = bag.Name + (kvp.Value.Count > 1 ? " (" + iDupeCount + ")" : "");
                                            // The description is cut to at most 255 characters; a
                                            // null description throws here and the bag is
                                            // rejected.
                                            gfPoly.Description = bag.Description.Length > 255 ? bag.Description.Substring(0, 255) : bag.Description;
                                            // A shape that is not a Polygon fails the cast, so
                                            // such geofences end up in the rejected list.
                                            gfPoly.Vertices = ((Polygon)bag.Shape).Vertices;
                                            gfPoly.Update();
                                            if (!string.IsNullOrEmpty(bag.CustomID))
                                            {
                                                // The reference is saved after Update so a newly
                                                // inserted geofence already has its ID.
                                                importWriter.Save(gfPoly.ID, typeof(Geofence).ToString(), bag.CustomID);
                                            }
                                            lstSaved.Add(gfPoly);

                                            transaction.Commit();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string sMessage = ex.Message;
                                        // For database update failures, the inner exception's
                                        // message is reported because it holds the underlying
                                        // cause.
                                        if (ex is UpdateDBException && ex.InnerException != null)
                                        {
                                            sMessage = ex.InnerException.Message;
                                        }
                                        // A nameless bag is labelled by its overall position, e.g.
                                        // "#4 (message)".
                                        string sName = string.IsNullOrEmpty(bag.Name) ? "#" + i : bag.Name;
                                        lstFailed.Add(sName + " (" + sMessage + ")");
                                        m_nlog.WarnException("Importing geofence polygon failed (probably self-intersection fail):", ex);
                                    }

                                    i++;
                                } // end duplicated geofence name loop

                                lstAllSaved.AddRange(lstSaved);
                                // The per-name tag is named after the group key and holds the
                                // geofences saved in that group. If the whole group failed, the
                                // list is empty and a new tag would be created with no members.
                                if (createTagPerPolygon)
                                {
                                    // create tag per geofence polygon per geofence name
                                    if (!string.IsNullOrEmpty(kvp.Key))
                                    {
                                        // create an individual tag for the geofence
                                        List<int> lstIndividualGeofenceIDs = new List<int>();
                                        foreach (Geofence g in lstSaved)
                                        {
                                            lstIndividualGeofenceIDs.Add(g.ID);
                                        }

                                        try
                                        {
                                            // A failure here is only logged; the geofences stay
                                            // saved and the reply does not mention it.
                                            using (AutoTransaction transaction = new AutoTransaction())
                                            {
                                                string sTagIndivDesc = "Created from polygon name when importing kml file: " + filename;
                                                CreateOrUpdateTag(iApplicationID, kvp.Key, sTagIndivDesc, createAlwaysVisible, createUseInGeocoding, lstIndividualGeofenceIDs);
                                                transaction.Commit();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            m_nlog.ErrorException("Failed to create individual tag for geofence:", ex);
                                        }
                                    }
                                }
                            } // end kvp loop

                            // The shared and document tags are created only when at least one
                            // geofence was saved, and they include every saved geofence from all
                            // groups.
                            if (lstAllSaved.Count > 0)
                            {
                                List<int> lstGeofenceIDs = new List<int>();
                                foreach (Geofence g in lstAllSaved)
                                {
                                    lstGeofenceIDs.Add(g.ID);
                                }

                                if (!string.IsNullOrEmpty(tagName))
                                {
                                    // There is no local catch here, so a failure goes to the outer
                                    // catch and the reply becomes ERROR even though the geofences
                                    // were already committed.
                                    using (AutoTransaction transaction = new AutoTransaction())
                                    {
                                        string sTagDesc = "Created when importing kml file: " + filename;
                                        IList<GeofenceTag> createdTags = CreateOrUpdateTag(iApplicationID, tagName, sTagDesc, createAlwaysVisible, createUseInGeocoding, lstGeofenceIDs);
                                        transaction.Commit();
                                    }
                                }

                                // This tag is skipped when the flag is off or the KML document has
                                // no name.
                                if (createGlobalDocumentNameTag && !string.IsNullOrEmpty(document.Name))
                                {
                                    using (AutoTransaction transaction = new AutoTransaction())
                                    {
                                        string sTagDocDesc = "Created from document name when importing kml file: " + filename;
                                        IList<GeofenceTag> createdTags = CreateOrUpdateTag(iApplicationID, document.Name, sTagDocDesc, createAlwaysVisible, createUseInGeocoding, lstGeofenceIDs);
                                        transaction.Commit();
                                    }
                                }
                            }

                            // Declared without new, which compiles because all three fields are
                            // assigned before the value is used.
                            JsonResponse okResponse;
                            okResponse.Message = "OK";
                            // Reads e.g. "3 of 5 polygons imported" when two of five bags were
                            // rejected.
                            okResponse.Detail = string.Format("{0} of {1} polygons imported", lstAllSaved.Count, i);
                            okResponse.Rejected = lstFailed.ToArray();
                            context.Response.Write(okResponse);
                        }
                        catch (Exception ex)
                        {
                            // This catches failures outside the per-bag and per-name-tag handlers,
                            // such as a null geofence name or a failing shared tag.
                            m_nlog.ErrorException("Importing geofence polygons failed:", ex);
                            JsonResponse jsonResponse = new JsonResponse();
                            jsonResponse.Message = "ERROR: " + ex.Message;
                            context.Response.Write(jsonResponse);
                        }
                    }
                    finally
                    {
                        // Runs on every path after StartRoundTrip, including the early returns
                        // after a parse error.
                        DAOFactory.EndRoundTrip(this.GetType().ToString());
                    }
                    context.ApplicationInstance.CompleteRequest();
                }
            }
            catch (LockTimeoutException ltex)
            {
                // The content type is set again because the lock failed before the code inside the
                // using block could set it.
                context.Response.ContentType = "text/html; charset=UTF-8";
                JsonResponse jsonResponse = new JsonResponse();
                jsonResponse.Message = "ERROR: Multiple geofence uploads not permitted. Please wait and try later. " + ltex;
                context.Response.Write(jsonResponse);
                context.ApplicationInstance.CompleteRequest();
            }
        }

        /// <summary>
        /// Returning false makes ASP.NET use a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
