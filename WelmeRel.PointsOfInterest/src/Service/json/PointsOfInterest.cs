/*
 * Exposes point-of-interest operations as JSON-RPC methods. Each method forwards to one facade
 * that the service creates lazily, and that facade takes its session ID from the current request's
 * cookie. Where an argument arrives as a raw JsonObject, it is deserialized into a Position,
 * Location or LocationCategoryBag before the facade call. Query methods carry Idempotent = true,
 * while saves and removals do not. The Namespace and Url overrides supply this service's fixed
 * name and handler path.
 */
using Privitix.Json.Rpc;
using System;
using System.Data.SqlClient;


using Privitix.Geo;
using Privitix.Reflection;
using Privitix.Serialization;

using Jayrock.JsonRpc;
using Jayrock.Json;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.CustomFields;
using WelmeRel.PointsOfInterest.Service.json;

namespace WelmeRel.PointsOfInterest.Service.json

{
    [Loadable(Description="POI JSON WebService")]
    public class PointsOfInterest : PluginableJsonServiceBase
    {
        /// <summary>
        /// Stays null until Facade is first read, and then holds one facade for the rest of this
        /// service instance's life.
        /// </summary>
        private JsonPointsOfInterestFacade m_facade = null;

        public JsonPointsOfInterestFacade Facade
        {
            get
            {
                // The facade is built on first use rather than in a constructor, so its session
                // lookup through HttpContext.Current runs inside a call that is handling a
                // request.
                if (m_facade == null)
                {
                    m_facade = new JsonPointsOfInterestFacade();
                }
                return m_facade;
            }
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper QueryLocations(Int32 appId, String strQuery)
        {
            return Facade.QueryLocations(appId, strQuery);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetLocations(Int32 appId, JsonObject joMin, JsonObject joMax, JsonObject joCenter, Int32 iZoom, Int32[] arrCategoryIDs, Int32 iOffset)
	    {
            // The two bounds and the center each arrive as a separate JsonObject and are converted
            // one by one; iZoom, the category IDs and iOffset reach the facade unchanged.
            Position pMin = Privitix.Serialization.Json.Deserialize<Position>(joMin);
            Position pMax = Privitix.Serialization.Json.Deserialize<Position>(joMax);
            Position pCenter = Privitix.Serialization.Json.Deserialize<Position>(joCenter);

            return Facade.GetLocations(appId, pMin, pMax, pCenter, iZoom, arrCategoryIDs, iOffset);
	    }

        [JsonRpcMethod]
        public SerializationWrapper SavePoiCategoryCustomFields(Int32 appId, Int32 iLocationCategoryID, CustomFieldTemplateItemBag[] customFieldDesignerItems)
        {
            return Facade.SavePoiCategoryCustomFields(appId, iLocationCategoryID, customFieldDesignerItems);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCategoryCustomFields(Int32 appId, Int32 iLocationCategoryID)
        {
            return Facade.GetCategoryCustomFields(appId, iLocationCategoryID);
        }

        /// <summary>
        /// Not marked idempotent, since it saves; a repeated call reaches the facade again with
        /// the same data.
        /// </summary>
        [JsonRpcMethod]
        public SerializationWrapper SaveLocation(Int32 appId, JsonObject jo, String strCategoryName)
	    {
            // Only the location itself is deserialized; the category is passed to the facade by
            // name in strCategoryName, not by ID.
            Location l = Privitix.Serialization.Json.Deserialize<Location>(jo);
            return Facade.SaveLocation(appId, l, strCategoryName);
	    }

        [JsonRpcMethod]
        public SerializationWrapper SaveLocationCustomFields(Int32 appId, Int32 iLocationID, CustomFieldTemplateItemBag[] customFieldTemplateItems)
        {
            return Facade.SaveLocationCustomFields(appId, iLocationID, customFieldTemplateItems);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetLocationCustomFields(Int32 appId, Int32 iLocationID, Int32 iLocationCategory)
        {
            return Facade.GetLocationCustomFields(appId, iLocationID, iLocationCategory);
        }

        /// <summary>
        /// Unlike the other location methods, this one takes the location ID as Int64.
        /// </summary>
        [JsonRpcMethod]
        public void RemoveLocation(Int32 appId, Int64 iLocationID)
        {
            Facade.RemoveLocation(appId, iLocationID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public Privitix.Serialization.SerializationWrapper GetCategories(Int32 appId)
        {
            return Facade.GetCategories(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetDesignerItemsFromApplicationID(Int32 appId, String strNamespace)
        {
            return Facade.GetDesignerItemsFromApplicationID(appId, strNamespace);
        }

        [JsonRpcMethod]
        public SerializationWrapper SaveCategory (Int32 appId, JsonObject jo)
        {	        
            // Every category field the facade sees comes from this deserialized bag, since no
            // separate category ID argument is passed.
            LocationCategoryBag l = Privitix.Serialization.Json.Deserialize<LocationCategoryBag>(jo);
            return Facade.SaveCategory (appId, l);
        }

        /// <summary>
        /// Both category removal methods return void, so the RPC reply carries no result value.
        /// </summary>
        [JsonRpcMethod]
        public void RemoveCategory(Int32 appId, Int32 iCategoryID)
        {
            Facade.RemoveCategory(appId, iCategoryID);
        }
        
        [JsonRpcMethod]
        public void ClearCategory(Int32 appId, Int32 iCategoryID)
        {
            Facade.ClearCategory(appId, iCategoryID);
        }

        /// <summary>
        /// Returns a constant name that does not change per request or application.
        /// </summary>
        public override string Namespace
        {
            get
            {
                return "PointsOfInterest";
            }
        }

        public override string Url
        {
            get
            {
                // A relative path, returned as a fixed string that Url's callers receive
                // unchanged.
                return "Services/PointsOfInterest.ashx";
            }
        }
    }
}
