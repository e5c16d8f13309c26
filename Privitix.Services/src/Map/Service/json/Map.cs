/*
 * Exposes the map administration operations as JSON-RPC methods. Each method builds a new
 * MapServiceBase through GetFacade and forwards its arguments, so privilege checks and database
 * work happen in that facade. Methods that only read are marked Idempotent, and methods that
 * change maps or libraries are not. The two methods that scan the disk first turn the
 * application's "~/Maps" folder into a physical path for the facade.
 */
using Privitix.Json.Rpc;
using System.Collections.Generic;
using Jayrock.JsonRpc;
using Privitix.Directory;
using Privitix.Map.Service;
using Privitix.DAO;
using System.Web;

namespace Privitix.Map.Service.json
{
	public class Map : JsonServiceBase
	{
		/// <summary>
		/// Idempotent appears on each method here that only reads; every method that writes uses a
		/// plain JsonRpcMethod.
		/// </summary>
		[JsonRpcMethod(Idempotent=true)]
		public MapSearch GetMaps(int appId)
		{
			return GetFacade().GetMaps(appId);
		}

		[JsonRpcMethod(Idempotent=true)]
		public MapSearch GetAllMaps(int appId)
		{
			return GetFacade().GetAllMaps(appId);
		}

		[JsonRpcMethod]
		public ImportMapDataResult RefreshMaps(int appId)
		{
            // The facade removes this physical root from each new map's XML directory to build its
            // "Maps/..." virtual path, so the root must point at the same folder the map files
            // were found in.
            string strPath = Server.MapPath("~/Maps");
			// Writes to the database when new maps are found, so it is not marked Idempotent;
			// calling it again imports nothing further.
			return GetFacade().RefreshMapData(appId, strPath, System.Web.HttpContext.Current);
		}

		[JsonRpcMethod(Idempotent = true)]
		public List<MapData> GetMissingMapData(int appId)
		{
            // This uses the same root as RefreshMaps, so it reports the maps that a refresh would
            // import.
            string strPath = Server.MapPath("~/Maps");
			return GetFacade().GetMissingMapData(appId, strPath);
		}

		[JsonRpcMethod(Idempotent=true)]
		public MapDataSearch GetOrphanMapData(int appId)
		{
			return GetFacade().GetOrphanMapData(appId);
		}

		[JsonRpcMethod(Idempotent=true)]
		public MapDataSearch GetUsedMapData(int appId)
		{
			return GetFacade().GetUsedMapData(appId);
		}

		[JsonRpcMethod(Idempotent=true)]
		public MapDataSearch GetAllMapData(int appId)
		{
			return GetFacade().GetAllMapData(appId);
		}

		[JsonRpcMethod]
		public void ResolveMissingZoomLevels(int appId, int[] arrMapLibId)
		{
			GetFacade().ResolveMissingZoomLevels(appId, arrMapLibId);
		}

		[JsonRpcMethod]
		public void DeleteMapData(int appId, int mapDataId)
		{
			// The single id is wrapped in a one-element array so that both delete endpoints share
			// the facade's loop.
			GetFacade().DeleteMapData(appId, new int[] { mapDataId });
		}

		[JsonRpcMethod]
		public void DeleteMapDataArr(int appId, int[] arrMapDataId)
		{
			GetFacade().DeleteMapData(appId, arrMapDataId);
		}

		[JsonRpcMethod]
		public void DeleteMapLib(int appId, int mapLibId)
		{
			GetFacade().DeleteMapLib(appId, mapLibId);
		}

		/// <summary>
		/// Each call creates another library, so repeating the same call produces duplicates;
		/// the method is not marked Idempotent.
		/// </summary>
		[JsonRpcMethod]
		public int CreateMapLib(int appId, string strMapLibName)
		{
			return GetFacade().CreateMapLib(appId, strMapLibName);
		}

		[JsonRpcMethod]
		public void SetMapLibName(int appId, int mapLibId, string mapLibName)
		{
			GetFacade().SetMapLibName(appId, mapLibId, mapLibName);
		}

		[JsonRpcMethod]
		public void SetMapDataName(int appId, int mapDataId, string mapDataName)
		{
			GetFacade().SetMapDataName(appId, mapDataId, mapDataName);
		}

		[JsonRpcMethod(Idempotent=true)]
		public MapSearch GetMapsByMapData(int appId, int mapDataId)
		{
			return GetFacade().GetMapsByMapData(appId, mapDataId);
		}

		[JsonRpcMethod(Idempotent=true)]
		public MapSearch GetMapsByMapDataArr(int appId, int[] mapDataId)
		{
			return GetFacade().GetMapsByMapDataArr(appId, mapDataId);
		}

		[JsonRpcMethod]
		public void AddMapData(int appId, int mapLibId, int mapDataId, int zoomLevel)
		{
			GetFacade().AddMapData(appId, mapLibId, mapDataId, zoomLevel);
		}

		[JsonRpcMethod]
		public void AddMapDataArr(int appId, int mapLibId, int[] mapDataIds)
		{
			// Zoom levels follow the array order: for [7, 3], map data 7 is added at level 1 and 3
			// at level 2.
			GetFacade().AddMapDataArr(appId, mapLibId, mapDataIds);
		}

		[JsonRpcMethod]
		public void RemoveMapData(int appId, int mapLibId, int mapDataId)
		{
			GetFacade().RemoveMapData(appId, mapLibId, mapDataId);
		}

		[JsonRpcMethod]
		public void ClearMapLib(int appId, int mapLibId)
		{
			GetFacade().ClearMapLib(appId, mapLibId);
		}
		
		protected MapServiceBase GetFacade()
		{
			// A new facade is created for every call, and it reads the session from the current
			// request's cookie.
			return new MapServiceBase();
		}
	}
}
