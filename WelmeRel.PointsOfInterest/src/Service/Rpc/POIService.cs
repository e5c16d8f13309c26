/*
 * Exposes the points-of-interest operations to JSON-RPC clients under the "PointsOfInterest"
 * namespace. Each method turns any JSON object arguments into typed positions, locations or
 * categories, then forwards everything, including the application ID, to one facade that the
 * handler builds on first use from its session ID. Methods that only read are marked idempotent,
 * while those that save, remove or clear are not. Each method returns whatever the facade returns,
 * so rules about access and results sit in the facade.
 */
using System.Web;
using System.Web.SessionState;

using Jayrock.Json;
using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;

using Privitix.Geo;
using Privitix.Serialization;

using WelmeRel.CustomFields;

using Privitix.Reflection;
using WelmeRel.Online.Net.Http.Rpc;

namespace WelmeRel.PointsOfInterest.Service.Rpc
{
	/// 
	/// <summary>
	/// POIService rpc handler class
	/// </summary>
	/// 
	[Loadable(Description = "POI RPC Service")]
	[MigratedService]
	public class POIService : RpcHandler
	{
		/// <summary>
		/// The JSON-RPC namespace clients use to reach these methods.
		/// </summary>
		public override string Namespace { get{ return "PointsOfInterest"; } }

		/// <summary>
		/// Built on first use from the handler's session ID and reused for the rest of this
		/// handler's lifetime.
		/// </summary>
		PointsOfInterestFacade _facade;



		#region methods

		/// 
		/// <summary>
		/// Get the facade to write out the response
		/// </summary>
		/// 
		public PointsOfInterestFacade Facade { get { return _facade ?? (_facade = new PointsOfInterestFacade((int)base.SessionID)); } }


		/// <summary>
		/// Idempotent = true tells Jayrock the call has no side effects, so the handler may also
		/// accept it over HTTP GET, which is why it is set only on the read methods here.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper QueryLocations(int appId, string strQuery)
		{
			// The query string is passed as it stands; any parsing happens in the facade.
			return Facade.QueryLocations(appId, strQuery);
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetLocations(int appId,
		                                         JsonObject joMin,
		                                         JsonObject joMax,
		                                         JsonObject joCenter,
		                                         int iZoom,
		                                         int[] arrCategoryIDs,
		                                         int iOffset)
		{
			// The min, max and center corners come as JSON objects and are turned into Positions
			// before the facade query.
			Position min = Json.Deserialize<Position>(joMin);
			Position max = Json.Deserialize<Position>(joMax);
			Position center = Json.Deserialize<Position>(joCenter);
			
			// The zoom level, category IDs and offset go to the facade unchanged along with the
			// three converted positions.
			return Facade.GetLocations(appId, min, max, center, iZoom, arrCategoryIDs, iOffset);
		}

		/// <summary>
		/// Left without Idempotent because it writes the category's custom field template.
		/// </summary>
		[JsonRpcMethod]
		public SerializationWrapper SavePoiCategoryCustomFields(int appId, int iLocationCategoryID, WelmeRel.CustomFields.CustomFieldTemplateItemBag[] customFieldDesignerItems)
		{
			return Facade.SavePoiCategoryCustomFields(appId, iLocationCategoryID, customFieldDesignerItems);
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetCategoryCustomFields(int appId, int iLocationCategoryID)
		{
			return Facade.GetCategoryCustomFields(appId, iLocationCategoryID);
		}

		[JsonRpcMethod]
		public SerializationWrapper SaveLocation(             int appId,
		                                         JsonObject jo,
		                                         string strCategoryName)
		{
			// Clients send the location as JSON; the category name is passed separately to the
			// facade.
			Privitix.Geo.Location location = Json.Deserialize<Privitix.Geo.Location>(jo);

			// The returned wrapper is whatever the facade gives back for the save.
			return Facade.SaveLocation(appId, location, strCategoryName);
		}


		[JsonRpcMethod]
		public SerializationWrapper SaveLocationCustomFields(int appId, int iLocationID, CustomFieldTemplateItemBag[] customFieldTemplateItems)
		{
			return Facade.SaveLocationCustomFields(appId, iLocationID, customFieldTemplateItems);
		}

		/// <summary>
		/// The category ID is passed along with the location ID.
		/// </summary>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetLocationCustomFields(int appId, int iLocationID, int iLocationCategory)
		{
			return Facade.GetLocationCustomFields(appId, iLocationID, iLocationCategory);
		}

		/// <summary>
		/// Returns nothing, so clients get no result value for the removal.
		/// </summary>
		[JsonRpcMethod]
		public void RemoveLocation(int appId, long iLocationID)
		{
			Facade.RemoveLocation(appId, iLocationID);
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetCategories(int appId)
		{
			return Facade.GetCategories(appId);
		}

		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetDesignerItemsFromApplicationID(int appId, string strNamespace)
		{
			return Facade.GetDesignerItemsFromApplicationID(appId, strNamespace);
		}

		[JsonRpcMethod]
		public SerializationWrapper SaveCategory(int appId, JsonObject jo)
		{
			LocationCategoryBag category = Json.Deserialize<LocationCategoryBag>(jo);

			// The category comes from the client's JSON, while the application ID is passed
			// alongside it as its own argument.
			return Facade.SaveCategory(appId, category);
		}

		[JsonRpcMethod]
		public void RemoveCategory(int appId, int iCategoryID)
		{
			Facade.RemoveCategory(appId, iCategoryID);
		}

		/// <summary>
		/// Kept apart from RemoveCategory; both pass only the application and category IDs.
		/// </summary>
		[JsonRpcMethod]
		public void ClearCategory(int appId, int iCategoryID)
		{
			Facade.ClearCategory(appId, iCategoryID);
		}
		#endregion
	}
}
