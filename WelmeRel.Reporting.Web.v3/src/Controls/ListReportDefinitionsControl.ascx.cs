/*
 * Shows report definitions in a grid sorted by ordinal, then name, and turns grid and button
 * actions into events or data changes. Each handler catches exceptions and raises ControlError
 * instead of throwing. "View" raises View with the loaded definition's details, and "Convert"
 * flips the read-only flag of the definition's template. "Remove" marks the definition deleted in
 * a committed transaction and then notifies the server; if that call fails, the flag is set back
 * and the error rethrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelmeRel.Reporting.v3;
using Privitix;
using Privitix.DAO;
using WelmeRel.Client;
using WelmeRel.Reporting.v3.Command;
using Privitix.Templating;
using WelmeRel.Online.Configuration;

namespace WelmeRel.Reporting.Web.v3.Controls
{
	public partial class ListReportDefinitionsControl : Privitix.Web.UI.UserControlBase
	{
		/// <summary>
		/// Empty delegates let the events be raised with no subscribers without a null check.
		/// </summary>
		public event EventHandler<ViewReportDefinitionEventArgs> View = delegate { };
		public event EventHandler New = delegate { };
		public event EventHandler<ErrorEventArgs> ControlError = delegate { };

		public void Initialize()
		{
			try
			{
				m_bindReportDefinitions();
			}
			catch(Exception ex)
			{
				ControlError(this, new ErrorEventArgs(ex));
			}
		}

		#region AspNet events
		protected void GridViewReportDefinitions_RowCommand(object sender, GridViewCommandEventArgs e)
		{
			try
			{
				// CommandArgument carries the definition ID; a non-numeric value throws and
				// reaches ControlError.
				int id = Convert.ToInt32(e.CommandArgument);
				
				GridViewReportDefinitions_RowCommandExtracted(e.CommandName, id);
			}
			catch(Exception ex)
			{
				ControlError(this, new ErrorEventArgs(ex));
			}
		}

		protected void GridViewReportDefinitions_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			try
			{
				if(e.Row.RowType == DataControlRowType.DataRow)
				{
					LinkButton lb = e.Row.FindControl("LinkButtonRemoveReportDefinition") as LinkButton;
					if(lb != null)
					{
						ReportDefinitionViewObject rdv = e.Row.DataItem as ReportDefinitionViewObject;
						// Template definitions get no remove link.
						lb.Visible = rdv != null && rdv.Type != "Template";
					}
					LinkButton lbc = e.Row.FindControl("LinkButtonConvertTemplate") as LinkButton;
					if(lbc != null)
					{
						// The convert link appears only when the "expert" query string parameter
						// equals a fixed value.
						lbc.Visible = Request.QueryString["expert"] == "EXP0001";
					}
				}
			}
			catch(Exception ex)
			{
				ControlError(this, new ErrorEventArgs(ex));
			}
		}

		protected void ButtonNewReportDefinition_Click(object sender, EventArgs e)
		{
			try
			{
				New(this, EventArgs.Empty);
			}
			catch(Exception ex)
			{
				ControlError(this, new ErrorEventArgs(ex));
			}
		}
		#endregion
		/// <summary>
		/// Fetch the available report definitions and bind to grid view.
		/// </summary>
		private void m_bindReportDefinitions()
		{
			ReportDefinitionReader rdr = new ReportDefinitionReader();
			IEnumerable<ReportDefinitionViewObject> vo = Privitix.View.Map(rdr.GetAll(), r => new ReportDefinitionViewObject(r));

			List<ReportDefinitionViewObject> tmpList = new List<ReportDefinitionViewObject>(vo);
			// Definitions with equal Ordinal fall back to ordering by Name.
			tmpList.Sort(delegate(ReportDefinitionViewObject left, ReportDefinitionViewObject right)
				{
					if(left.Ordinal == right.Ordinal)
					{
						return left.Name.CompareTo(right.Name);
					}
					return left.Ordinal.CompareTo(right.Ordinal);
				});

			this.GridViewReportDefinitions.DataSource = tmpList;
			this.GridViewReportDefinitions.DataBind();

			// Read after DataBind so the row count reflects the bound list.
			LiteralNoReportDefinitions.Visible = this.GridViewReportDefinitions.Rows.Count == 0;
		}

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		private void GridViewReportDefinitions_RowCommandExtracted(string commandName, int iReportDefID)
		{
			switch(commandName)
			{
			case "View":
				{
					ReportDefinitionWriter rdw = new ReportDefinitionWriter();
					rdw.LoadByID(iReportDefID);

					View(this, new ViewReportDefinitionEventArgs(iReportDefID, rdw.ScopeID, rdw.Name));
					break;
				}
			case "Remove":
				{
					ReportDefinitionWriter rdw = new ReportDefinitionWriter();
					// Deletion is committed before the server call, so the catch below has to undo
					// it with a separate Update.
					using(AutoTransaction tran = new AutoTransaction())
					{
						rdw.LoadByID(iReportDefID);
						rdw.Deleted = true;

						rdw.Update();
						tran.Commit();
					}
					try
					{
						WelmeRelClientCmd client = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
						client.Connect("TRUST", Privitix.Directory.Session.CurrentSession.User.Username, "");
						client.CmdToServer(new RemoveReportDefinitionCmdBuilder(iReportDefID));
						client.Disconnect();
					}
					catch
					{
						rdw.Deleted = false;
						rdw.Update();
						throw;
					}
					m_bindReportDefinitions();
					break;
				}
			case "Convert":
				{
					TemplateManager tm = new TemplateManager();
					using(AutoTransaction tran = new AutoTransaction())
					{
						// When no template is found nothing changes, but the transaction is still
						// committed.
						TemplateBag tb = tm.GetTemplateByObject(iReportDefID, typeof(ReportDefinitionWriter).FullName);
						if(tb != null)
						{
							tm.SetReadOnly(tb, !tb.ReadOnly);
							m_bindReportDefinitions();
						}
						tran.Commit();
					}
					break;
				}
			}
		}
	}
}
