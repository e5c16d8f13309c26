/*
 * Service operations for geofences and geofence tags. Each public method first resolves a Session
 * for the application ID and checks a GeofenceAuthorize rule, throwing an AuthorizationException
 * if it fails. Writes run inside a transaction and call ClearGeofenceCache only after the commit.
 * Reads narrow their results by the session's application privileges. The private static helpers
 * check application ownership, save a single geofence and convert it to a view bag.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Geofence;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Web.Services;
using WelmeRel.Online.Geofence.Security;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.Directory.ViewBags;
using System.Collections;

namespace WelmeRel.Online.Services.Directory
{
    using Geofence = WelmeRel.Online.Geofence.Geofence;
    using AuthorizationException = Privitix.Directory.Security.AuthorizationException;
    /// <summary>
    /// Service facade for geofences and geofence tags
    /// </summary>
    public abstract class GeofenceFacade : ServiceFacadeBase
    {
		#region Protected members

		/// <summary>
		/// One static logger is shared by every instance and by the static helpers, so log entries
		/// from all calls appear under this class.
		/// </summary>
		protected static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		#endregion
		#region Public static members

		/// <summary>
		/// Static core of AddTag that does no authorization or ownership check of its own, so
		/// callers must do both first. A blank or whitespace-only name throws a localized
		/// ArgumentException from inside the try, so it is logged and the transaction is rolled
		/// back like any other failure.
		/// </summary>
		public static GeofenceTag _AddTag(string strName, string strDescription, int iApplicationID, bool bAlwaysVisible, bool bUseInGeocoding, string strColor, IEnumerable<int> arrGeofences)
		{
			GeofenceTagWriter newTag = new GeofenceTagWriter();
			// The transaction is started before the try so the catch block can always roll it
			// back.
			Transaction transaction = Transaction.BeginTransaction();
			try
			{
				//Special case validation
				if (strName == null || strName.Trim() == string.Empty)
					throw new ArgumentException(Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["GMC_ERROR_BLANK_NAME"]);

				//Set the name and description
				newTag.Name = strName;
				newTag.Description = strDescription;
				newTag.ApplicationID = iApplicationID;
				// A null geofence list is allowed and creates a tag with no geofences attached.
				if (arrGeofences != null)
				{
					foreach (int id in arrGeofences)
					{
						m_nlog.Info("Adding GeofenceID = {0} to new Tag = {1}", id, strName);
						newTag.GeofencesIDs.Add(id);
					}
				}
				newTag.AlwaysVisible = bAlwaysVisible;
				newTag.UseInGeocoding = bUseInGeocoding;
				newTag.Color = strColor;
				// The tag is persisted before the commit, and the returned tag is built from the
				// writer only after a successful commit.
				newTag.Update();
				transaction.Commit();
				m_nlog.Info("New GeofenceTag created: {0}", newTag);
			}
			catch (Exception ex)
			{
				m_nlog.Error("Could not create GeofenceTag. Name = {0}, Description = {1}, ApplicationID = {2} GeofenceIDs = {3}", strName, strDescription, iApplicationID, arrGeofences);
				m_nlog.ErrorException(ex.Message, ex);
				transaction.Rollback();
				throw ex;
			}
			return newTag.ToTag();
		}
		
		#endregion

		#region webMethods
		/// <summary>
		/// The geofence IDs are checked against the session's application before the tag is
		/// created, so a foreign geofence ID aborts the call before any transaction begins.
		/// </summary>
		public GeofenceTag AddTag(string strName, string strDescription, int iApplicationID, bool bAlwaysVisible, bool bUseInGeocoding, string strColor, IEnumerable<int> arrGeofences)
		{
			m_nlog.Info("Add new GeofenceTag. Name = {0}, Application = {1}", strName, iApplicationID);
			Session session = GetSession(iApplicationID);
			GeofenceAuthorize authorize = new GeofenceAuthorize(false, false, true);
			if (!authorize.Authorize(session))
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			m_AssertGeofencesInApplication(session, arrGeofences);
			GeofenceTag newTag = _AddTag(strName, strDescription, iApplicationID, bAlwaysVisible, bUseInGeocoding, strColor, arrGeofences);
			// Runs only after _AddTag has committed, because a failure rethrows before this line.
			ClearGeofenceCache();
			return newTag;
		}

		/// <summary>
		/// A null name, description, color or geofence list leaves that field unchanged, but both
		/// boolean flags are always overwritten. For example, passing null names with
		/// bAlwaysVisible false keeps the name and hides the tag.
		/// </summary>
		public GeofenceTag EditTag(int iApplicationID, int iTagID, string strNewName, string strNewDescription, bool bAlwaysVisible, bool bUseInGeocoding, string strColor, IEnumerable<int> arrNewGeofences)
		{
			Session session = GetSession(iApplicationID);
			GeofenceAuthorize authorize = new GeofenceAuthorize(false,false, true);
			if (!authorize.Authorize(session))
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			GeofenceTagWriter tag = new GeofenceTagWriter();
			Transaction transaction = tag.BeginTransaction();
			try
			{
				tag.LoadByID(iTagID);
				// The loaded tag must belong to the session's application before any field is
				// changed.
				session.AssertApplicationID(tag);
				if (strNewName != null)
					tag.Name = strNewName;
				if (strNewDescription != null)
					tag.Description = strNewDescription;
				// A non-null list replaces the whole membership. An empty list removes every
				// geofence from the tag, while null keeps the current set.
				if (arrNewGeofences != null)
				{
					m_AssertGeofencesInApplication(session, arrNewGeofences);
					tag.GeofencesIDs.Clear();
					tag.GeofencesIDs.AddRange(arrNewGeofences);
				}
				tag.AlwaysVisible = bAlwaysVisible;
				tag.UseInGeocoding = bUseInGeocoding;
				if (strColor != null)
					tag.Color = strColor;
				tag.Update();
				transaction.Commit();

				ClearGeofenceCache();
				m_nlog.Info("GeofenceTag saved: {0}", tag);
			}
			catch (Exception ex)
			{
				m_nlog.Error("Could not edit GeofenceTag. Name = {0}, Description = {1}, GeofenceIDs = {2}", strNewName, strNewDescription, arrNewGeofences);
				m_nlog.ErrorException(ex.Message, ex);
				transaction.Rollback();
				throw ex;
			}
			return tag.ToTag();
		}

		/// <summary>
		/// Removes a tag.
		/// </summary>
		/// <param name="iTagID">The tag ID</param>
		public void RemoveTag(int iApplicationID, int iTagID)
		{
			Session session = GetSession(iApplicationID);
			GeofenceAuthorize authorize = new GeofenceAuthorize(false, false, true);
			if (!authorize.Authorize(session))
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			GeofenceTagWriter tag = new GeofenceTagWriter();
			Transaction transaction = tag.BeginTransaction();
			try
			{
				tag.LoadByID(iTagID);
				session.AssertApplicationID(tag);
				// Remove and then Update are both called inside the transaction, and the cache is
				// cleared only once the commit succeeds.
				tag.Remove();
				tag.Update();
				transaction.Commit();
				ClearGeofenceCache();

				m_nlog.Info("Removed TagID: {0}", iTagID);
			}
			catch (Exception ex)
			{
				transaction.Rollback();
				m_nlog.Error("Could remove not GeofenceTag = {0}", iTagID);
				m_nlog.ErrorException(ex.Message, ex);
				throw ex;
			}

		}

		/// <summary>
		/// Gets the specified geofence tags.
		/// </summary>
		/// <returns>Array of tags belonging to current application</returns>
		public IEnumerable<GeofenceTag> GetTagsByApplication(int iApplicationID)
		{
			Session session = GetSession(iApplicationID);
			GeofenceAuthorize authorize = new GeofenceAuthorize(false);
			if (!authorize.Authorize(session))
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			IEnumerable<GeofenceTag> arrTags = null;
			try
			{
				GeofenceTagReader reader = new GeofenceTagReader();
				arrTags = reader.GetByApplication(iApplicationID, true);

				// Filtering applies only to users without _EditGeofenceTags who do hold
				// _ReadGeofencesInTag. Users with edit rights, or users with neither privilege,
				// get the full application list.
				if (!session.CheckApplicationPrivilege("_EditGeofenceTags"))
				{
					//No edit rights, check if need to hide tags that are not accessible to the user
					if (session.CheckApplicationPrivilege("_ReadGeofencesInTag"))
					{
						arrTags = session.FilterAccessRestrictedObjects<GeofenceTag>("_ReadGeofencesInTag", arrTags);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and rethrown.
				m_nlog.Error("Error GetGeofenceTags ApplicationID = {0}", iApplicationID);
				m_nlog.ErrorException(ex.Message, ex);
				throw;
			}

			return arrTags;
		}

		public IEnumerable<GeofenceBag> GetGeofencesByTag(int iApplicationID, int iTagID)
		{
			Session session = GetSession(iApplicationID);
			GeofenceAuthorize authorize = new GeofenceAuthorize(false);
			if (!authorize.Authorize(session))
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			// The tag must be one of the application's tags. An unknown ID or a tag from another
			// application is reported as an authorization failure rather than as not found.
			List<GeofenceTag> listAppTags = new List<GeofenceTag>(new GeofenceTagReader().GetByApplication(iApplicationID));
			if (listAppTags.Find(delegate(GeofenceTag t) { return t.ID == iTagID; }) == null)
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			IEnumerable<GeofenceBag> geofences = null;
			try
			{
				GeofenceCollection geofenceCol = new GeofenceCollection();
				geofences = geofenceCol.GetForUIByTag(iTagID);
				session.FilterByApplication(geofences, delegate(GeofenceBag gf) { return gf.ApplicationID; });
			}
			catch (Exception ex)
			{
				m_nlog.Error("Error GetGeofenceByTags iTagID = {0}", iTagID);
				m_nlog.ErrorException(ex.Message, ex);
			}

			return geofences;
		}

		/// <summary>
		/// Users who may read or edit geofences but cannot edit tags see only the geofences
		/// reachable through the tags visible to them. Everyone else who passes authorization gets
		/// every geofence of the application.
		/// </summary>
		public IEnumerable<GeofenceBag> GetAllGeofences(int iApplicationID)
		{
			Session session = GetSession(iApplicationID);
			GeofenceAuthorize authorize = new GeofenceAuthorize(false);
			if (!authorize.Authorize(session))
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
			List<GeofenceBag> geofences = new List<GeofenceBag>();

			try
			{
				GeofenceCollection geofenceCol = new GeofenceCollection();
				IEnumerable<GeofenceBag> list = geofenceCol.GetForUIByApplication(iApplicationID);

				GeofenceTagReader reader = new GeofenceTagReader();

				if ((session.CheckApplicationPrivilege("_ReadGeofence") || session.CheckApplicationPrivilege("_EditGeofence")) && !session.CheckApplicationPrivilege("_EditGeofenceTags"))
				{
					// GetTagsByApplication repeats the authorization and applies the
					// _ReadGeofencesInTag filtering. Copying its result into a List enumerates it
					// once instead of once per geofence.
					IEnumerable<GeofenceTag> tags = new List<GeofenceTag>(GetTagsByApplication(iApplicationID));
					foreach (GeofenceBag gf in list)
					{
						// The type check compares against the full type name of RouteGeofence.
						// Route geofences are included without any tag check when the user holds
						// _EditRouteGeofence.
						if (session.CheckApplicationPrivilege("_EditRouteGeofence") && gf.Type == typeof(RouteGeofence).ToString())
						{
							//it is a route geofence and user has a right to edit route geofences
							geofences.Add(gf);
						}
						else
						{
							// Example: a geofence tagged {3, 7} with visible tags {7} is added
							// once when tag 7 matches. A geofence with no visible tag is skipped.
							foreach (GeofenceTag tag in tags)
							{
								if (gf.HasTag(tag.ID))
								{
									//Exists in the current Tag, include it to the result
									geofences.Add(gf);

									//We know that it exists in at least one, move on to next geofence
									break;
								}
							}
						}
					}
				}
				else
				{
					foreach (GeofenceBag gf in list)
					{
						geofences.Add(gf);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and rethrown.
				m_nlog.Error("Error GetAllGeofences iAppID = {0}", iApplicationID);
				m_nlog.ErrorException(ex.Message, ex);
				throw;
			}
			return geofences;
		}

        /// <summary>
        /// Every write in this class calls this after its commit, so readers of GeofenceCache do
        /// not keep geofence data from before the write.
        /// </summary>
        public void ClearGeofenceCache()
        {
            GeofenceCache.ClearSingleton();
        }

        /// <summary>
        /// All removals share one AutoTransaction. If any ID belongs to another application,
        /// AssertApplicationID throws before Commit and before the cache is cleared.
        /// </summary>
        public void RemoveGeofences(int appId, int[] arrGeofenceIDs) {
            GeofenceAuthorize authorize = new GeofenceAuthorize(true);
            Session session = GetSession(appId);
            if (!authorize.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            using (AutoTransaction t = new AutoTransaction())
            {
                foreach (int iGeofenceID in arrGeofenceIDs)
                {
                    Geofence gf = (Geofence)BOItem.CreateBoItem("geofence", "geofence_id", iGeofenceID);
                    session.AssertApplicationID(gf);
                    gf.Remove();
                    gf.Update();
                }
                t.Commit();
                ClearGeofenceCache();
            }
        }

        public List<GeofenceViewBag> SaveGeofences(int appId, List<GeofenceViewBag> geofences)
        {
            Session session = GetSession(appId);
            
            //Check if there is need to verify Route geofence rights
            bool bCheckRouteRights = false;
            // A single item whose shape is a RouteView is enough to require route rights for the
            // whole batch.
            foreach (GeofenceViewBag item in geofences)
            {
                if (item.Shape.GetShapeType().CompareTo(typeof(WelmeRel.Online.Directory.ViewBags.RouteView).FullName) == 0)
                {
                    bCheckRouteRights = true;
                    break;
                }
            }
            
            GeofenceAuthorize authorize = new GeofenceAuthorize(true, bCheckRouteRights);
            if (!authorize.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            List<GeofenceViewBag> gfList = new List<GeofenceViewBag>();
            // The application's tags are read once, before the transaction, and shared by every
            // item so each save can validate its tag IDs without another query.
            List<GeofenceTag> listAllTags = new List<GeofenceTag>(new GeofenceTagReader().GetByApplication(appId));
            try
            {
                using (AutoTransaction autoTransaction = new AutoTransaction())
                {
                    foreach (GeofenceViewBag item in geofences)
                    {
                        // The items are saved in input order, and the returned list keeps that
                        // order with the saved state of each geofence.
                        GeofenceViewBag gf = m_SaveGeofence(appId, session, listAllTags, item);
                        gfList.Add(gf);
                    }
                    autoTransaction.Commit();
                }
                
                ClearGeofenceCache();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.Message, ex);
                throw;
            }
            return gfList;
        }

        /// <summary>
        /// An ID greater than zero loads an existing geofence, which must belong to the session's
        /// application. Zero or a negative ID creates a new one from the shape type name and
        /// assigns it to appId.
        /// </summary>
        private static GeofenceViewBag m_SaveGeofence(int appId, Session session, List<GeofenceTag> listTags, GeofenceViewBag item)
        {
            Geofence gf;
            if (item.ID > 0)
            {
                gf = (Geofence)BOItem.CreateBoItem("geofence", "geofence_id", item.ID);
                session.AssertApplicationID(gf);
                // The stored shape's view type must match the incoming shape's view type. For
                // example, a saved circle cannot be resubmitted as a polygon.
                if (ShapeView.New(gf.Shape).GetType() != item.Shape.GetType())
                {
                    throw new InvalidOperationException(String.Format("Cannot change geofence Shape type. ID: {0}", item.ID));
                }
            }
            else
            {
                gf = (Geofence)BOBase.CreateObject(item.Shape.GetShapeType());
                gf.ApplicationID = appId;
            }
            gf.PopulateBaseProperties(item.ToDictionary());

            List<int> listTagsAdded = new List<int>();
            // Tag IDs not found among the application's tags are silently ignored. Only the
            // accepted IDs are recorded in listTagsAdded.
            foreach(int tagId in item.Tags) {
                GeofenceTag gt = listTags.Find(delegate(GeofenceTag i){ return i.ID == tagId; });
                if (gt != null)
                {
                    gf.Tags.Add(gt);
                    listTagsAdded.Add(tagId);
                }
            }
            //Removes non included tags in editing
            if (item.ID > 0)
            {
                // Example: an existing geofence tagged {1, 2} receives item.Tags {2, 5}, and the
                // application has tags {1, 2}. Tag 5 is ignored, only 2 is accepted, so tag 1 is
                // removed here and tag 2 remains.
                gf.Tags.RemoveAll(delegate(GeofenceTag i) { return !listTagsAdded.Contains(i.ID); });
            }
        
            m_nlog.Info("Save Geofence = {0}", gf);
            gf.Update();
            return m_GeofenceToViewObject(gf);
        }

        /// <summary>
        /// A null list means there is nothing to check. Otherwise each geofence is loaded and the
        /// first one owned by another application throws, and no later IDs are examined.
        /// </summary>
        private static void m_AssertGeofencesInApplication(Session session, IEnumerable<int> arrGeofenceIDs)
        {
            if (arrGeofenceIDs == null)
                return;
            foreach (int iGeofenceID in arrGeofenceIDs)
            {
                Geofence gf = (Geofence)BOItem.CreateBoItem("geofence", "geofence_id", iGeofenceID);
                session.AssertApplicationID(gf);
            }
        }

        /// <summary>
        /// Only circle, polygon and route shapes are mapped to a view. Any other shape type leaves
        /// Shape null in the result.
        /// </summary>
        private static GeofenceViewBag m_GeofenceToViewObject(Geofence gf) {
            ShapeView svShape = null;
            if (gf.Shape is Circle)
            {
                svShape = new CircleView(gf.Shape as Circle);
            }
            else if (gf.Shape is Polygon)
            {
                svShape = new PolygonView(gf.Shape as Polygon);
            }
            else if (gf.Shape is Route)
            {
                svShape = new RouteView(gf.Shape as Route);
            }

            // Only the ID, name, shape and tag IDs are copied into the view bag.
            GeofenceViewBag itemOfv = new GeofenceViewBag();
            itemOfv.ID = gf.ID;
            itemOfv.Name = gf.Name;
            itemOfv.Shape = svShape;
            itemOfv.Tags = gf.GetTagIds();
            return itemOfv;
        }

		#endregion
    }
}
