/*
 * Shows a report's parameter form and either renders the report into the page or queues it to be
 * emailed. On the first request, Page_Load checks the view privilege and sets up the email
 * controls. It then fills the header, renderer list and parameter selector from stored values, the
 * query string and a JSON period, and renders at once when dr=1. On a postback, the render button
 * goes through RenderReport, which copies the selector values into the report and then sends or
 * views it. If the data is not ready yet, the ProcessPending control waits, and
 * ProcessPending_Done later renders the result for that log ID. ReportDefinitionContext carries
 * the definition's ID, name and scope into the parameter selector.
 */
using System;
using System.IO;
using System.Web;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using WelmeRel.Reporting.v3;
using Privitix.Directory;
using Privitix.Directory.Security;
using WelmeRel.Online.Reporting;
using System.Dynamic;
using WelmeRel.Reporting.Web.v3.Controls;

namespace WelmeRel.Reporting.Web.v3
{
	public class Render : WelmeRel.Reporting.Web.v3.Rendering.ReportAsyncRenderPage
	{
		protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.UI.WebControls.PlaceHolder PlaceHolderParameters;
    protected System.Web.UI.WebControls.Label ReportName;
    protected System.Web.UI.WebControls.Label ReportDescription;
    protected System.Web.UI.WebControls.HiddenField toggleParamsState;
    protected System.Web.UI.HtmlControls.HtmlInputButton ButtonPrint;
		protected System.Web.UI.WebControls.CheckBox CheckBoxSendEmail;
		protected System.Web.UI.WebControls.TextBox TextBoxSendEmail;
    protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidatorSendEmail;

    protected System.Web.UI.WebControls.PlaceHolder PlaceHolderMessage;
    protected System.Web.UI.WebControls.Label LabelMessage;

    protected System.Web.UI.WebControls.PlaceHolder PlaceHolderProcessPending;
    protected WelmeRel.Reporting.Web.v3.Controls.ProcessPendingControl ProcessPending;
    
    /// <summary>
    /// Text goes into LabelMessage unchanged, so callers must encode any user input first, as
    /// RenderReport does with the email address.
    /// </summary>
    protected void ShowMessage(string strMessage)
		{
      PlaceHolderMessage.Visible = true;
			LabelMessage.Text = strMessage;
		}

		/// <summary>
		/// Shows the exception in the page and returns false to the base page.
		/// </summary>
		public override bool OnSessionException(Exception ex)
		{
			ShowError(ex);
			return false;
		}

