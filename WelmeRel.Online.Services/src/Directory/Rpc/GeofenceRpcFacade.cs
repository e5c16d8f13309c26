/*
 * Adds and edits geofences in bulk from JSON objects on behalf of one session. Each call first
 * checks whether any entry involves a route geofence and authorizes the session with that flag. It
 * then loads the application's tags once and handles the entries in order. Each geofence is
 * created or loaded, filled from its JSON object, linked to the known tags it lists and saved in
 * its own transaction. The first failing entry is logged and rethrown, which ends the call, and
 * geofences committed before it stay saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.Geofence.Security;
using Jayrock.Json;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    /// <summary>
    /// Facade bound to a single session; the session ID comes from the constructor rather than from
    /// the base class.
    /// </summary>
    public class GeofenceRpcFacade : GeofenceFacade
    {
        private int _iSessionID = 0;

        public GeofenceRpcFacade(int iSessionID)
        {
            _iSessionID = iSessionID;           
        }

        /// <summary>
        /// Supplies the ID given to the constructor wherever the base facade asks for the session
        /// ID.
        /// </summary>
        protected override int GetSessionID
        {
            get { return _iSessionID; }
        }

        /// <summary>
        /// Maps a type name from the request to a Type, accepting only Geofence or its subclasses;
        /// any other name throws GeofenceException.
        /// </summary>
        private static Type ResolveGeofenceType(string strTypeName)
        {
            // The two-argument overload returns null instead of throwing, and only finds names in
            // the calling or core assemblies unless the name is assembly-qualified.
            Type type = Type.GetType(strTypeName, false);
            if (type == null)
            {
                // Falls back to scanning every loaded assembly, stopping at the first one that
                // knows the name.
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(strTypeName, false);
                    if (type != null)
                        break;
                }
            }
            // Rejects unknown names and real types outside the geofence hierarchy before anything
            // is instantiated from the name.
            if (type == null || !typeof(Geofence.Geofence).IsAssignableFrom(type))
                throw new GeofenceException("Unsupported geofence type");
            return type;
        }

        /// <summary>
        /// Creates one geofence per JSON object and returns their bags in input order; an empty
        /// array passes authorization and returns an empty list.
        /// </summary>
        public IEnumerable<GeofenceBag> AddGeofences(int appId, JsonObject[] arrJoGeofence)
        {
            Privitix.Directory.Session session = GetSession(appId);

            // Pre-scan for route geofences: a type name that does not resolve throws here, before
            // authorization, while entries lacking "type" are skipped and fail later in the loop.
            bool bIncludesRoute = false;
            foreach (JsonObject jo in arrJoGeofence)
                if (jo.Contains("type") && typeof(RouteGeofence).IsAssignableFrom(ResolveGeofenceType(jo["type"].ToString())))
                {
                    bIncludesRoute = true;
                    break;
                }

            // The second flag asks for the extra rights needed when any entry is a RouteGeofence
            // or a subclass of it.
            GeofenceAuthorize geofenceAuthorize = new GeofenceAuthorize(true, bIncludesRoute);
                       
            if (!geofenceAuthorize.Authorize(session))
            {
                throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            Geofence.Geofence geofence = null;
            List<GeofenceBag> retGeofences = new List<GeofenceBag>();            
            GeofenceTagReader gtr = new GeofenceTagReader();
            // Tags are read once per call and shared by all entries, so a tag ID is only accepted
            // if it belongs to this application.
            List<GeofenceTag> lstGeofenceTags = new List<GeofenceTag>(gtr.GetByApplication(appId));

            foreach (JsonObject Jo in arrJoGeofence)            
            {
                try
                {
                    if (!Jo.Contains("type"))
                        throw new GeofenceException("Geofence type parameter was not found");

                    // Called only for its validation, so CreateObject below never sees a name
                    // outside the geofence hierarchy.
                    ResolveGeofenceType(Jo["type"].ToString());
                    geofence = (Geofence.Geofence)Privitix.DAO.BOBase.CreateObject(Jo["type"].ToString());

                    // One transaction per geofence, so a later failure does not undo the ones
                    // already committed.
                    using (Privitix.DAO.AutoTransaction autoTransaction = new Privitix.DAO.AutoTransaction())
                    {
                        geofence.ApplicationID = appId;
                        geofence.PopulateBaseProperties(Jo);                       

                        // Tag IDs that are not among the application's tags are ignored without
                        // error.
                        foreach (JsonObject joTag in (JsonArray)Jo["tags"])
                        {
                            int iTagID = int.Parse(joTag["id"].ToString());
                            GeofenceTag gt = lstGeofenceTags.Find(delegate(GeofenceTag gtExist) { return gtExist.ID == iTagID; });
                            if (gt != null)
                            {
                                geofence.Tags.Add(gt);
                            }
                        }

                        m_nlog.Info("Add Geofence = {0}", geofence);                    
                        geofence.Update();                       
                        autoTransaction.Commit();
                        
                        // Runs after each commit, so the cache never holds a state from before a
                        // saved geofence.
                        ClearGeofenceCache();                        
                    }
                }
                catch (Exception ex)
                {
                    geofence = null;
                    m_nlog.ErrorException(ex.Message, ex);
                    m_nlog.Error("Could not add Geofence. JsonObject = {0}", Jo);
                    throw ex;
                }

                // Only reached when no exception was thrown, so every geofence that reaches here
                // is added.
                if (geofence != null)
                    retGeofences.Add(geofence.ToBag());
            }

            return retGeofences;
        }

        /// <summary>
        /// Loads each geofence by its "id", overwrites its properties and replaces its tag set with
        /// the listed tags, then returns the saved bags.
        /// </summary>
        public IEnumerable<GeofenceBag> EditGeofences(int appId, JsonObject[] arrJoGeofence)
        {
            Privitix.Directory.Session session = GetSession(appId);

            // Unlike AddGeofences, this matches only the exact RouteGeofence type name; stored
            // route geofences are checked again per entry below.
            bool bIncludesRoute = false;
            foreach (JsonObject jo in arrJoGeofence)
                if (jo.Contains("type") && jo["type"].ToString() == typeof(RouteGeofence).FullName)
                {
                    bIncludesRoute = true;
                    break;
                }

            GeofenceAuthorize geofenceAuthorize = new GeofenceAuthorize(true, bIncludesRoute);

            if (!geofenceAuthorize.Authorize(session))
            {
                throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation",
                    Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            Geofence.Geofence geofence = null;
            List<GeofenceBag> retGeofences = new List<GeofenceBag>();            
            GeofenceTagReader gtr = new GeofenceTagReader();
            List<GeofenceTag> lstGeofenceTags = new List<GeofenceTag>(gtr.GetByApplication(appId));

            foreach (JsonObject jo in arrJoGeofence)
            {
                try
                {
                    if (!jo.Contains("type"))
                        throw new GeofenceException("Geofence type parameter was not found");
                    if (!jo.Contains("id"))
                        throw new GeofenceException("Geofence must have an id to be editable");

                    // Loads the existing row by its ID; the JSON "type" is required but the
                    // object's type comes from the stored row.
                    geofence = (Geofence.Geofence)Privitix.DAO.BOItem.CreateBoItem("geofence", "geofence_id", int.Parse(jo["id"].ToString()));

                    // Checked before any change, so a geofence of another application is rejected
                    // before it is touched.
                    session.AssertApplicationID(geofence);
                    // Covers a stored route geofence whose JSON named another type: route rights
                    // are then demanded for that entry alone.
                    if (geofence is RouteGeofence && !bIncludesRoute && !new GeofenceAuthorize(true, true).Authorize(session))
                    {
                        throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation",
                            Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                    }
                    // Explicit transaction so that property and tag changes are rolled back
                    // together if anything fails.
                    Privitix.DAO.Transaction transaction = geofence.BeginTransaction();
                    try
                    {
                        geofence.PopulateBaseProperties(jo);                            

                        // Records which listed tags were accepted, so the removal below can tell
                        // them apart from old ones.
                        List<int> listTagsAdded = new List<int>();
                        foreach (JsonObject joTag in (JsonArray)jo["tags"])
                        {
                            int iTagID = int.Parse(joTag["id"].ToString());
                            GeofenceTag gt = lstGeofenceTags.Find(delegate(GeofenceTag gtExist) { return gtExist.ID == iTagID; });
                            if (gt != null)
                            {
                                geofence.Tags.Add(gt);
                                listTagsAdded.Add(iTagID);
                            }
                        }

                        // Drops every tag not accepted from the JSON. Example: stored tag 3, JSON
                        // lists 5 and 9 where 9 is not in the application; 5 is added, the list
                        // holds {5}, and 3 is removed.
                        geofence.Tags.RemoveAll(delegate(GeofenceTag gt)
                        {
                            return !(listTagsAdded.Contains(gt.ID));
                        });

                        m_nlog.Info("Save changes to Geofence = {0}", geofence);                            
                        geofence.Update();
                        transaction.Commit();
                        ClearGeofenceCache();
                    }
                    catch
                    {
                        // Undoes this geofence's changes before the outer handler logs and
                        // rethrows.
                        transaction.Rollback();
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    geofence = null;                   
                    m_nlog.ErrorException(ex.Message, ex);
                    m_nlog.Error("Could not edit Geofence. JsonObject = {0}", jo);
                    throw;
                }

                if (geofence != null)
                    retGeofences.Add(geofence.ToBag());
            }

            return retGeofences;
        }
    }
}
