/*
 * Serves a JSON-RPC method that writes one geofence tag into the current HTTP response as a
 * downloadable .xml attachment. A lazily created facade supplies the per-application session that
 * both authorizes the caller and confirms the tag belongs to that application. The caller is
 * checked before the tag is loaded. Headers are set after the response is cleared and before the
 * exporter writes the body. The plugin members return fixed registration values, and the loadable
 * hooks do nothing.
 */
using Privitix.Json.Rpc;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Templating;
using Privitix.Web;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Geofence.Security;

using Jayrock.JsonRpc;

using System;
using System.Collections.Generic;

using System.Web;

namespace WelmeRel.Directory.Service.json
{
	public class GeofenceExporter : StreamRpcHandler, IPluginableService, ILoadable
	{

        #region Accessors

        /// <summary>
        /// Created on first access and then reused, so every session lookup in this handler goes
        /// through the same facade instance.
        /// </summary>
        private GeofenceFacade GeofenceFacade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new JsonGeofenceFacade();
                }
                return m_facade;
            }
        }
        #endregion

        #region Methods

        [JsonRpcMethod]
		public void ExportGeofenceTag(int appId, int tagId)
		{
            GeofenceAuthorize auth = new GeofenceAuthorize(false);
			if (!auth.Authorize(this.GeofenceFacade.GetSession(appId)))
			{
				throw new AuthorizationException("You have insufficient rights to perform this operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			// Load geofence tag
			GeofenceTagWriter wGeofenceTag = new GeofenceTagWriter();
			wGeofenceTag.LoadByID(tagId);
			// The tag is loaded by its ID only, so this check ties it to the session for appId
			// before any output is produced.
			this.GeofenceFacade.GetSession(appId).AssertApplicationID(wGeofenceTag);

			// Create the export
			TemplateExporter exporter = new TemplateExporter(wGeofenceTag);
			HttpResponse response = HttpContext.Current.Response;

			// Clearing drops anything already buffered so the exported template is the whole body.
			response.Clear();
			response.ContentType = "application/octet-stream";			
			// For a tag named Zone A, the download is named "Zone A.xml".
			response.AddHeader("Content-Disposition", String.Format("attachment; filename=\"{0}.xml\"", wGeofenceTag.Name));
			
			exporter.Export(response.OutputStream, TemplateType.Output);
			// The method returns nothing over JSON-RPC; the client receives the file through the
			// flushed response stream instead.
			response.Flush();
		}
		#endregion

		#region Implementation of IPluginableService

		public string Namespace
		{
			get { return "GeofenceExporter"; }
		}

		public string Url
		{
			get { return "Services/GeofenceExporter.ashx"; }
		}
		#endregion

		#region Member Variables

			private GeofenceFacade m_facade = null;

		#endregion



		#region ILoadable Members

		public virtual void Load(LoadableType loadableType)
		{
		}

		public virtual void Install(LoadableType loadableType)
		{
		}

		public virtual void Upgrade(LoadableType loadableType)
		{
		}

		public virtual List<Type> Dependencies
		{
			// A new empty list is returned on each call, so no dependencies are declared.
			get { return new List<Type>(); }
		}
		#endregion
	}
}
