/*
 * Imports polygon geofences for one application from an uploaded KML file, with a static lock
 * making imports run one at a time. Parsed placemarks are grouped by name, and each polygon is
 * saved in its own transaction so a failing one is only recorded as rejected. Saved geofences can
 * then be tagged per name, under the tag named in the form, and under the document name.
 * CreateOrUpdateTag does the tagging, either merging IDs into existing same-named tags or creating
 * a new tag. A JsonResponse summary is returned, and the geofence cache is cleared afterwards.
 */
using static Privitix.Web.HttpMultipartFormParser;
using System.Collections.Generic;
using System.IO;
using System;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Http.Rpc;
using Privitix.Directory;
using Privitix.Threading;
using Privitix.DAO;
using NLog;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Import;
using Privitix.Templating;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    [Loadable( Description="Geofence Import Service")]
    public class GeofenceImportService : FileImportRpcHandler
    {
        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The lock object is shared by all instances, so concurrent imports contend for the same
        /// lock in ProcessFileForm.
        /// </summary>
        private static object ms_Pending = new object();
        protected override object ProcessFileForm(HttpForm form)
        {
            // The whole import, including the cache clearing in the finally block, runs inside
            // this lock.
            using (TimedLock.Lock(ms_Pending, 0, "GeofenceImport.ProcessRequest"))
            {
                int appId = Convert.ToInt32(form.Parameters["appId"]);
                // Authenticates the session against appId and requires the _ImportGeofence
                // privilege before any form data other than appId is used.
                Session session = new AuthenticationManager().Authenticate((int)this.SessionID, "", appId);
                session.AssertApplicationPrivileges(new string[] { "_ImportGeofence" });
               
                string tagName = form.Parameters["tagName"];

                bool createDocumentNameTag = true;
                // Both the lookup and the conversion sit inside the try, so if either one throws,
                // the error is only logged and the default of true is kept. The next two flags
                // work the same way.
                try
                {
                    string sgd = form.Parameters["createGlobalDocumentNameTag"];
                    createDocumentNameTag = Convert.ToBoolean(sgd);
                }
                catch (Exception e)
                {
                    m_nlog.WarnException("Failed to get boolean create doc tag request parameter, default to true", e);
                }

                bool createTagPerPolygon = true;
                try
                {
                    string scpp = form.Parameters["createTagPerPolygon"];
                    createTagPerPolygon = Convert.ToBoolean(scpp);
                }
                catch (Exception e)
                {
                    m_nlog.WarnException("Failed to get boolean create tags request parameter, default to true", e);
                }

                // alwaysVisible is not read from the form and is passed as false to every
                // CreateOrUpdateTag call.
                bool alwaysVisible = false;
                bool useInGeocoding = true;
                try
                {
                    string sug = form.Parameters["useInGeocoding"];
                    useInGeocoding = Convert.ToBoolean(sug);
                }
                catch (Exception e)
                {
                    m_nlog.WarnException("Failed to get boolean useInGeocoding request parameter, default to true", e);
                }


                var formfile = form.Files[0];
                // Filename added for debugging purpose if unclear what causing problems
                string filename = formfile.Filename; 
                m_nlog.Info("Importing polygon geofences from KML file: {0}", filename);
                var importRef = new ImportRefReader();
                var importRefWriter = new ImportRefWriter();
                try
                {
                    KmlParser.KmlDocument document;
                    KmlParser parser = new KmlParser();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ms.Write(formfile.FileContents, 0, formfile.FileContents.Length);
                        ms.Position = 0;
                        // The document is fully parsed before the memory stream is disposed at the
                        // end of the using block.
                        document = parser.Parse(ms);
                    }

                    // Group geofences by name
                    Dictionary<string, IList<GeofenceBag>> geofencesByName = new Dictionary<string, IList<GeofenceBag>>();
                    // Placemarks that share a name end up in one list, in file order; e.g. the
                    // names Lake, Lake, Park give a Lake entry with two bags and a Park entry with
                    // one.
                    foreach (var bag in document.Geofences)
                    {
                        IList<GeofenceBag> geofencesWithName;
                        if (!geofencesByName.TryGetValue(bag.Name, out geofencesWithName))
                        {
                            geofencesWithName = new List<GeofenceBag>();
                            geofencesWithName.Add(bag);
                            geofencesByName.Add(bag.Name, geofencesWithName);
                        }
                        else
                        {
                            geofencesWithName.Add(bag);
                        }
                    }

                    // geofences holds only successfully saved polygons and rejected holds one
                    // message per failure. importCounter counts every attempt, so the two totals
                    // can differ.
                    var geofences = new List<WelmeRel.Online.Geofence.Geofence>();
                    var rejected = new List<string>();
                    int importCounter = 0;
                    foreach (var geofenceGroup in geofencesByName)
                    {

                        IList<WelmeRel.Online.Geofence.Geofence> tagGeofences = new List<WelmeRel.Online.Geofence.Geofence>();
                        for (int i = 0; i < geofenceGroup.Value.Count; ++i)
                        {
                            GeofenceBag bag = geofenceGroup.Value[i];
                            try
                            {
                                // Each polygon gets its own transaction. Commit is reached only
                                // when the update and the import reference save both succeed.
                                using (AutoTransaction tn = new AutoTransaction())
                                {
                                    var geofence = new PolygonGeofence();
                                    geofence.BaseDAO.DisablePooling();
                                    
                                    // A non-empty CustomID is looked up in the import references.
                                    // A hit loads that geofence so the import updates it instead
                                    // of adding a new one. A geofence from another application is
                                    // instead replaced by a fresh object, so it is never
                                    // overwritten.
                                    if (!String.IsNullOrEmpty(bag.CustomID))
                                    {
                                        var reference = importRef.GetByCustomID(typeof(WelmeRel.Online.Geofence.Geofence).ToString(), bag.CustomID);
                                        if (reference.RefID > 0)
                                        {
                                            geofence.LoadByID((int)reference.RefID);
                                            if (geofence.ApplicationID != appId)
                                            {
                                                geofence = new PolygonGeofence();
                                                geofence.BaseDAO.DisablePooling();
                                            }
                                        }
                                    }
                                    
                                    geofence.ApplicationID = appId;
                                    // A name gets its index within the group as a suffix only when
                                    // the name repeats. Three polygons named Lake become "Lake
                                    // (0)", "Lake (1)" and "Lake (2)", while a single Park stays
                                    // "Park".
                                    geofence.Name = bag.Name +
                                        (geofenceGroup.Value.Count > 1 ? " (" + i + ")" : "");
                                    // Descriptions longer than 255 characters are cut to their
                                    // first 255; e.g. a 300-character description keeps characters
                                    // 0 to 254.
                                    geofence.Description = bag.Description.Length <= 255 ? bag.Description : bag.Description.Substring(0, 255);
                                    // A shape that is not a Polygon makes the cast throw, and the
                                    // catch below records it as a rejection.
                                    geofence.Vertices = ((WelmeRel.Online.Geofence.Polygon)bag.Shape).Vertices;
                                    geofence.Update();
                                    // Maps the saved geofence's ID to its CustomID, so a later
                                    // import carrying the same CustomID finds it through
                                    // GetByCustomID above.
                                    if (!String.IsNullOrEmpty(bag.CustomID))
                                        importRefWriter.Save(geofence.ID, typeof(WelmeRel.Online.Geofence.Geofence).ToString(), bag.CustomID);
                                    tagGeofences.Add(geofence);
                                    tn.Commit();
                                }
                            }
                            catch (Exception e)
                            {
                                 // Aboout half of the polygons in a kml-file from google earth will fail with
                                // self-intersection fail. Then we don't want to crash the import completely.
                                m_nlog.WarnException("Importing geofence polygon failed (probably self-intersection fail):", e);
                                string cause = e.Message;
                                if (e is UpdateDBException && e.InnerException !=null)
                                    cause = e.InnerException.Message;
                                // An unnamed polygon is reported by its zero-based attempt number,
                                // counted across all groups; e.g. an unnamed polygon tried third
                                // overall is reported as "#2".
                                string geofenceName = String.IsNullOrEmpty(bag.Name) ? "#" + importCounter.ToString() : bag.Name;
                                rejected.Add(geofenceName + " (" + cause + ")");
                            }
                            // Incremented after both success and failure, so it ends as the number
                            // of polygons in the document.
                            importCounter++;
                        }


                        geofences.AddRange(tagGeofences);

                        // The per-name tag covers only this group's saved geofences and is skipped
                        // for an empty name. If tagging fails, the error is logged and the saved
                        // geofences remain.
                        if (createTagPerPolygon)
                        {
                            if (!String.IsNullOrEmpty(geofenceGroup.Key))
                            {
                                IList<int> geofenceIDs = new List<int>();
                                foreach (var geofence in tagGeofences)
                                {
                                    geofenceIDs.Add(geofence.ID);
                                }
                                try
                                {
                                    using (AutoTransaction tn = new AutoTransaction())
                                    {
                                        string description = "Created from polygon name when importing kml file: " + filename;
                                        CreateOrUpdateTag(appId, geofenceGroup.Key, description, alwaysVisible, useInGeocoding, geofenceIDs);
                                        tn.Commit();
                                    }
                                }
                                catch (Exception e)
                                {
                                    m_nlog.ErrorException("Failed to create individual tag for geofence:", e);
                                }
                            }
                        }
                    }

                    // The form's tag and the document-name tag each receive every saved geofence
                    // ID. Unlike the per-name tags, a failure here is not caught; it ends the
                    // request with the exception after the finally block runs.
                    if (geofences.Count > 0)
                    {
                        IList<int> geofenceIDs = new List<int>();
                        foreach (var geofence in geofences)
                        {
                            geofenceIDs.Add(geofence.ID);
                        }

                        if (!String.IsNullOrEmpty(tagName))
                        {
                            using (AutoTransaction tn = new AutoTransaction())
                            {
                                string description = "Created when importing kml file: " + filename;
                                var tags = CreateOrUpdateTag(appId, tagName, description, alwaysVisible, useInGeocoding, geofenceIDs);
                                tn.Commit();
                            }
                        }

                        if (createDocumentNameTag && !String.IsNullOrEmpty(document.Name))
                        {
                            using (AutoTransaction tn = new AutoTransaction())
                            {
                                string description = "Created from document name when importing kml file: " + filename;
                                var tags = CreateOrUpdateTag(appId, document.Name, description, alwaysVisible, useInGeocoding, geofenceIDs);
                                tn.Commit();
                            }
                        }

                    }
                    // Detail compares saved polygons with attempted ones; e.g. 10 polygons with 4
                    // rejected give "6 of 10 polygons imported".
                    return new JsonResponse
                    {
                        Message = "OK",
                        Detail = String.Format("{0} of {1} polygons imported", geofences.Count, importCounter),
                        Rejected = rejected.ToArray()
                    };
                }
                finally
                {
                    // Runs whether the import returned or threw, so cached geofences are dropped
                    // after any attempt that reached the parsing step.
                    GeofenceCache.ClearSingleton();
                }
            }
        }

        /// <summary>
        /// Finds every tag with this name in the application. If any exist, each is loaded and
        /// given those supplied geofence IDs it does not yet hold; e.g. a tag with {3, 5} given {5,
        /// 8} ends with {3, 5, 8}. The description, visibility and geocoding flags are used only
        /// when no such tag exists and a new one is created through GeofenceFacade._AddTag. Returns
        /// the existing tags or the single new one.
        /// </summary>
        public static IList<GeofenceTag> CreateOrUpdateTag(int iApplicationID, string strTagName,
            string strDescription, bool bAlwaysVisible, bool bUseInGeocoding, IEnumerable<int> lstGeofenceIDs)
        {
            GeofenceTagReader tagReader = new GeofenceTagReader();
            IEnumerable<GeofenceTag> enblTags = tagReader.GetByApplicationAndName(iApplicationID, strTagName);
            List<GeofenceTag> lstTags = new List<GeofenceTag>(enblTags);

            if (lstTags.Count > 0)
            {
                //Add to existing tag.
                foreach (GeofenceTag tag in lstTags)
                {
                    GeofenceTagWriter tagWriter = new GeofenceTagWriter();
                    tagWriter.LoadByID(tag.ID);
                    foreach (int intGeofenceID in lstGeofenceIDs)
                    {
                        if (!tagWriter.GeofencesIDs.Contains(intGeofenceID))
                        {
                            tagWriter.GeofencesIDs.Add(intGeofenceID);
                        }
                    }
                    tagWriter.Update();
                }
            }
            else
            {
                lstTags.Add(GeofenceFacade._AddTag(strTagName, strDescription, iApplicationID, bAlwaysVisible, bUseInGeocoding, "", lstGeofenceIDs));
            }
            return lstTags;
        }

        /// <summary>
        /// Holds the import result. Its implicit conversion serializes the struct with Json.ToJson,
        /// so it can be used wherever a string is expected.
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

            public static implicit operator string(JsonResponse self)
            {
                return Json.ToJson(self);
            }
        }

        /// <summary>
        /// Returns name space of the class.
        /// </summary>
        public override string Namespace
        {
            get { return "GeofenceImport"; }
        }
    }
}