    /// <summary>
    /// The base load runs first, and the labels below are set on every request, so after a postback
    /// the button text matches the posted state of the email checkbox.
    /// </summary>
    protected override void Page_Load(object sender, System.EventArgs e)
    {
      try
      {
        base.Page_Load(sender, e);
                // Label the sendmail stuff
        ButtonPrint.Value = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Print"];
        // When email is checked, the button reads Send and the address box keeps only the
        // emailInput class; otherwise the button reads Generate and the box also gets
        // emailInputHidden.
        if (CheckBoxSendEmail.Checked)
        {
          RegularExpressionValidatorSendEmail.ErrorMessage = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Invalid email"];
          ButtonRender.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Send"];
          TextBoxSendEmail.Attributes["class"] = "emailInput";
        }
        else
        {
          ButtonRender.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Generate"];
          TextBoxSendEmail.Attributes["class"] = "emailInput emailInputHidden";
        }
        // The report, parameters and controls are set up only on the first request; on postbacks
        // the controls keep their posted state.
        if (!IsPostBack)
        {
          WelmeRel.Reporting.Web.v3.Rendering.ReportRenderInfo info = GetRenderInfo();
          ReportDefinition rptDefinition = info.GetReportDefinition();
          Report rpt = info.GetReport();
          ParameterValues paras = (rpt != null) ? rpt.GetParameters() : null;
          
          // This exception reaches the general catch at the end, which logs it and shows it in
          // place of the form.
          if (rpt != null && !this.WebContext.Session.CheckApplicationPrivilege("_ViewReport", rpt.ID))
          {
            throw new AuthorizationException("Insufficient rights. Require '_ViewReport'");
          }
							
          // Email setting
          if (!IsEmailConfigured())
          {
            // Without email configuration, both email controls are hidden, so CheckBoxSendEmail
            // stays unchecked and RenderReport always takes the view path.
            CheckBoxSendEmail.Visible = false;
          TextBoxSendEmail.Visible = false;
          }
          else
          {
            CheckBoxSendEmail.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Send e-mail"];
            // The address box is prefilled with the session user's email only when one is set; the
            // user can still overwrite it.
            if (!string.IsNullOrEmpty(this.WebContext.Session.User.Email))
            {
              TextBoxSendEmail.Text = this.WebContext.Session.User.Email;
            }
          }
          // End email setting

          ReportName.Text = rpt.Name;
          // A null description gives an empty string; otherwise " - " is prefixed so it reads
          // after the name, e.g. "Sales - Monthly totals".
          ReportDescription.Text = (rpt.Description != null) ? " - " + rpt.Description : string.Empty;

          // Renders
          BindRendererDropDownList(rpt);
          
          // Parameters

          // Establish context
          ReportDefinitionContext ctx = new ReportDefinitionContext();
          // The context and the full parameter list, dependent parameters included, go to
          // InitControl together with the stored values.
          ctx.ReportDefinitionID = rptDefinition.ID;
          ctx.ReportDefinitionName = rptDefinition.Name;
          ctx.ScopeID = rptDefinition.ScopeID;

          ParameterSelector.InitControl(rpt.Query.GetAllParametersIncludingDependent(), ctx, paras, false);
              
          // For users holding _PreventProcessDataOnDemand with visible parameters, unselected
          // values are hidden and only the values GetEligibleParameterValues returns for the
          // current data stay enabled.
          if (rpt.Options.ShowParameters && Privitix.Directory.Session.CurrentSession.CheckApplicationPrivilege("_PreventProcessDataOnDemand"))
          {
            ParameterSelector.SetValues(paras);
            ParameterSelector.HideUnselected();
  
            // Update select parameters based on current available data
            ParameterValues selParas = ParameterValues.GetEligibleParameterValues(rpt, paras);
            ParameterSelector.EnableValues(selParas);
          }
          else
          {
            ParameterSelector.SetValues(paras);
          }

          // When the report hides its parameters, everything is hidden except Period, which is
          // switched back to visible.
          if (!rpt.Options.ShowParameters)
          {
            ParameterSelector.HideAll();
            ParameterSelector.ToggleVisibility("Period", true);
          }

          // sets values on parameter selector if any "para" parameters has been sent.
          Dictionary<string, string> para = GetParams();
          // These values are applied after SetValues, so a name returned by GetParams overrides
          // the stored value for the same parameter.
          foreach (KeyValuePair<string, string> kvp in para)
          {
            ParameterSelector.SetValueString(kvp.Key, kvp.Value);
          }

          // Parameter "Period" has not been set on querystring
          if (!para.ContainsKey("Period"))
          {
            // Only when GetParams has no Period is the jsonrptperiod query value tried, and it is
            // applied only if GetJsonPeriodParameter returns a parameter.
            string period = Request.QueryString["jsonrptperiod"];

            ReportParameter defaultPeriod = GetJsonPeriodParameter(period);
            if (defaultPeriod != null)
            {
              ParameterValues pv = new ParameterValues();
              pv.AddParameter("Period", defaultPeriod);
              ParameterSelector.SetValues(pv);
            }
          }

          // Automatically render report with default values.
          if (Request.QueryString["dr"] == "1") // dr : default render
          {
            // With dr=1 the parameter panel starts minimized, the selector values are copied into
            // the report, the data is processed and waited for with log ID 0, and the output is
            // written to LiteralHTML.
            toggleParamsState.Value = "minimized";

            ParameterSelector.GetValues().ForEach(delegate(string name, ReportParameter parameter)
            {
              rpt.AddParameter(name, parameter);
            });

            WelmeRel.Reporting.v3.Rendering.IReportRenderer renderer = SelectedRenderer();
            rpt.RenderProcessed(WelmeRel.Reporting.v3.Report.ClientContext.UI, new WelmeRel.Reporting.v3.Job.JobOptions()
            {
              DoSend = WelmeRel.Reporting.v3.Job.SendReport.Wait,
              RendererID = renderer.ID
            }, 0);
            DoRenderReport(rpt, info.GetRenderer(), LiteralHTML);
          }
        }
        else 
        {
          // The returned string is discarded; the call is made so that the page emits the client
          // postback script.
          Page.ClientScript.GetPostBackEventReference(this, string.Empty);
        }
      }
      catch (Privitix.Directory.SessionDoesNotExistException)
      {
      }
      catch (Privitix.Directory.SessionExpiredException)
      {
      }
      catch (Exception ex)
      {
        // The exception is logged twice, once by type and once with a message, before it is shown
        // to the user.
        m_nlog.ErrorException(ex.GetType().ToString(), ex);
        m_nlog.Error("Error initiating report parameter for rendering. Message = {0}", ex);
        ShowError(ex);
      }
    }

