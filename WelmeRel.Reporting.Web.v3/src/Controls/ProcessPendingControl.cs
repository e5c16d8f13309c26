/*
 * Shows a pending report job on the page and passes on the client's request to render its result.
 * InitControl loads the job's log view, serializes it to JSON and registers a startup script that
 * creates a Reporting.ProcessPendingControl in the browser with that data and a flag saying
 * whether e-mail can be offered. On the postback that follows, Page_Load reads the event argument
 * and raises ProcessPendingDone with the id it carries.
 */
using System;
using System.Text;
using System.IO;
using Jayrock.Json;
using WelmeRel.Reporting.v3.Views;
using WelmeRel.Online.Net;
using System.Web.UI.WebControls;
using System.Web.UI;
using Privitix.Directory;
using Privitix.Serialization;
using NLog;
using WelmeRel.Reporting.v3.Job;

namespace WelmeRel.Reporting.Web.v3.Controls 
{
  public class ProcessPendingControl : Privitix.Web.UI.UserControlBase
  {
    public event ProcessPendingEventHandler ProcessPendingDone;

    protected override void Page_Load(object sender, EventArgs e)
    {
      try
      {
        base.Page_Load(sender, e);

        // An argument such as "render_42" yields 42; only the text between the first and second
        // underscore is parsed, and a non-numeric id ends up in OnError.
        string state = Request["__EVENTARGUMENT"];
        if (state != null)
        {
          if (state.StartsWith("render_"))
          {
            string id = state.Split('_')[1];
            int idFact = int.Parse(id);

            if (ProcessPendingDone != null)
            {
              ProcessPendingDone(idFact);
            }
          }
        }
      }
      catch (Exception ex)
      {
        OnError(ex.Message, ex);
      }
    }

    public void InitControl(JobHandle handle, int iTimeout)
    {
      // E-mail is offered only when it is configured and the current user has an address.
      bool sendEmail = true;
      if (!IsEmailConfigured())
      {
        sendEmail = false;
      }
      else if (string.IsNullOrEmpty(WebContext.Session.User.Email))
      {
        sendEmail = false;
      }

      JobLogReader reader = new JobLogReader();
      JobLogView view = reader.GetByID(handle.ID);

      StringBuilder builder = new StringBuilder();
      using (TextWriter tw = new StringWriter(builder))
      using (JsonTextWriter writer = new JsonTextWriter(tw))
      {
        Json.Serialize(view, writer);
      }

      string strScript = "var processPendingCtrl = new Reporting.ProcessPendingControl();\n" +
                         "processPendingCtrl.init(" + builder.ToString() + ", " + (sendEmail ? "true" : "false") + ");";

      Page.ClientScript.RegisterStartupScript(GetType(), "Reporting.ProcessPendingControl", strScript, true);
    }

    protected bool IsEmailConfigured()
    {
      return ProviderManager.IsEmailConfigured();
    }
  }
}
