using System;
using System.Web;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.DAO;
using System.Collections.Generic;

namespace Privitix.Map.Service
{
	/// <summary>
	/// Facade behind the JSON-RPC endpoints. Every public operation except GetMaps first resolves
	/// the caller's session and requires the _SiteAdminUILogin application privilege, throwing
	/// AuthorizationException before any data is read or changed.
	/// </summary>
	public class MapServiceBase : Privitix.Web.Services.ServiceFacadeBase
	{
		/// <summary>
		/// Get copy of all MapSearch included attribut and data.
		/// </summary>
		/// <param name="iAppID">Requester's application id.</param>
		/// <returns>A copy of MapSearch</returns>
		public MapSearch GetMaps(int iAppID)
		{
			// No privilege check here, unlike every other operation in this class; the session is
			// passed on to MapManager instead.
			return MapManager.GetMaps(iAppID, GetSession(iAppID));
		}

		/// <summary>
		/// Read files from "maps" directory, compare it with exist data and import new
		/// maps.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="strPath">Path for Maps</param>
		public ImportMapDataResult RefreshMapData(int iApplicationID, string strPath, HttpContext context)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required", 
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			// Only the maps reported as new get a virtual path below; maps that already existed
			// keep whatever path they had.
			ImportMapDataResult ret = MapManager.RefreshMapData(strPath);

			foreach (MapData md in ret.NewMapData)
			{
				string xmlpath = md.XmlFilePath;
				// Cuts the file name off the XML path. The path must contain a directory separator,
				// otherwise LastIndexOf returns -1 and Substring throws.
				string singledir = xmlpath.Substring(0, xmlpath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
				// Removes the physical root and turns directory separators into URL slashes. Replace
				// removes every occurrence of strPath, and the match is case-sensitive, so a root
				// written with different casing is left in place.
				string virtualpath = singledir.Replace(strPath, String.Empty).Replace(System.IO.Path.DirectorySeparatorChar, '/');

				// The root is stripped without its trailing separator, so a leading slash remains
				// and must go before prefixing. Example: root C:\site\Maps, folder
				// C:\site\Maps\north\a gives "/north/a", then "north/a", then "Maps/north/a".
				virtualpath = virtualpath.TrimStart('/');
				// A file directly in the root folder ends up as "Maps/" with a trailing slash.
				md.VirtualPath = ("Maps/" + virtualpath);
				// Each new map is saved one at a time; if one Update throws, the ones before it
				// are already stored and the rest are skipped.
				md.Update();
			}
			return ret;
		}

		/// <summary>
		/// Read files from "maps" directory, compare it with exist data and return missing maps.
		/// Doesn't import maps.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="strPath">Path for Maps</param>
		public List<MapData> GetMissingMapData(int iApplicationID, string strPath)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			// Read-only counterpart of RefreshMapData: same comparison, but nothing is imported or
			// updated.
			return MapManager.GetMissingMapData(strPath);
		}

