/*
 * Converts JSON-RPC geofence objects into saved geofences for one application, with the session ID
 * taken from the current request's cookie. AddGeofences and EditGeofences share one path. Each
 * resolves the session and checks rights, in strict mode when any item's "type" equals the route
 * geofence's full name. Each loads the application's tags once and then handles the items in array
 * order, each in its own transaction: tags are linked only if found in that list, the geofence is
 * saved, and the geofence cache is cleared. The first failing item is logged and rethrown, so
 * items committed before it stay saved and no result list comes back.
 */
using System;
using System.Collections.Generic;
using Privitix.Web;

using WelmeRel.Online;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.Geofence.Security;
using WelmeRel.Online.Directory;

using Jayrock.Json;

using NLog;
using Privitix.Directory.Security;
using Privitix.Directory;
using Privitix.DAO;


using System.Web;
using AuthorizationException = Privitix.Directory.Security.AuthorizationException;

namespace WelmeRel.Directory.Service.json
{
    public class JsonGeofenceFacade : GeofenceFacade
    {
        /// <summary>
        /// Reads the session cookie of HttpContext.Current, so these methods only work inside a
        /// live HTTP request.
        /// </summary>
        protected override int GetSessionID
        {
            get { return SessionCookie.Get(HttpContext.Current).SessionID; }
        }

        /// <summary>
        /// Accepts the name only if it resolves to a concrete type assignable to Geofence; any
        /// other outcome throws GeofenceException.
        /// </summary>
        private static void AssertGeofenceType(string strTypeName)
        {
            // With false, Type.GetType returns null instead of throwing. A name without an
            // assembly qualifier is found only in the calling assembly or mscorlib, hence the scan
            // of every loaded assembly below.
            Type type = Type.GetType(strTypeName, false);
            if (type == null)
            {
                // The first loaded assembly that defines the name wins.
                foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = asm.GetType(strTypeName, false);
                    if (type != null)
                        break;
                }
            }

            // Runs before BOBase.CreateObject receives the same client-supplied string, so only
            // non-abstract Geofence subtypes get instantiated.
            if (type == null || type.IsAbstract ||
                !typeof(WelmeRel.Online.Geofence.Geofence).IsAssignableFrom(type))
            {
                throw new GeofenceException("Geofence type parameter is not a geofence type");
            }
        }

