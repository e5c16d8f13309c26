/*
 * Publishes the track export service address to page scripts as a global EXPORT_SERVICE object.
 */
using System;
using System.Web.UI;
using System.Web;


namespace WelmeRel.WebControls
{
   public class TrackExporterControl : Privitix.Web.UI.UserControlBase
   {
      /// <summary>
      /// Joined after a "../" prefix, so the emitted address becomes
      /// "../../Services/TrackExporter.ashx".
      /// </summary>
      private string m_strServiceDir = "../Services";


      /// <summary>
      /// Checks the key first so the script block is registered once per page, even when several
      /// instances of this control exist.
      /// </summary>
      protected override void Page_Load(object sender , EventArgs e)
      {
         base.Page_Load(sender , e);

         // Registers a script block that includes the address of the export service.
         if (!Page.ClientScript.IsClientScriptBlockRegistered("EXPORT_SERVICE_ADDRESS"))
            Page.ClientScript.RegisterClientScriptBlock(typeof(TrackExporterControl), "EXPORT_SERVICE_ADDRESS", "var EXPORT_SERVICE = { 'ADDRESS': '../" + m_strServiceDir + "/TrackExporter.ashx' };", true);
      }
   }

}
