/*
 * Exposes geofence and geofence-tag operations scoped to one application ID. Every instance
 * operation except ClearGeofenceCache first gets the session for that application, checks it with
 * a GeofenceAuthorize, and throws AuthorizationException when the check fails. Changes run inside
 * a Transaction from a tag writer or an AutoTransaction, and the instance writers call
 * ClearGeofenceCache after committing. Reads narrow their results with the session's application
 * privileges. Saving turns each GeofenceViewBag into a Geofence business object, attaches the
 * application's matching tags, and converts the stored object back into a view bag using the
 * CastObject and CastList helpers for positions.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Web;

using NLog;
using Jayrock.Json.Conversion;
using Jayrock.Json;

using WelmeRel.Online.Geofence;
using WelmeRel.Online.Geofence.Security;
using WelmeRel.Online.Directory;

using Privitix.Directory;
using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.Nmea.Command;
using Privitix.Nmea;
using Privitix.Templating;
using WelmeRel.Client;

using WelmeRel.Directory.Service.view;

namespace WelmeRel.Directory.Service
{
    public abstract class GeofenceFacade : GateFacade
    {
        /// <summary>
        /// One logger shared by all instances and by the static helpers.
        /// </summary>
        protected static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region Geofenece Tags
        /// <summary>
        /// Creates and commits a tag without any session or authorization check, and does not clear
        /// the cache, so callers must do both, as AddTag does. On any failure the attempt is
        /// logged, the transaction rolled back and the exception thrown again.
        /// </summary>
        public static GeofenceTag _AddTag(string strName, string strDescription, int iApplicationID, bool bAlwaysVisible, bool bUseInGeocoding, string strColor, IEnumerable<int> arrGeofences)
        {
            GeofenceTagWriter tag = new GeofenceTagWriter();
            Transaction t = tag.BeginTransaction();
            try
            {
                tag.Name = strName;
                tag.Description = strDescription;
                tag.ApplicationID = iApplicationID;
                // A null list creates a tag with no geofences. IDs are added as given, without
                // removing duplicates.
                if (arrGeofences != null)
                {
                    foreach (int iGeofenceID in arrGeofences)
                    {
                        m_nlog.Info("Adding GeofenceID = {0} to new Tag = {1}",
                            iGeofenceID, strName);
                        tag.GeofencesIDs.Add(iGeofenceID);
                    }
                }
                tag.AlwaysVisible = bAlwaysVisible;
                tag.UseInGeocoding = bUseInGeocoding;
                tag.Color = strColor;
                // Commit comes after Update, so the success message is logged only once the tag is
                // stored.
                tag.Update();
                t.Commit();
                m_nlog.Info("New GeofenceTag created: {0}", tag);
            }
            catch (Exception ex)
            {
                m_nlog.Error("Could not create GeofenceTag. Name = {0}, Description = {1}, ApplicationID = {2} GeofenceIDs = {3}",
                    strName, strDescription, iApplicationID, arrGeofences);
                m_nlog.ErrorException(ex.Message, ex);
                t.Rollback();
                throw ex;
            }

            return tag.ToTag();
        }

        /// <summary>
        /// Authorizes with the flags (false, false, true), the same ones used by the other tag
        /// writers, before delegating to _AddTag.
        /// </summary>
        public GeofenceTag AddTag(string strName, string strDescription, int iApplicationID, bool bAlwaysVisible, bool bUseInGeocoding, string strColor, IEnumerable<int> arrGeofences)
        {
            m_nlog.Info("Add new GeofenceTag. Name = {0}, Application = {1}",
                strName, iApplicationID);

            GeofenceAuthorize authorize = 
                new GeofenceAuthorize(false, false, true);

            Session session = GetSession(iApplicationID);
            if (!authorize.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            GeofenceTag tagTemp = _AddTag(strName, strDescription, iApplicationID, bAlwaysVisible, bUseInGeocoding, strColor, arrGeofences);

            // Runs only after _AddTag has committed, because _AddTag throws on failure.
            ClearGeofenceCache();

            return tagTemp;
        }

        // strNewName (string) becomes the new NAME of the Tag
        // strNewDescription (string) becomes the new DESCRIPTION of the Tag
        // arrNewGeofencesIDs (int[]) becomes the new SET of Geofences
        public GeofenceTag EditTag(int iApplicationID, int iTagID, string strNewName, string strNewDescription, bool bAlwaysVisible, bool bUseInGeocoding, string strColor, IEnumerable<int> arrNewGeofences)
        {
            // Null name, description, colour or geofence list keeps the stored value, but
            // AlwaysVisible and UseInGeocoding are always overwritten. Passing an empty geofence
            // list removes every geofence from the tag, while passing null keeps them.
            Session activeSession = GetSession(iApplicationID);
            GeofenceAuthorize authorize =
                new GeofenceAuthorize(false, false, true);

            if (!authorize.Authorize(activeSession))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            GeofenceTagWriter geoTag = new GeofenceTagWriter();
            Transaction t = geoTag.BeginTransaction();
            try
            {
                // The tag is loaded before the ownership check so the check uses the stored
                // application ID rather than the caller's.
                geoTag.LoadByID(iTagID); //Loads geofences as well

                //If the tag does not belong to this application, throw error
                activeSession.AssertApplicationID(geoTag);

                if (strNewName != null)
                    geoTag.Name = strNewName;

                if (strNewDescription != null)
                    geoTag.Description = strNewDescription;
                
                if (arrNewGeofences != null)
                {
                    // Clearing before AddRange makes the new list replace the set instead of
                    // merging into it.
                    geoTag.GeofencesIDs.Clear();
                    geoTag.GeofencesIDs.AddRange(arrNewGeofences);
                }

                geoTag.AlwaysVisible = bAlwaysVisible;
                geoTag.UseInGeocoding = bUseInGeocoding;

                if (strColor != null)
                    geoTag.Color = strColor;

                geoTag.Update();
                t.Commit();

                // ClearGeofenceCache catches its own exceptions, so a cache failure here does not
                // reach the rollback below after the commit.
                ClearGeofenceCache();

                m_nlog.Info("GeofenceTag saved: {0}", geoTag);
            }
            catch (Exception ex)
            {
                m_nlog.Error("Could not edit GeofenceTag. Name = {0}, Description = {1}, GeofenceIDs = {2}",
                    strNewName, strNewDescription, arrNewGeofences);
                m_nlog.ErrorException(ex.Message, ex);
                t.Rollback();
                throw ex;
            }

            return geoTag.ToTag();
        }

        /// <summary>
        /// Writes the tag's template export into the current HTTP response as an XML attachment. It
        /// needs HttpContext.Current, and it only reads, so no transaction is opened.
        /// </summary>
        public void ExportTag(int iApplicationID, int iTagID)
        {
            Session activeSession = GetSession(iApplicationID);
            GeofenceAuthorize authorize =
                new GeofenceAuthorize(false, false, true);

            if (!authorize.Authorize(activeSession))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            GeofenceTagWriter geoTag = new GeofenceTagWriter();
            geoTag.LoadByID(iTagID); //Loads geofences as well

            //If the tag does not belong to this application, throw error
            activeSession.AssertApplicationID(geoTag);

            TemplateExporter exporter = new TemplateExporter(geoTag);
            using (MemoryStream stream = new MemoryStream())
            {
                // The export is built fully in memory before the response is cleared and its
                // headers are set.
                exporter.Export(stream, TemplateType.Tag);
                
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.ContentType = "application/octet-stream";
                HttpContext.Current.Response.AddHeader("Content-Disposition",
                    string.Format("attachment; filename=\"{0}.xml\"", geoTag.Name));
                HttpContext.Current.Response.Flush();
                // Rewinds the stream so ReadToEnd starts at the first byte the exporter wrote
                // rather than where writing left the position.
                stream.Position = 0;
                using (StreamReader r = new StreamReader(stream))
                {
                    string xml = r.ReadToEnd();
                    HttpContext.Current.Response.Write(xml);
                }
                
            }
        }

        /// <summary>
        /// Remove a geofence tag from the DB
        /// </summary>
        /// <param name="iApplicationID">(int) Application ID of the Tag</param>
        /// <param name="iTagID">(int) ID of a Geofence Tag to remove</param>
        public void RemoveTag(int iApplicationID, int iTagID)
        {
            // Follows the same pattern as EditTag: authorize, load inside the transaction, assert
            // that the tag belongs to the application, then remove, update, commit and clear the
            // cache.
            Session activeSession = GetSession(iApplicationID);

            GeofenceAuthorize authorize =
                new GeofenceAuthorize(false, false, true);

            if (!authorize.Authorize(activeSession))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            GeofenceTagWriter tag = new GeofenceTagWriter();
            Transaction t = tag.BeginTransaction();
            try
            {
                tag.LoadByID(iTagID);

                //If the tag does not belong to this application, throw error
                activeSession.AssertApplicationID(tag);

                tag.Remove();
                tag.Update();
                t.Commit();

                ClearGeofenceCache();

                m_nlog.Info("Removed TagID: {0}", iTagID);
            }
            catch (Exception ex)
            {
                // Rolls back first, so the transaction is closed even if logging fails.
                t.Rollback();
                m_nlog.Error("Could remove not GeofenceTag = {0}", iTagID);
                m_nlog.ErrorException(ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get all geofences Tags by application
        /// </summary>
        /// <param name="iApplicationID">(int) Application ID</param>
        /// <returns>(List<GeofenceTag>) List of GeofenceTags (bag model)</returns>
        public IEnumerable<GeofenceTag> GetTagsByApplication(int iApplicationID)
        {
            // Reads use GeofenceAuthorize with a single false flag instead of the three-flag check
            // used by the tag writers.
            Session activeSession = GetSession(iApplicationID);

            GeofenceAuthorize authorize =
                new GeofenceAuthorize(false);

            if (!authorize.Authorize(activeSession))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            IEnumerable<GeofenceTag> tags = null;
            try
            {
                GeofenceTagReader reader = new GeofenceTagReader();
                tags = reader.GetByApplication(iApplicationID, true);

                // A session with _EditGeofenceTags gets every tag. Without it, a session holding
                // _ReadGeofencesInTag gets only the tags that FilterAccessRestrictedObjects allows
                // for that privilege. A session with neither privilege gets the unfiltered list.
                if (!activeSession.CheckApplicationPrivilege("_EditGeofenceTags"))
                {
                    if (activeSession.CheckApplicationPrivilege("_ReadGeofencesInTag"))
                    {
                        tags = activeSession.FilterAccessRestrictedObjects<GeofenceTag>(
                                        "_ReadGeofencesInTag", tags);
                    }
                }
                
            }
            catch (Exception ex)
            {
                m_nlog.Error("Error GetGeofenceTags ApplicationID = {0}", iApplicationID);
                m_nlog.ErrorException(ex.Message, ex);
                // A bare throw sends the original exception on to the caller after it is logged.
                throw;
            }

            return tags;
        }

        /// <summary>
        /// Get Geofences in a Tag by Application
        /// </summary>
        /// <param name="iApplicationID">(int) Application ID</param>
        /// <param name="iTagID">(int) ID of a Geofence Tag</param>
        /// <returns>(WelmeRel.Online.Geofence.Geofence.GeofenceBag List<GeofenceBag>) List of GeofenceBags</returns>
        public IEnumerable<GeofenceBag> GetGeofencesByTag(int iApplicationID, int iTagID)
        {
            Session activeSession = GetSession(iApplicationID);

            GeofenceAuthorize authorize =
                new GeofenceAuthorize(false);

            if (!authorize.Authorize(activeSession))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            IEnumerable<GeofenceBag> list = null;
            try
            {
                GeofenceCollection collection = new GeofenceCollection();
                list = collection.GetForUIByTag(iTagID);
                // Keeps only the bags that FilterByApplication accepts for the session, with each
                // bag's own ApplicationID as the key.
                list = activeSession.FilterByApplication(list,
                    delegate(GeofenceBag gf)
                    {
                        return gf.ApplicationID;
                    });
            }
            catch (Exception ex)
            {
                // Unlike the other readers, this one only logs the error, so the method returns
                // list, which is still null if GetForUIByTag threw.
                m_nlog.Error("Error GetGeofenceByTags iTagID = {0}", iTagID);
                m_nlog.ErrorException(ex.Message, ex);
            }

            return list;
        }

        /// <summary>
        /// Get all Geofences of a Tag by Application
        /// </summary>
        /// <param name="iApplicationID">(int) Application ID</param>
        /// <returns>(WelmeRel.Online.Geofence.Geofence.GeofenceBag List<GeofenceBag>) List of GeofenceBags</returns>
        public IEnumerable<GeofenceBag> GetAllGeofences(int iApplicationID)
        {
            // Returns the application's geofences the session may see: all of them when the
            // session has any of the three broad privileges, otherwise only route geofences (with
            // _EditRouteGeofence) and geofences carrying a readable tag.
            Session activeSession = GetSession(iApplicationID);

            GeofenceAuthorize authorize =
                new GeofenceAuthorize(false);

            if (!authorize.Authorize(activeSession))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            List<GeofenceBag> list = new List<GeofenceBag>();
            try
            {
                GeofenceCollection collection = new GeofenceCollection();
                IEnumerable<GeofenceBag> allGeos = collection.GetForUIByApplication(iApplicationID);

                GeofenceTagReader reader = new GeofenceTagReader();
                if (activeSession.CheckApplicationPrivilege("_ReadGeofence") ||
                        activeSession.CheckApplicationPrivilege("_EditGeofence") ||
                        activeSession.CheckApplicationPrivilege("_EditGeofenceTags"))
                {
                    foreach (GeofenceBag geo in allGeos)
                        {
                            list.Add(geo);
                        }
                }
                else
                {
                    // Calls GetTagsByApplication, so the tag list is already narrowed by the
                    // session's _ReadGeofencesInTag access.
                    List<GeofenceTag> allTags =
                        new List<GeofenceTag>(GetTagsByApplication(iApplicationID));
                    foreach (GeofenceBag geo in allGeos)
                    {
                        // Route geofences are recognised by an exact match of the type name
                        // string.
                        if (activeSession.CheckApplicationPrivilege("_EditRouteGeofence") &&
                            geo.Type == "WelmeRel.Online.Geofence.RouteGeofence")
                        {
                            list.Add(geo);
                        }
                        else
                        {
                            // If GetTagsByApplication returns tags 5 and 7, a geofence tagged 7
                            // and 9 is added once, at tag 7, and one tagged only 9 is left out.
                            foreach (GeofenceTag tag in allTags)
                            {
                                if (geo.HasTag(tag.ID))
                                {
                                    list.Add(geo);
                                    // The break keeps a geofence with several readable tags from
                                    // being added more than once.
                                    break;
                                }
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                m_nlog.Error("Error GetAllGeofences iAppID = {0}", iApplicationID);
                m_nlog.ErrorException(ex.Message, ex);
                throw;
            }

            return list;
        }
        #endregion

        /// <summary>
        /// The instance writers call this only after committing, and it logs rather than throws, so
        /// a cache failure never undoes a stored change.
        /// </summary>
        public void ClearGeofenceCache()
        {
            try
            {
                // Clear cache in this process so queries are direct to DB. ClearSingleton also
                // mirrors the clear to the tracking server (GeofenceCache is no ICache, so the
                // _ICache command cannot clear it there).
                GeofenceCache.ClearSingleton();
            }
            catch (Exception ex)
            {
               // Log failure, but continue
               m_nlog.ErrorException(ex.GetType().ToString(), ex);
               m_nlog.Error("Could not send clear cache command for GeofenceCache, Message: {0}", ex.Message);
            }
        }

        #region Remove/Save
        /// <summary>
        /// Removes all the listed geofences in one AutoTransaction. Each one is loaded and checked
        /// for ownership before removal, and an exception at any ID leaves the block before Commit,
        /// so the cache is not cleared. An empty array commits nothing and still clears the cache.
        /// </summary>
        public void RemoveGeofences(int appId, int[] arrGeofenceIDs)
        {
            GeofenceAuthorize authorize =
                new GeofenceAuthorize(true);

            Session session = GetSession(appId);
            if (!authorize.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            using (AutoTransaction trans = new AutoTransaction())
            {
                foreach (int iID in arrGeofenceIDs)
                {
                    Geofence gf =
                        (Geofence)Geofence.CreateBoItem(
                        "geofence", "geofence_id", iID);

                    session.AssertApplicationID(gf);

                    gf.Remove();
                    gf.Update();
                }

                trans.Commit();

                ClearGeofenceCache();
            }
        }

        public List<GeofenceViewBag> SaveGeofences(int appId, List<GeofenceViewBag> geofences)
        {
            Session session = GetSession(appId);
            bool hasRouteGeofence = false;

            // Any item with a route shape sets the second authorization flag. For example, a list
            // with one circle and one route gives GeofenceAuthorize(true, true).
            foreach (var g in geofences)
                if (g.Shape.GetShapeType().CompareTo(typeof(RouteView).FullName)==0)
                { hasRouteGeofence = true; break; }

            GeofenceAuthorize authorize =
                new GeofenceAuthorize(true, hasRouteGeofence);

            if (!authorize.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation",
                                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            List<GeofenceViewBag> list = new List<GeofenceViewBag>();

            // The application's tags are read once, unfiltered by privilege, and shared by every
            // item so tag IDs resolve only to this application's tags.
            GeofenceTagReader reader = new GeofenceTagReader();
            List<GeofenceTag> listTags =
                new List<GeofenceTag>(reader.GetByApplication(appId));

            try
            {
                // All items are saved in one transaction, and the results keep the input order. If
                // an item throws, Commit is skipped, the cache is not cleared, and the exception
                // is logged and thrown again.
                using (AutoTransaction trans = new AutoTransaction())
                {
                    foreach (GeofenceViewBag item in geofences)
                    {
                        GeofenceViewBag resultitem = m_SaveGeofence(appId, session, listTags, item);
                        list.Add(resultitem);
                    }

                    trans.Commit();
                }

                ClearGeofenceCache();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.Message, ex);
                throw;
            }

            return list;
        }

        /// <summary>
        /// An ID above zero updates the stored geofence, and zero or less creates a new one of the
        /// shape's type owned by appId.
        /// </summary>
        private static GeofenceViewBag m_SaveGeofence(int appId, Session session, List<GeofenceTag> listTags, GeofenceViewBag item)
        {
            Geofence gf;
            if (item.ID > 0)
            {
                gf = (Geofence)Geofence.CreateBoItem(
                        "geofence", "geofence_id", item.ID);

                session.AssertApplicationID(gf);
                bool changedType = true;
                if (gf.Shape.GetType() == typeof(Circle))
                {
                    // Compares type names by converting the stored shape to its view type. For
                    // example, a stored Circle gives CircleView; if the incoming shape is a
                    // PolygonView, the names differ and the save throws.
                    changedType = !(gf.Shape.Cast<CircleView>().GetType().ToString().CompareTo(item.Shape.GetType().ToString())==0);
                }
                else if (gf.Shape.GetType() == typeof(Polygon))
                {
                    changedType = !(gf.Shape.Cast<PolygonView>().GetType().ToString().CompareTo(item.Shape.GetType().ToString())==0);
                }
                else if (gf.Shape.GetType() == typeof(Route))
                {
                    changedType = !(gf.Shape.Cast<RouteView>().GetType().ToString().CompareTo(item.Shape.GetType().ToString())==0);
                }


                // A stored shape that is not a Circle, Polygon or Route leaves changedType true,
                // so the save is refused.
                if (changedType)
                {
                    // Shape type changed (not previously supported!)
                    throw new InvalidOperationException(
                        string.Format("Cannot change geofence Shape type. ID: {0}", item.ID));
                }
            }
            else
            {
                gf = (Geofence)BOBase.CreateObject(item.Shape.GetShapeType());
                gf.ApplicationID = appId;
            }

            gf.PopulateBaseProperties(item.ToDictionary());
            List<int> listTagsAdded = new List<int>();
            // Tag IDs not found among the application's tags are skipped without error.
            foreach (int tagId in item.Tags)
            {
                GeofenceTag tag = listTags.Find(
                    delegate (GeofenceTag gt)
                    {
                        return gt.ID == tagId;
                    });

                if (tag != null)
                {
                    gf.Tags.Add(tag);
                    listTagsAdded.Add(tagId);
                }
            }

            // Remove any stale tags
            if (item.ID > 0)
                gf.Tags.RemoveAll(
                    delegate(GeofenceTag gt)
                    {
                        // For an existing geofence, any tag whose ID was not matched in this
                        // request is dropped. For example, stored tags 3 and 4 with request tags 4
                        // and 8 (8 unknown) leave only entries with ID 4.
                        return !listTagsAdded.Contains(gt.ID);
                    });

            m_nlog.Info("Save Geofence = {0}", gf);
            // Update runs inside the caller's AutoTransaction, so nothing is committed until
            // SaveGeofences commits.
            gf.Update();

            return
                m_GeofenceToViewObject(gf);
        }
        #endregion


        #region Conversions
        /// <summary>
        /// Builds the view shape from the exact runtime type, so a shape type other than these
        /// three gives a null Shape. Centre and vertices become PositionView objects through
        /// CastObject and CastList, and radii are copied as they are.
        /// </summary>
        private static GeofenceViewBag m_GeofenceToViewObject(Geofence gf)
        {
            ShapeView shape = null;
            if (gf.Shape.GetType() == typeof(WelmeRel.Online.Geofence.Circle))
            {
                shape = new CircleView()
                {
                    Center = (gf.Shape as WelmeRel.Online.Geofence.Circle).Center.Cast<PositionView>(),
                    Radius = (gf.Shape as WelmeRel.Online.Geofence.Circle).Radius
                };
            }
            else if (gf.Shape.GetType() == typeof(WelmeRel.Online.Geofence.Polygon))
            {
                shape = new PolygonView()
                {
                    Vertices = (gf.Shape as WelmeRel.Online.Geofence.Polygon).Vertices.Cast<PositionView>()
                };
            }
            else if (gf.Shape.GetType() == typeof(WelmeRel.Online.Geofence.Route))
            {
                shape = new RouteView()
                {
                    Vertices = (gf.Shape as WelmeRel.Online.Geofence.Route).Vertices.Cast<PositionView>(),
                    Radius = (gf.Shape as WelmeRel.Online.Geofence.Route).Radius
                };
            }

            // Tags carries only tag IDs from GetTagIds, not the tag objects.
            return
                new GeofenceViewBag()
                {
                    ID = gf.ID,
                    Name = gf.Name,
                    Shape = shape,
                    Tags = gf.GetTagIds()
                };
        }
        #endregion
    }
}