        public IEnumerable<GeofenceBag> AddGeofences(int appId,
            JsonObject[] arrJoGeofence)
        {
            Session session = GetSession(appId);

            // If there are any routes set to this bag we are strict
            bool bStrict = false;
            // Items without "type" are ignored here; they fail later inside the loop.
            foreach (JsonObject joGf in arrJoGeofence)
            {
                if (joGf.Contains("type") && joGf["type"].ToString() == typeof(RouteGeofence).FullName)
                {
                    bStrict = true;
                    break;
                }
            }

            GeofenceAuthorize gAuth = new GeofenceAuthorize(true, bStrict);
            if (!gAuth.Authorize(session))
            {
                throw new AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            WelmeRel.Online.Geofence.Geofence gf = null;

            List<GeofenceBag> addedGeofences = new List<GeofenceBag>();

            GeofenceTagReader gtr = new GeofenceTagReader();
            // Tags of other applications are absent from this list, so ids pointing at them are
            // skipped without error.
            List<GeofenceTag> tags = new List<GeofenceTag>(gtr.GetByApplication(appId));

            foreach (JsonObject joGeofence in arrJoGeofence)
            {                    
                try
                {
                    // Get bag instance
                    if (!joGeofence.Contains("type"))
                        throw new GeofenceException("Geofence type parameter was not found");

                    AssertGeofenceType(joGeofence["type"].ToString());

                    gf = (WelmeRel.Online.Geofence.Geofence)BOBase.CreateObject(
                        joGeofence["type"].ToString());                        

                    // Each geofence has its own transaction; Commit follows Update, so a failure
                    // in Update leaves that item uncommitted.
                    using (AutoTransaction at = new AutoTransaction())
                    {                        
                    
                        gf.ApplicationID = appId;
                        gf.PopulateBaseProperties(joGeofence);

                        // Each item must carry a "tags" array whose entries have an "id";
                        // int.Parse throws FormatException on a non-numeric id, which fails the
                        // whole call.
                        foreach (JsonObject joTag in (JsonArray)joGeofence["tags"])
                        {
                            int iTagID = int.Parse(joTag["id"].ToString());
                            GeofenceTag gt = tags.Find(delegate(GeofenceTag gtag)
                            {
                                return gtag.ID == iTagID;
                            });

                            if (gt != null)
                            {
                                gf.Tags.Add(gt);
                            }
                        }

                        m_nlog.Info("Add Geofence = {0}", gf);

                        gf.Update();

                        at.Commit();

                        // Runs only after a successful commit, so the cache is not cleared for a
                        // failed item.
                        ClearGeofenceCache();
                    }
                                      
                }
                catch (Exception ex)
                {
                    // Logs the message, the exception and the offending JSON, then rethrows, which
                    // ends the loop.
                    gf = null;
                    m_nlog.ErrorException(ex.Message, ex);
                    m_nlog.Error("Could not add Geofence. JsonObject = {0}",
                        joGeofence);
                    throw ex;
                }
                // Reached only when no exception occurred.
                if (gf != null)
                    addedGeofences.Add(gf.ToBag());
            }
            return addedGeofences;
        }

        public IEnumerable<GeofenceBag> EditGeofences(int appId,
            JsonObject[] arrJoGeofence)
        {
            Session session = GetSession(appId);

            // If there are any routes set to this bag we are strict
            bool bStrict = false;
            foreach (JsonObject joGf in arrJoGeofence)
            {
                if (joGf.Contains("type") && joGf["type"].ToString() == typeof(RouteGeofence).FullName)
                {
                    bStrict = true;
                    break;
                }
            }

            GeofenceAuthorize gAuth = new GeofenceAuthorize(true, bStrict);
            if (!gAuth.Authorize(session))
            {
                throw new AuthorizationException(
                    "You have insufficient rights to perform this operation",
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            WelmeRel.Online.Geofence.Geofence gf = null;

            List<GeofenceBag> editedGeofences = new List<GeofenceBag>();

            GeofenceTagReader gtr = new GeofenceTagReader();
            List<GeofenceTag> tags = new List<GeofenceTag>(gtr.GetByApplication(appId));

            foreach (JsonObject joGeofence in arrJoGeofence)
            {
                try
                {
                    if (!joGeofence.Contains("type"))
                        throw new GeofenceException("Geofence type parameter was not found");

                    // "type" is only checked for presence here; the instance is loaded by "id"
                    // rather than built from "type".
                    if (!joGeofence.Contains("id"))
                        throw new GeofenceException("Geofence must have an id to be editable");

                    gf = (WelmeRel.Online.Geofence.Geofence)BOItem.CreateBoItem("geofence",
                        "geofence_id", int.Parse(joGeofence["id"].ToString()));

                    // Checked before any property is changed, so a geofence of another application
                    // is never modified.
                    session.AssertApplicationID(gf);

                    // Any failure in the inner block rolls this transaction back and rethrows to
                    // the outer handler for logging.
                    Transaction t = gf.BeginTransaction();
                    try
                    {
                        gf.PopulateBaseProperties(joGeofence);

                        List<int> listTagsAdded = new List<int>();
                        foreach (JsonObject joTag in (JsonArray)joGeofence["tags"])
                        {
                            int iTagID = int.Parse(joTag["id"].ToString());
                            GeofenceTag gt = tags.Find(delegate(GeofenceTag gtag)
                            {
                                return gtag.ID == iTagID;
                            });

                            if (gt != null)
                            {
                                gf.Tags.Add(gt);
                                listTagsAdded.Add(iTagID);
                            }
                        }
                        // Replaces the tag set with the requested tags that exist in the
                        // application. Example: stored tags {1}, request [3] with tag 3 valid; 3
                        // is added, then tag 1 is removed, leaving {3}. An empty "tags" array
                        // removes every tag.
                        gf.Tags.RemoveAll(delegate(GeofenceTag gtag)
                        {
                            return !listTagsAdded.Contains(gtag.ID);
                        });

                        m_nlog.Info("Save changes to Geofence = {0}", gf);

                        gf.Update();
                        t.Commit();

                        ClearGeofenceCache();
                    }
                    catch
                    {
                        t.Rollback();
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    gf = null;
                    m_nlog.ErrorException(ex.Message, ex);
                    m_nlog.Error("Could not edit Geofence. JsonObject = {0}", joGeofence);
                    throw;
                }
                if (gf != null)
                    editedGeofences.Add(gf.ToBag());
            }
            return editedGeofences;
        }
    }    
}