    /// <summary>
    /// A missing email address is shown without logging, session exceptions are swallowed silently,
    /// and any other exception is logged and shown.
    /// </summary>
    protected virtual void ButtonRender_Click(object sender, System.EventArgs e)
		{
      try
      {
				RenderReport();
      }

      catch (Privitix.Directory.SessionDoesNotExistException)
      {
      }
      catch (Privitix.Directory.SessionExpiredException)
      {
      }
      catch (ReportingNoEmailException ex)
			{
				ShowError(ex);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error rendering report. Message = {0}", ex);
        ShowError(ex);
			}
		}

    protected void RenderReport()
    {
      // The report and renderer are fetched anew on each click, so the values in the parameter
      // selector are the only user input carried into the job.
      Report report = GetReport();
      WelmeRel.Reporting.v3.Rendering.IReportRenderer renderer = SelectedRenderer();

      // Check rights
      if (report.ApplicationID != Privitix.Directory.Session.CurrentSession.ApplicationID)
      {
        // The owning application is looked up only so that its name can appear in the error
        // message.
        Application app = Privitix.DAO.BOItem.CreateBoItem("applications", "application_id", report.ApplicationID) as Application;
        throw new AuthorizationException("Insufficient rights. Report is owned by another application: (" + app.Name + ")");
      }

      // Parameters are copied into the report before either path, so both the email job and the
      // view job use the current selector values.
      ParameterSelector.GetValues().ForEach(delegate(string name, ReportParameter parameter)
      {
        report.AddParameter(name, parameter);
      });

      try
      {
        WelmeRel.Reporting.v3.Job.JobHandle job;
        if (CheckBoxSendEmail.Checked)
        {
          // An empty address throws ReportingNoEmailException, which ButtonRender_Click shows
          // without logging.
          if (string.IsNullOrEmpty(TextBoxSendEmail.Text))
          {
            throw new ReportingNoEmailException(Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Please enter an email address"]);
          }
          // With DoNotSend the job is created without waiting for it here, and the page only
          // confirms the address, HTML-encoded because it is user input.
          job = report.Send(WelmeRel.Reporting.v3.Report.ClientContext.UI, new WelmeRel.Reporting.v3.Job.JobOptions()
              {
                RendererID = renderer.ID,
                DeliveryTransaport = WelmeRel.Reporting.v3.ReportDeliveryTransport.Email,
                RecipientDeviceID = WelmeRel.Reporting.v3.Job.JobOptions.GetRecipientDeviceID(TextBoxSendEmail.Text),
                DoSend = WelmeRel.Reporting.v3.Job.SendReport.DoNotSend
              });
          ShowMessage(Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Email will be sent to"] + ": " + HttpUtility.HtmlEncode(TextBoxSendEmail.Text));
        }
        else
        {
          // The view path uses WaitAndKeep and takes the recipient from the session user's email
          // rather than from the text box.
          job = report.View(WelmeRel.Reporting.v3.Report.ClientContext.UI, new WelmeRel.Reporting.v3.Job.JobOptions()
              {
                DoSend = WelmeRel.Reporting.v3.Job.SendReport.WaitAndKeep,
                RendererID = renderer.ID,
                DeliveryTransaport = WelmeRel.Reporting.v3.ReportDeliveryTransport.Email,
                RecipientDeviceID = WelmeRel.Reporting.v3.Job.JobOptions.GetRecipientDeviceID(Privitix.Directory.Session.CurrentSession.User.Email)
              });
          // If the data is not ready yet, ProcessPending_Done will be called when it is.
          if (!job.IsDataReady())
          {
            // The render button stays disabled while the job is pending and is enabled again in
            // ProcessPending_Done.
            ButtonRender.Enabled = false;
            ProcessPending.Visible = true;
            ProcessPending.InitControl(job, 30);
          }
          else
          {
            ProcessPending.Visible = false;
            // Errors for the job are checked before rendering, so a failed job does not reach
            // DoRenderReport.
            CheckErrors(job.ID);
            DoRenderReport(report, renderer, LiteralHTML);
          }
        }
      }
      catch (InvalidOperationException exOp)
      {
        // The exception message is used as a key into the Reporting strings, and the localized
        // text is shown as a message rather than as an error.
        ShowMessage(Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server[exOp.Message]);
      }
    }

		/// <summary>
		/// Called with the log ID once pending data is ready; it rebuilds the report and parameters
		/// because this runs on a later request than RenderReport.
		/// </summary>
		protected void ProcessPending_Done(int iLogID)
    {
      try
      {
        ButtonRender.Enabled = true;
        ProcessPending.Visible = false;
        CheckErrors(iLogID);

        Report report = GetReport();
        ParameterSelector.GetValues().ForEach(delegate(string name, ReportParameter parameter)
        {
          report.AddParameter(name, parameter);
        });
        // The processed data for iLogID is rendered with the currently selected renderer, and the
        // output is then written to LiteralHTML.
        report.RenderProcessed(WelmeRel.Reporting.v3.Report.ClientContext.UI, new WelmeRel.Reporting.v3.Job.JobOptions()
        {
          DoSend = WelmeRel.Reporting.v3.Job.SendReport.Wait,
          RendererID = SelectedRenderer().ID
        }, iLogID);
        
        DoRenderReport(report, SelectedRenderer(), LiteralHTML);
      }
      catch (Exception ex)
      {
        m_nlog.ErrorException(ex.GetType().ToString(), ex);
        // Unlike the other handlers, this logs only the exception message, not the whole
        // exception.
        m_nlog.Error("Could not provew report. Message = {0}", ex.Message);
				ShowError(ex);
      }
		}

    /// <summary>
    /// The print button is revealed through an inline style, either by print=1 on the query string
    /// or by the _PrintReport privilege.
    /// </summary>
    protected override void RenderReportFromFile()
    {
      base.RenderReportFromFile();
      // Show the print button if "print" = 1 is set
      // or if the user has the privilege to print reports
      if (Request.QueryString["print"] == "1" || Privitix.Directory.Session.CurrentSession.CheckApplicationPrivilege("_PrintReport"))
      {
        this.ButtonPrint.Attributes["style"] = "min-width:80px;display:inline";
      }    
    }
    /// <summary>
    /// Handles any error from parameter selector.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void ParameterSelector_Error(object sender, ErrorEventArgs e)
    {
      // Errors raised by the parameter selector are shown the same way as page errors, but they
      // are not logged here.
      ShowError(e.GetException());
    }

    /// <summary>
    /// One static logger is shared by every instance of the page.
    /// </summary>
    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
  }


  /// <summary>
  /// A report defintion context is used when viewing a report.
  /// </summary>
  [Serializable]
  public class ReportDefinitionContext
  {
    /// <summary>
    /// Plain backing fields; Page_Load sets only the definition ID, name and scope, and leaves
    /// State and SelectedQueryID at their defaults.
    /// </summary>
    private int m_iReportDefinitionID;
    private string m_strReportDefinitionName;
    private string m_strScopeID;
    private string m_strState;
    private int m_iSelectedQueryID;

    public ReportDefinitionContext()
    {
    }

    public int ReportDefinitionID
    {
      get { return m_iReportDefinitionID; }
      set { m_iReportDefinitionID = value; }
    }

    public string ReportDefinitionName
    {
      get { return m_strReportDefinitionName; }
      set { m_strReportDefinitionName = value; }
    }

    public string ScopeID
    {
      get { return m_strScopeID; }
      set { m_strScopeID = value; }
    }

    public string State
    {
      get { return m_strState; }
      set { m_strState = value; }
    }

    public int SelectedQueryID
    {
      get { return m_iSelectedQueryID; }
      set { m_iSelectedQueryID = value; }
    }
  }
}
