using Privitix.Json.Rpc;
using Privitix.Serialization;

using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.Geofence.Security;


using Jayrock.Json;
using Jayrock.JsonRpc;

using NLog;
using Privitix.Directory.Security;
using Privitix.Directory;
using Privitix.DAO;

namespace WelmeRel.Directory.Service.json
{
    public class Geofence : JsonServiceBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private GeofenceFacade m_GeofenceFacade;

		#region Tags

		/// <summary>
		/// Add a new geofence tag
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="strName">The name of the tag</param>
		/// <param name="strDescription">The description of the tag</param>
		/// <param name="bAlwaysVisible">A value indicating whether the tag should always be visible</param>
		/// <param name="bUseInGeocoding">A value indicating whether the tag should be used in the geocoding</param>
		/// <param name="strColor">The color of the tag</param>
		/// <param name="arrGeofences">The geofences of the tag</param>
		[JsonRpcMethod]
        public SerializationWrapper AddTag(int appId, 
            string strName, string strDescription, bool bAlwaysVisible,
            bool bUseInGeocoding, string strColor, int[] arrGeofences)
		{           
            GeofenceTag gtag = this.GeofenceFacade.AddTag(strName, strDescription,
                appId, bAlwaysVisible, bUseInGeocoding, 
                strColor, arrGeofences);

            return new SerializationWrapper(gtag, "tag");
		}

		/// <summary>
		/// Edit an existing geofence tag
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="iTagID">The tags id</param>
		/// <param name="strNewName">The new name of the tag</param>
		/// <param name="strNewDescription">The new description </param>
		/// <param name="bAlwaysVisible">A value indicating whether the tag should always be visible</param>
		/// <param name="bUseInGeocoding">A value indicating whether the tag should be used in the geocoding</param>
		/// <param name="strColor">The color of the tag</param>
		/// <param name="arrNewGeofences">The geofences of this tag</param>
		/// <returns>The edited tag</returns>
		[JsonRpcMethod]
		public SerializationWrapper EditTag(int appId, int iTagID, string strNewName, string strNewDescription,
            bool bAlwaysVisible, bool bUseInGeocoding, string strColor, int[] arrNewGeofences)
		{
            return new SerializationWrapper(this.GeofenceFacade.EditTag(appId, iTagID, strNewName,
                strNewDescription, bAlwaysVisible, bUseInGeocoding, strColor, arrNewGeofences),
                "tag");
		}

		/// <summary>
		/// Export a tag
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="iTagID">The tags id</param>
		[JsonRpcMethod(Idempotent = true)]
		public void ExportTag(int appId, int iTagID)
		{
            this.GeofenceFacade.ExportTag(appId, iTagID);
        }

		/// <summary>
		/// Remove a geofence tag
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="iTagID">The tags id</param>
		[JsonRpcMethod]
        public void RemoveTag(int appId, int iTagID)
		{
            this.GeofenceFacade.RemoveTag(appId, iTagID);
		}

		/// <summary>
		/// Get a list of all tags for the application
		/// </summary>
		/// <param name="appId">The application id</param>
		[JsonRpcMethod(Idempotent = true)]
		public SerializationWrapper GetAllTags(int appId)
		{
            return new SerializationWrapper(this.GeofenceFacade.GetTagsByApplication(appId), "tags");
        }

		#endregion

		#region Geofence

		/// <summary>
		/// Adds geofences
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="arrJoGeofence">The geofences to add</param>
		[JsonRpcMethod]
        public SerializationWrapper AddGeofences(int appId, 
            JsonObject[] arrJoGeofence)
		{
            return new SerializationWrapper(
                ((JsonGeofenceFacade)this.GeofenceFacade).AddGeofences(
                appId, arrJoGeofence), "result");
		}

		/// <summary>
		/// Edits exisiting geofences
		/// </summary>
		/// <param name="appId">The applicaiton id</param>
		/// <param name="arrJoGeofence">The geofences to edit</param>
        [JsonRpcMethod]
        public SerializationWrapper EditGeofences(int appId,
            JsonObject[] arrJoGeofence)
        {
            return new SerializationWrapper(
                ((JsonGeofenceFacade)this.GeofenceFacade).EditGeofences(
                appId, arrJoGeofence), "result");
        }

		/// <summary>
		/// Removes one or many geofences
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="arrGeofenceIDs">The id's of the geofences to remove</param>
		[JsonRpcMethod]
		public void RemoveGeofences(int appId, int[] arrGeofenceIDs)
		{
            this.GeofenceFacade.RemoveGeofences(appId, arrGeofenceIDs);
		}

		/// <summary>
		/// Retrieves all geofences that belong to a certain tag
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="iTagID">The tags id</param>
		[JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetGeofencesByTag(int appId, int iTagID)
		{
            return new SerializationWrapper(
                this.GeofenceFacade.GetGeofencesByTag(appId, iTagID), 
                "geofences");            
		}

		/// <summary>
		/// Retrieves all geofences for an application
		/// </summary>
		/// <param name="appId">The application id</param>
		[JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetAllGeofences(int appId)
		{
            return new SerializationWrapper(
                this.GeofenceFacade.GetAllGeofences(appId), 
                "geofences");
		}

		#endregion
 
 #region Helper methods

		protected GeofenceFacade GeofenceFacade
		{
			get
			{
                if (m_GeofenceFacade == null)
                {
                    m_GeofenceFacade = new JsonGeofenceFacade();
                }
				return m_GeofenceFacade;
			}
		}

		#endregion

    }    
}