		/// <summary>
		/// Get copy of MapData from database that doesn't exist on server ("maps" directory).
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <returns>MapData</returns>
		public MapDataSearch GetOrphanMapData(int iApplicationID)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapDataSearch mds = new MapDataSearch();
			mds.LoadOrphanMapData();
			return mds;
		}

		/// <summary>
		/// Get copy of MapData from database that are used by existing MapLib.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <returns>MapData</returns>
		public MapDataSearch GetUsedMapData(int iApplicationID)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapDataSearch mds = new MapDataSearch();
			mds.LoadUsedMapData();
			return mds;

		}

		/// <summary>
		/// Get copy of all MapData from database.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <returns>MapData</returns>
		public MapDataSearch GetAllMapData(int iApplicationID)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapDataSearch mds = new MapDataSearch();
			mds.LoadAllMapData();
			return mds;
		}
		
		/// <summary>
		/// Resolve missing ZoomLevels
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="iArrMapLibId">array of MapLibId</param>
		public void ResolveMissingZoomLevels(int iApplicationID, int[] iArrMapLibId)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			// Each library is loaded, fixed and saved on its own, so a failure partway leaves the
			// earlier libraries already updated. A null array throws after the privilege check.
			for (int i = 0; i < iArrMapLibId.Length; i++)
			{
				MapLib ml = new MapLib();
				ml.LoadByID(iArrMapLibId[i]);
				ml.ResolveMissingZoomLevels();					
				ml.Update();
			}
		}
		
		
		/// <summary>
		/// Removes multiple instances of MapData from database.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="arrMapDataId">Integer arr containing MapDataId</param>
		public void DeleteMapData(int iApplicationID, int[] arrMapDataId)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			for (int i = 0; i < arrMapDataId.Length; i++)
			{
				// Remove marks the record and Update saves the change; the record is deleted only
				// after both calls. Items before a failing id stay deleted.
				MapData md = new MapData();
				md.LoadByID(arrMapDataId[i]);
				md.Remove();
				md.Update();
			}
		}	

		/// <summary>
		/// Removes MapLib from database.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="iMapLibId">MapLibId</param>
		public void DeleteMapLib(int iApplicationID, int iMapLibId)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			// Remove followed by Update, as in DeleteMapData.
			MapLib ml = new MapLib();			
			ml.LoadByID(iMapLibId);
			ml.Remove();
			ml.Update();
		}

		/// <summary>
		/// Create a MapLib in database and returns the index of this MapLib.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="strMapLibName">New name for the reloaded Map</param>
		/// <returns>MapLibId</returns>
		public int CreateMapLib(int iApplicationID, string strMapLibName)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			// The ID is read after Update, since the new library only gets it when it is saved.
			MapLib ml = new MapLib();
			ml.Name = strMapLibName;			
			ml.Update();
			return ml.ID;
		}

		/// <summary>
		/// Changes the name of a MapLib.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="iMapLibId">MapLibId</param>
		/// <param name="strMapLibName">New name for the reloaded Map</param>
		public void SetMapLibName(int iApplicationID, int iMapLibId, string strMapLibName)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapLib ml = new MapLib();
			ml.LoadByID(iMapLibId);
			ml.Name = strMapLibName;			
			ml.Update();
		}

		/// <summary>
		/// Changes the name of a MapData.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="iMapDataId">MapDataId</param>
		/// <param name="strMapDataName">New name for the reloaded Map</param>
		public void SetMapDataName(int iApplicationID, int iMapDataId, string strMapDataName)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapData md = new MapData();
			md.LoadByID(iMapDataId);
			md.Name = strMapDataName;			
			md.Update();
		}
				
		/// <summary>
		/// Gets all MapLibs consisting of a specific MapData.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="iMapLibId">MapDataId</param>
		/// <returns>MapSearch</returns>
		public MapSearch GetMapsByMapData(int iApplicationID, int iMapLibId)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			// The parameter is named iMapLibId but is passed on as a MapData id.
			MapSearch ms = new MapSearch();
			ms.LoadByMapDataId(iMapLibId);
			return ms;
		}

		/// <summary>
		/// Gets all MapLibs consisting of a set of specific MapData.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="iMapDataId">arr of MapDataIds</param>
		/// <returns>MapSearch</returns>
		public MapSearch GetMapsByMapDataArr(int iApplicationID, int[] iMapDataId)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapSearch ms = new MapSearch();
			ms.LoadByMapDataIdArr(iMapDataId);
			return ms;
		}

		/// <summary>
		/// Returns all MapLibs in database.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <returns>MapSearch</returns>
		public MapSearch GetAllMaps(int iApplicationID)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapSearch ms = new MapSearch();
			ms.LoadAll();
			return ms;
		}

		/// <summary>
		/// Adds a MapData to a MapLib with a specific zoom level.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="iMapLibId">MapLibId</param>
		/// <param name="iMapDataId">MapDataId</param>
		/// <param name="iZoomLevel">Map Zoom Level</param>
		public void AddMapData(int iApplicationID, int iMapLibId, int iMapDataId, int iZoomLevel)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapLib ml = new MapLib();
			ml.LoadByID(iMapLibId);

			MapData md = new MapData();
			md.LoadByID(iMapDataId);

			// Both records are loaded before linking, so the MapData is linked to the library as a
			// loaded object rather than by a bare id.
			ml.AddMapData(md, iZoomLevel);
			ml.Update();			
		}

		/// <summary>
		/// Adds a arr of MapData to a MapLib. Zoom level is based on arr order. first == 1.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="iMapLibId">MapLibId</param>
		/// <param name="arrMapDataId">arr of MapDataId</param>
		public void AddMapDataArr(int iApplicationID, int iMapLibId, int[] arrMapDataId)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapLib ml = new MapLib();
			ml.LoadByID(iMapLibId);

			// Zoom levels come from array position, starting at 1: for ids [7, 3, 9], map 7 goes
			// to level 1, 3 to level 2 and 9 to level 3. An empty array adds nothing, but the
			// library is still saved.
			for (int i = 0; i < arrMapDataId.Length; i++)
			{
				MapData md = new MapData();
				md.LoadByID(arrMapDataId[i]);

				ml.AddMapData(md, i+1);
			}
			// A single save after the loop, so the library is not saved at all if loading any id
			// throws.
			ml.Update();
		}

		/// <summary>
		/// Removes a MapData from a MapLib.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="iMapLibId">MapLibId</param>
		/// <param name="iMapDataId">MapDataId</param>
		public void RemoveMapData(int iApplicationID, int iMapLibId, int iMapDataId)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapLib ml = new MapLib();
			ml.LoadByID(iMapLibId);

			MapData md = new MapData();
			md.LoadByID(iMapDataId);

			ml.RemoveMapData(md);
			ml.Update();			
		}

		/// <summary>
		/// Removes all MapData from a MapLib.
		/// </summary>
		/// <param name="iApplicationID">Requester's application id.</param>
		/// <param name="iMapLibId">MapLibId</param>
		public void ClearMapLib(int iApplicationID, int iMapLibId)
		{
			ISession session = GetSession(iApplicationID);
			if (!session.CheckApplicationPrivilege("_SiteAdminUILogin"))
				throw new AuthorizationException("You have insufficient rights to perform this operation. _SiteAdminUILogin required",
					AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

			MapLib ml = new MapLib();
			ml.LoadByID(iMapLibId);
			ml.ClearMapLib();			
			ml.Update();			
		}

		/// <summary>
		/// The session id comes from the request cookie of the current HTTP context, so this works
		/// only inside a web request.
		/// </summary>
		protected override int GetSessionID
		{
			get
			{
				return Privitix.Web.SessionCookie.Get(HttpContext.Current).SessionID;
			}
		}
	}
};
