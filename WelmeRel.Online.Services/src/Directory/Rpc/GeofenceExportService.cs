/*
 * Downloads one geofence tag as an XML template file after two checks. First, the session for the
 * given application must pass a GeofenceAuthorize check. Second, the tag must be one of that
 * application's tags with the same name. The tag is then exported through a TemplateExporter
 * straight into the response stream, with the tag name as the file name.
 */
using System;
using WelmeRel.Online.Net.Http.Rpc;
using WelmeRel.Online.Directory;
using Privitix.Templating;
using Privitix.Reflection;
using Jayrock.JsonRpc;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.Geofence.Security;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Services.Directory.Rpc
{
    using AuthorizationException = Privitix.Directory.Security.AuthorizationException;
    /// <summary>
    /// Geofence tag exporter that utilizes Rpc module to interact with javascript browser side scripts.
    /// </summary>
    [Loadable(Description = "Export Service for Geofences")]
    public class GeofenceExportService : FileExportRpcHandler
    {
        #region fields

        private GeofenceFacade m_facade;
        
        #endregion

        #region Methods

        [JsonRpcMethod]
        public void ExportGeofenceTag(int appId, int tagId) 
        {
            var auth = new GeofenceAuthorize(false);
            if (!auth.Authorize(Facade.GetSession(appId)))
                throw new AuthorizationException(
                    "You have insufficient rights to perform this operation", 
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            var tag = new GeofenceTagWriter();
            // The tag is loaded by ID alone, so the membership check below is what ties it to
            // appId.
            tag.LoadByID(tagId);

            bool tagInApplication = false;
            // Looks up tags in appId that share the loaded tag's name and accepts only if one has
            // the same ID. E.g. tag 42 named "Depots" in application 7 is refused when appId is 9,
            // because the "Depots" tags in application 9 carry other IDs.
            foreach (var appTag in new GeofenceTagReader().GetByApplicationAndName(appId, tag.Name))
            {
                if (appTag.ID == tagId)
                {
                    tagInApplication = true;
                    break;
                }
            }
            if (!tagInApplication)
                throw new AuthorizationException(
                    "You have insufficient rights to perform this operation", 
                    AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);

            var exporter = new TemplateExporter(tag);
            Context.Response.Headers.Add("Content-Disposition", 
                String.Format("attachment; filename=\"{0}.xml\"", tag.Name));
            exporter.Export(OutputStream, TemplateType.Stensil);
        }

        #endregion

        #region properties

        protected GeofenceFacade Facade
        {
            get
            {
                if (m_facade == null)
                {
                    // Created as a GeofenceRpcFacade but exposed as a GeofenceFacade, and built
                    // once per handler from the session ID.
                    m_facade = new GeofenceRpcFacade((int)this.SessionID);
                }
                return m_facade;
            }
        }

        /// <summary>
        /// Returns the name space of the class implementation.
        /// </summary>
        public override string Namespace
        {
            get
            {
                return "GeofenceExporter";
            }
        }
        
        #endregion
    }
}
