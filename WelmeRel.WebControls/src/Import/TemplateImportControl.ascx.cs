/*
 * Imports a template from XML text that the page has placed in a hidden field. OnInit fills the
 * tag drop-down with the site admin application's tags, excluding SiteAdmin ones, under a blank
 * entry of value 0. When the first element's type attribute is Webtool, the click imports the text
 * as a layout into the template of each vehicle tracker application covered by the selected tag,
 * all inside one transaction. Any other template goes through a plain import. The outcome or error
 * message is written to the status label, and the hidden field and tag selection are reset
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web.UI.WebControls;
using System.Xml;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Functional.Linq;
using Privitix.Templating;
using Privitix.Web.UI;
using NLog;
using Session = Privitix.Directory.Session;

namespace WelmeRel.WebControls.Import
{
    public class TemplateImportControl : UserControlBase
    {
        protected Button btnImport;
        protected Label lblStatus;
        protected DropDownList ddlApplicationTags;
        protected HiddenField hiddenFileContent;

        private Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            ApplicationTagReader atr = new ApplicationTagReader();
            ApplicationReader ar = new ApplicationReader();
            // First throws when no application of the site admin type exists, and OnInit does not
            // catch it.
            var siteAdminBag = ar.GetByBOType("WelmeRel.SiteAdminApplication.SiteAdminApplication").First();
            var appTags = atr.GetByApplication(siteAdminBag.ID).Select(x => x as ApplicationTag).ToList();

            appTags.RemoveAll(t => t.ApplicationTagKind == ApplicationTagKind.SiteAdmin);

            ddlApplicationTags.Items.Clear();

            // Value 0 means no tag is chosen; btnImport_Click rejects it for Webtool templates.
            ddlApplicationTags.Items.Add(new ListItem("", "0"));
            appTags.ForEach(t => ddlApplicationTags.Items.Add(new ListItem(t.Name, t.ID.ToString())));
        }

        protected void btnImport_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(hiddenFileContent.Value))
            {
                m_nlog.Info("Import template");
                try
                {
                    var xmlDoc = new XmlDocument();
                    // With a null resolver the parser does not fetch external DTDs or entities
                    // referenced by the submitted XML.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(hiddenFileContent.Value);

                    bool ut = false;
                    try
                    {
                        // Reads the type attribute of the first child of the document's last node.
                        // A missing node or attribute throws, the exception is swallowed, and ut
                        // stays false, so the template takes the plain import path.
                        ut = xmlDoc.LastChild.FirstChild.Attributes["type"].Value == TemplateType.Webtool.ToString();
                    }
                    catch (Exception)
                    {
                    }
                    
                    // We need to import for all application tag items
                    if (ut)
                    {
                        // int.Parse throws on a non-numeric value, and the outer catch shows that
                        // error in the status label.
                        int appTagId = int.Parse(ddlApplicationTags.SelectedValue);

                        if (appTagId == 0)
                            throw new Exception("You must select to which Application Tag to import for this kind of template.");

                        ApplicationReader ar = new ApplicationReader();
                        ApplicationTagReader atr = new ApplicationTagReader();
                        var siteAdminBag = ar.GetByBOType("WelmeRel.SiteAdminApplication.SiteAdminApplication").First();

                        // First throws when the selected tag is not one of the site admin
                        // application's tags.
                        ApplicationTag appTag = atr.GetByApplicationAndApplicationTag(siteAdminBag.ID, new [] { appTagId }).First();

                        List<int> applicationsToImportTo = new List<int>();

                        // Normal tags import into their own listed applications, and
                        // AllVehicleTracker tags import into every vehicle tracker application.
                        // Any other kind leaves the list empty: nothing is imported, yet the label
                        // still reports completion.
                        if (appTag.ApplicationTagKind == ApplicationTagKind.Normal)
                        {
                            // We are a normal tag (might be used as applications/servers, use that)
                            applicationsToImportTo.AddRange(appTag.ApplicationIDs);
                        }
                        else if (appTag.ApplicationTagKind == ApplicationTagKind.AllVehicleTracker)
                        {
                            // We are a global tag, get all applications of type VehicleTrackerApplication
                            foreach (var app in ar.GetAll(0, -1))
                            {
                                if (app.BOType == "WelmeRel.VehicleTracker.VehicleTrackerApplication")
                                    applicationsToImportTo.Add(app.ID);
                            }
                        }
                        

                        // A single transaction spans the imports for all applications. If any
                        // import throws, Commit is never reached and the exception goes to the
                        // outer catch.
                        using(AutoTransaction at = new AutoTransaction()) {
                            foreach (int applicationId in applicationsToImportTo)
                            {
                                TemplateManager tm = new TemplateManager();
                                TemplateBag templateBag = tm.GetTemplateByObject(applicationId, "WelmeRel.VehicleTracker.VehicleTrackerApplication");

                                using (MemoryStream ms = new MemoryStream())
                                {
                                    // The text is written into a memory stream, flushed, and
                                    // rewound to position 0 so the importer reads it from the
                                    // start.
                                    StreamWriter sw = new StreamWriter(ms);
                                    sw.Write(hiddenFileContent.Value);
                                    sw.Flush();
                                    ms.Position = 0;

                                    // Layout mode, imported into the existing template GUID that
                                    // belongs to each application.
                                    TemplateImporter importer = new TemplateImporter(TemplateMode.Layout);
                                    importer.Import(ms, templateBag.TemplateGuid, Guid.Empty);
                                }
                            }

                            at.Commit();
                        }
                    }
                    else
                    {
                        TemplateImporter tempImport = new TemplateImporter();

                        using (MemoryStream ms = new MemoryStream())
                        {
                            StreamWriter sw = new StreamWriter(ms);
                            sw.Write(hiddenFileContent.Value);
                            sw.Flush();
                            ms.Position = 0;
                            tempImport.Import(ms);
                        }
                    }

                    lblStatus.ForeColor = Color.Black;
                    lblStatus.Text = "Import completed.";
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    lblStatus.ForeColor = Color.Red;
                    lblStatus.Text = string.Format("An error occurred: {0}", ex.Message);
                }
            }
            else
            {
                lblStatus.ForeColor = Color.Red;
                lblStatus.Text = "An error occurred: You need to select a file to import.";
            }

            // This runs on every path, so after any attempt the user must choose the file again
            // and the tag returns to the blank entry.
            hiddenFileContent.Value = "";
            ddlApplicationTags.SelectedIndex = 0;
        }
    }
}
