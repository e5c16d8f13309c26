/*
 * Lets users browse report data providers, create one from an installed provider type or as a
 * renamed copy of a read-only provider, and edit its name, description, columns and resolutions
 * before saving or soft-deleting it. Edit state survives postbacks in ViewState: the selected
 * provider ID plus two ArrayLists of serializable ColumnRepr and ResolutionRepr objects that the
 * grids are bound to. Switching to the config view clears both lists, and m_bindProvider then
 * refills them from the provider. On save, m_collectProvider turns the lists back into Column and
 * Resolution objects on the provider. Within one request the provider is cached in m_provider. The
 * host page is notified through the Save, Delete, Cancel and ControlError events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.v3.Provider;
using WelmeRel.Reporting.v3.Command;

using WelmeRel.Client;
using WelmeRel.Online.Configuration;

using Privitix.Templating;
using Privitix.DAO;
using System.ComponentModel;
using Privitix.Reflection;

using NLog;
using Privitix.Functional;
using Privitix.Collections;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using Jayrock.Json.Conversion;
using System.IO;

namespace WelmeRel.Reporting.Web.v3.Controls
{
	/// <summary>
	/// Summary description for ReportDataProviderControl.
	/// </summary>
	public partial class ReportDataProviderControl : Privitix.Web.UI.UserControlBase, Privitix.Web.UI.ILayoutContent
	{
		private Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Save and Delete pass the affected provider's ID through this signature; Delete passes
		/// the ID read before the provider was updated.
		/// </summary>
		public delegate void ProviderEventHandler(object sender, int iReportDataProviderID);

		/// <summary>
		/// Each event starts with an empty delegate, so it can be raised without a null check even
		/// when the host page subscribes to nothing.
		/// </summary>
		public event EventHandler Cancel = delegate { };
		public event ProviderEventHandler Save = delegate { };
		public event ProviderEventHandler Delete = delegate { };

		/// <summary>
		/// Raised by ShowError with the exception that was shown, so the host can react to any
		/// failure the control reports.
		/// </summary>
		public event EventHandler<ErrorEventArgs> ControlError = delegate { };

		protected Panel ErrorMessagePanel;
		protected Label ErrorLabel;
		protected Panel StatusMessagePanel;
		protected Label SuccessLabel;
		protected Panel NoticeMessagePanel;

		protected Label LabelNotice;

		protected PlaceHolder PlaceHolderListProviders;
		protected Literal LiteralNoProviders;
		protected GridView GridViewReportProviders;

		protected Panel ButtonBoxPanel;
		protected Button ButtonNew;

		protected PlaceHolder PlaceHolderManageProvider;
		protected PlaceHolder PlaceHolderConfigType;
		protected DropDownList DropDownListProviderType;
		protected Button ButtonNext;

		protected PlaceHolder PlaceHolderConfigColumns;
		protected TextBox TextBoxDataProviderName;
		protected TextBox TextBoxDataProviderDescription;

		protected GridView GridViewColumns;
		protected DropDownList DropDownListColumnType;
		protected Button ButtonAddColumn;

		protected GridView GridViewResolutions;
		protected DropDownList DropDownListResolution;
		protected Button ButtonAddResolution;

		protected Panel SaveCancelButtonBox;
		protected Button ButtonSaveProvider;
		protected Button ButtonCancelProvider;

		protected Panel BackButtonBox;
		protected Button BackButton;

		protected HtmlInputButton btnDelete;
		protected Button ButtonConfirmDelete;

		/// <summary>
		/// Called from OnLoaded only on the first, non-postback request. It shows the provider list
		/// when no provider is selected; errors are logged and shown in the error panel instead of
		/// being thrown.
		/// </summary>
		public void InitControl()
		{
			try
			{
				if (SelectedProviderID == 0)
					m_setListView();
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error initiating ReportDataProvider Control. Message: {0}", ex.Message);
				ShowError(ex);
			}
		}

		#region View Manipulation / Inspection

		/* Set view that displays all providers
		 */
		private void m_setListView()
		{
			// Resetting the ID to 0 means the next edit starts from the type dropdown, or from a
			// grid command that sets the ID, rather than from the previous provider.
			SelectedProviderID = 0;
			PlaceHolderListProviders.Visible = true;
			PlaceHolderManageProvider.Visible = false;

			m_bindProviders();
		}

		/* Bind all report data providers to the control
		 */
		private void m_bindProviders()
		{
			IEnumerable<ReportDataProvider> providers = new ReportDataProviderReader().GetAll();
			IEnumerable<ProviderViewObject> providerViews = Privitix.View.Map<ReportDataProvider, ProviderViewObject>(providers, p => new ProviderViewObject(p));

			List<ProviderViewObject> sortedProviders = new List<ProviderViewObject>(providerViews);

			// Orders by Ordinal, with ties broken by Name; for example (1,"Zeta"), (0,"Mid"),
			// (1,"Alpha") bind as Mid, Alpha, Zeta.
			sortedProviders.Sort((left, right) =>
			{
				if (left.Ordinal == right.Ordinal)
					return left.Name.CompareTo(right.Name);

				return left.Ordinal.CompareTo(right.Ordinal);
			});

			GridViewReportProviders.DataSource = sortedProviders;
			GridViewReportProviders.DataBind();

			// Checked after DataBind, so the "no providers" text appears exactly when the grid
			// ended up with zero rows.
			LiteralNoProviders.Visible = GridViewReportProviders.Rows.Count == 0;
		}

		/* Goes to the provider type selection in order to create a new report data provider
		 */
		protected void ButtonNew_Clicked(Object sender, EventArgs e)
		{
			try
			{
				// The view names passed here must match the strings compared in m_setConfigView
				// character for character; any other string hides both config placeholders.
				m_setConfigView("SELECT_PROVIDER_TYPE");
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error setting SelectProviderView. Message: {0}", ex.Message);
			}
		}

		/* Start configuration of provider based on which provider the user chooses.
		 */
		protected void GridViewReportProviders_Command(object sender, GridViewCommandEventArgs e)
		{
			try
			{
				// The command argument carries the provider ID. m_setConfigView runs before
				// m_bindProvider because it empties ProviderColumns and ProviderResolutions, and
				// only empty lists are refilled from the provider.
				SelectedProviderID = Convert.ToInt32(e.CommandArgument);
				m_setConfigView("CONFIG_COLUMS");
				m_bindProvider(m_getProvider(SelectedProviderID));
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error binding ReportDataProvider. ID {0}", e.CommandArgument);
				ShowError(ex);
			}
		}

		/* Set a different view state.
		 */
		private void m_setConfigView(string strView)
		{
			// Every placeholder is hidden first, so only the one chosen below is visible
			// afterwards.
			PlaceHolderListProviders.Visible = false;
			PlaceHolderManageProvider.Visible = true;
			PlaceHolderConfigType.Visible = false;
			PlaceHolderConfigColumns.Visible = false;

			if (strView == "SELECT_PROVIDER_TYPE")
			{
				PlaceHolderConfigType.Visible = true;
				m_bindProviderTypes();
			}
			else if (strView == "CONFIG_COLUMS")
			{
				// Emptying the lists is what makes m_bindProvider rebuild them from the provider
				// instead of keeping the previous provider's entries.
				ProviderColumns.Clear();
				ProviderResolutions.Clear();
				PlaceHolderConfigColumns.Visible = true;
			}
		}

		/* Display an error. Collapsed upon next refresh
		 */
		private void ShowError(Exception ex)
		{
			// The message is set before ControlError fires, so host handlers see the panel already
			// filled in.
			ErrorMessagePanel.Visible = true;
			ErrorLabel.Text = ex.Message;
			ControlError(this, new ErrorEventArgs(ex));
		}

		/* Display a status message to the user. Collapsed upon next PostBack
		 */
		private void ShowSuccess(string strMessage)
		{
			StatusMessagePanel.Visible = true;
			SuccessLabel.Text = strMessage;
		}

		/* Bind the installed provider types to the control, plus copies of the read only providers.
		 */
		private void m_bindProviderTypes()
		{
			// The list is filled only when it is empty, so items kept across postbacks are not
			// added a second time.
			if (DropDownListProviderType.Items.Count == 0)
			{
				foreach (ReportDataProviderType type in new ReportDataProviderReader().GetTypes())
				{
					// For installed types the item value is the LoadableType ID, which
					// m_getProvider compares against when creating a new provider.
					ListItem liProvider = new ListItem(type.Provider.ProviderTypeDisplayName, type.LoadableType.ID.ToString());

					DropDownListProviderType.Items.Add(liProvider);
				}

				foreach (ReportDataProvider provider in new ReportDataProviderReader().GetAll().FindAll(p => p.ReadOnly))
				{

					string strItem = String.Format("Copy of {0}", provider.Name);
					// A copy entry uses the negated provider ID as its value; provider 7 becomes
					// "-7", and m_getProvider treats a negative value as "copy provider 7".
					DropDownListProviderType.Items.Add(new ListItem(strItem, (-provider.ID).ToString()));
				}
			}

			if (DropDownListProviderType.Items.Count == 0)
			{
				// This placeholder carries the value "-1", which m_getProvider would read as a
				// request to copy provider 1.
				ListItem liNoProviders = new ListItem("No providers installed.", "-1");
				DropDownListProviderType.Items.Add(liNoProviders);
			}

			ButtonNext.Enabled = DropDownListProviderType.Items.Count > 0;
		}

		/* Binds a provider to the control.
		 */
		private void m_bindProvider(ReportDataProvider reportDataProvider)
		{
		    // A provider without a positive ID has not been stored yet, so there is nothing to
		    // delete.
		    btnDelete.Disabled = reportDataProvider.ID <= 0;
			TextBoxDataProviderName.Text = string.Empty;
			TextBoxDataProviderDescription.Text = string.Empty;

			if (!String.IsNullOrEmpty(reportDataProvider.Name))
				TextBoxDataProviderName.Text = reportDataProvider.Name;

			if (!String.IsNullOrEmpty(reportDataProvider.ProviderDescription))
				TextBoxDataProviderDescription.Text = reportDataProvider.ProviderDescription;

			// Lists that already hold entries are kept, so user edits stored in ViewState survive
			// a rebind; only an emptied list is reloaded.
			if (ProviderColumns.Count == 0)
			{
				foreach (Column col in reportDataProvider.Columns)
				{
					// A column is marked read-only when it is one of the provider's default
					// columns or is the provider column of one of its resolutions;
					// GridViewColumns_RowDataBound then disables its edit and remove links.
					bool bIsResolutionColumn = reportDataProvider.DefaultColumns.Contains(col);

					if (!bIsResolutionColumn)
					{
						foreach (Resolution res in reportDataProvider.Resolutions)
						{
							Column c = res.GetProviderColumn();
							if (c != null && c.Equals(col))
							{
								bIsResolutionColumn = true;
								break;
							}
						}
					}

					ProviderColumns.Add(new ColumnRepr(col, bIsResolutionColumn));
				}
			}

			if (ProviderResolutions.Count == 0)
			{
				foreach (Resolution res in reportDataProvider.Resolutions)
				{
					ProviderResolutions.Add(new ResolutionRepr(res));
				}
			}

			m_bindColumnMapping(ProviderColumns, -1);
			m_bindResolutions(ProviderResolutions, -1);

			TextBoxDataProviderName.Enabled = !reportDataProvider.ReadOnly;
			TextBoxDataProviderDescription.Enabled = !reportDataProvider.ReadOnly;

			// Index 4 of the column grid and index 2 of the resolution grid depend on the column
			// order in the markup; they hide the row action columns for read-only providers.
			GridViewColumns.Columns[4].Visible = !reportDataProvider.ReadOnly;
			DropDownListColumnType.Visible = !reportDataProvider.ReadOnly;
			ButtonAddColumn.Visible = !reportDataProvider.ReadOnly;

			GridViewResolutions.Columns[2].Visible = !reportDataProvider.ReadOnly;
			DropDownListResolution.Visible = !reportDataProvider.ReadOnly;
			ButtonAddResolution.Visible = !reportDataProvider.ReadOnly;

			// A read-only provider only offers the Back button; Save and Cancel are hidden.
			SaveCancelButtonBox.Visible = !reportDataProvider.ReadOnly;
			BackButtonBox.Visible = reportDataProvider.ReadOnly;
		}

		/*  Binds the column mapping section.
		 */
		private void m_bindColumnMapping(ArrayList cols, int iEditIndex)
		{
			// The installed column types are loaded once and sorted case-insensitively. Text and
			// value are both TypeDisplayName, which is the key ButtonAddColumn_Clicked uses to
			// find the selected type.
			if (DropDownListColumnType.Items.Count == 0)
			{
				List<Column> installedColumns = new List<Column>(m_getColumns());
				installedColumns.Sort((a, b) => { return String.Compare(a.TypeDisplayName, b.TypeDisplayName, StringComparison.InvariantCultureIgnoreCase); });

				DropDownListColumnType.DataTextField = "TypeDisplayName";
				DropDownListColumnType.DataValueField = "TypeDisplayName";
				DropDownListColumnType.DataSource = installedColumns;
				DropDownListColumnType.DataBind();
			}

			// An edit index of -1 means no row is being edited; adding is blocked while a row is
			// open so only one new row is edited at a time.
			ButtonAddColumn.Enabled = iEditIndex < 0;

			GridViewColumns.DataSource = cols;
			GridViewColumns.EditIndex = iEditIndex;
			GridViewColumns.DataBind();
		}

		/*  Binds the resolution section.
		 */
		private void m_bindResolutions(ArrayList resolutions, int iEditIndex)
		{
			// Rebuilt on every bind because the choices depend on which resolutions are already in
			// the list.
			DropDownListResolution.Items.Clear();

			List<Resolution> installedResolutions = new List<Resolution>(m_getResolutions());
			installedResolutions.Sort((a, b) => { return String.Compare(a.DisplayName, b.DisplayName, StringComparison.InvariantCultureIgnoreCase); });

			foreach (Resolution resolution in installedResolutions)
			{
				// ResolutionRepr equality goes by type name, so a non-Multi resolution type that
				// is already added is left out, while a Multi type is always offered. For example,
				// with one resolution of type X already added, X is offered again only if it is
				// Multi.
				if (resolution.Multi || !resolutions.Contains(new ResolutionRepr(resolution)))
				{
					DropDownListResolution.Items.Add(new ListItem(resolution.DisplayName, resolution.GetType().Name));
				}
			}

			ButtonAddResolution.Enabled = DropDownListResolution.Items.Count > 0;
			DropDownListResolution.Enabled = DropDownListResolution.Items.Count > 0;

			// The placeholder item is added after the Enabled flags are computed, so the list and
			// the Add button stay disabled.
			if (DropDownListResolution.Items.Count == 0)
			{
				DropDownListResolution.Items.Add(new ListItem("No Resolutions found", "-1"));
			}

			GridViewResolutions.DataSource = resolutions;
			GridViewResolutions.DataBind();
		}

		#endregion

		#region GridView Editing

		/* This event is fired when editing starts of a Column in the Column grid view
		 */
		protected void GridViewColumns_RowEditing(object sender, GridViewEditEventArgs e)
		{
			try
			{
				// Rebinding with the new edit index puts that row into edit mode;
				// GridViewColumns_RowDataBound then fills its field list and property control.
				m_bindColumnMapping(ProviderColumns, e.NewEditIndex);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error editing Column GridViewRow. Message: {0}", ex.Message);
				ShowError(ex);
			}
		}

		/* This event is fired when a column is going to be deleted from the grid view.
		 */
		protected void GridViewColumns_RowDeleting(object sender, GridViewDeleteEventArgs e)
		{
			try
			{
				// Rows map one to one onto ProviderColumns by index because the grid is bound
				// straight to that list.
				ProviderColumns.RemoveAt(e.RowIndex);
				m_bindColumnMapping(ProviderColumns, -1);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error deleting Column GridViewRow. Message: {0}", ex.Message);
				ShowError(ex);
			}
		}

		/* This event is fired when a GridViewRowColumns editing is Cancelled
		 */
		protected void GridViewColumns_RowCancel(object sender, GridViewCancelEditEventArgs e)
		{
			try
			{
				// Cancel drops the last column only when it is the row just added with
				// ButtonAddColumn, which opens the new row for editing. Canceling an edit of an
				// existing row keeps all columns.
				ColumnRepr cancelledCol = (ColumnRepr)ProviderColumns[e.RowIndex];
				// A row counts as freshly added when it is last, has no stored ID and still holds
				// the empty data field that ButtonAddColumn_Clicked gave it.
				if (e.RowIndex == ProviderColumns.Count - 1 && cancelledCol.ID <= 0 && cancelledCol.FieldName == DataField.Empty.Name)
					ProviderColumns.RemoveAt(ProviderColumns.Count - 1);
				m_bindColumnMapping(ProviderColumns, -1);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error canceling Column GridViewRow. Message: {0}", ex.Message);
				ShowError(ex);
			}
		}

		/* This event is fired when a Column is being saved in the GridView
		*/
		protected void GridViewColumns_RowUpdating(object sender, GridViewUpdateEventArgs e)
		{
			try
			{
				// These controls exist only in the edit template; if the field list or the name
				// box is missing, the update does nothing.
				DropDownList ddlField = GridViewColumns.Rows[e.RowIndex].FindControl("DropDownListColField") as DropDownList;
				TextBox tbname = GridViewColumns.Rows[e.RowIndex].FindControl("TextBoxColName") as TextBox;
				ObjectPropertyControl columnProperty = GridViewColumns.Rows[e.RowIndex].FindControl("ColumnProperty") as ObjectPropertyControl;
				
				if(ddlField != null && tbname != null)
				{
					ReportDataProvider provider = m_getProvider(SelectedProviderID);
					// The selected field is found by name among the fields the provider supplies.
					DataField field = Array.Find<DataField>(provider.Provides, (df) => { return df.Name == ddlField.SelectedValue; });
					// The column type is looked up from the row's own TypeDisplayName, so the row
					// keeps its type and only the name, field and custom data change.
					Column newSelectedColumn = m_getColumns().FindIf((c) => { return c.TypeDisplayName == ((ColumnRepr)ProviderColumns[e.RowIndex]).TypeDisplayName; });
					
					if(newSelectedColumn != null)
					{
						ColumnRepr currCol = ProviderColumns[e.RowIndex] as ColumnRepr;
					
						currCol.Type = newSelectedColumn.GetType();
						currCol.Name = tbname.Text;
						currCol.FieldType = field.DataType;
						currCol.FieldName = field.Name;
						currCol.CustomField = columnProperty.SelectedValue;
					
						// Each unsaved column (ID 0 or less) is turned into a Column and added to
						// the provider object cached for this request, which checks that it can be
						// built. The first failure cancels the update, marks the row red and skips
						// the rebind, so the row stays in edit mode.
						foreach(ColumnRepr c in ProviderColumns)
						{
							try
							{
								if(c.ID <= 0)
									provider.Columns.Add(c.ToColumn());
							}
							catch(Exception ex)
							{
								e.Cancel = true;
								GridViewColumns.Rows[e.RowIndex].BackColor = Color.Red;
								ShowError(ex);
								break;
							}
						}

						if(!e.Cancel)
							m_bindColumnMapping(ProviderColumns, -1);
					}
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error update Column GridViewRow. Message: {0}", ex.Message);
				ShowError(ex);
			}
		}

		/* This event is fired when a row of the column grid view is bound. Rows in edit mode get
		 * their field list and column properties, other data rows get their buttons enabled or disabled.
		 */
		protected void GridViewColumns_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			try
			{
				ReportDataProvider provider = m_getProvider(SelectedProviderID);

				// Edit is tested as a flag because the row state can combine Edit with Alternate.
				if ((e.Row.RowState & DataControlRowState.Edit) != 0)
				{
					// The type must still be among the installed column types; otherwise binding
					// stops with an error for this row.
					Column col = m_getColumns().FindIf(c => { return c.TypeDisplayName == ((ColumnRepr)e.Row.DataItem).TypeDisplayName; });
					if (col == null)
						throw new Exception("Column type not found. Uninstalled?");

					DropDownList ddlField = e.Row.FindControl("DropDownListColField") as DropDownList;
					if (ddlField != null)
					{
						// Filled only when empty, so a selection restored on postback is not
						// overwritten.
						if (ddlField.Items.Count == 0)
						{
							// Only fields whose data type the column accepts are offered. After
							// sorting by name, neighbours that are Equal are removed, and i steps
							// back to compare the same position again; A, A, B becomes A, B.
							List<DataField> fields = new List<DataField>(provider.Provides.FindAll(df => { return Array.IndexOf(col.InputTypes, df.DataType) > -1; }));
							
							fields.Sort((a, b) => a.Name.CompareTo(b.Name));

							for (int i = 1; i < fields.Count; ++i)
							{
								if (fields[i - 1].Equals(fields[i]))
								{
									fields.RemoveAt(i);
									--i;
								}
							}

							ddlField.DataTextField = "Name";
							ddlField.DataValueField = "Name";
							ddlField.DataSource = fields;
							ddlField.DataBind();
						}
					}

					ObjectPropertyControl opc = e.Row.FindControl("ColumnProperty") as ObjectPropertyControl;

					if (opc != null)
					{
						// The property control edits a fresh column instance of the row's type,
						// not the ColumnRepr itself.
						opc.SourceObject = col;
						opc.DataBind();
					}
				}
				else if (e.Row.RowType == DataControlRowType.DataRow)
				{
					LinkButton lbRemove = e.Row.FindControl("LinkButtonRemoveColumn") as LinkButton;
					LinkButton lbEdit = e.Row.FindControl("LinkButtonEditColumn") as LinkButton;

					if (lbRemove != null)
					{
						ColumnRepr cr = (ColumnRepr)e.Row.DataItem;

						// Read-only columns come from defaults or resolutions; locking their links
						// keeps them from being edited or removed by hand.
						lbRemove.Enabled = !cr.IsRO;
						lbEdit.Enabled = !cr.IsRO;
					}
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error binding Column GridViewRow. Message: {0}", ex.Message);
				ShowError(ex);
			}
		}

		/* This event is fired before a resolution is deleted from the grid view. Make sure custom fields are saved.
		 */
		protected void GridViewResolutions_RowDeleting(object sender, GridViewDeleteEventArgs e)
		{
			try
			{
				// Custom data is copied from the grid first, because the rebind below would
				// otherwise drop unsaved values typed into other rows.
				m_synchronizeResolutions();

				ResolutionRepr res = (ResolutionRepr)ProviderResolutions[e.RowIndex];
				Column providerColumn = res.ToResolution().GetProviderColumn();

				if (providerColumn != null)
				{
					// ColumnRepr equality goes by Name, so this removes the first column whose
					// name matches the resolution's provider column.
					ProviderColumns.Remove(new ColumnRepr(providerColumn, true));
					m_bindColumnMapping(ProviderColumns, -1);
				}

				ProviderResolutions.RemoveAt(e.RowIndex);
				m_bindResolutions(ProviderResolutions, -1);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error deleting resolution. Message: {0}", ex.Message);
				ShowError(ex);
			}
		}

		/* Synchronizes all resolutions in the grid view. Remember custom fields if user didn't click update/save
		 * before editing completed.
		 */
		private void m_synchronizeResolutions()
		{
			// Row n is copied into ProviderResolutions[n]. Empty values are skipped, so an empty
			// control does not wipe stored data, and the index guard covers grid rows that no
			// longer have an entry in the list.
			foreach (GridViewRow gvr in GridViewResolutions.Rows)
			{
				ObjectPropertyControl opc = gvr.FindControl("ObjectPropertyControl") as ObjectPropertyControl;

				if (opc != null && !String.IsNullOrEmpty(opc.SelectedValue))
				{
					if (gvr.RowIndex < ProviderResolutions.Count)
					{
						((ResolutionRepr)ProviderResolutions[gvr.RowIndex]).CustomData = opc.SelectedValue;
					}
				}
			}
		}

		/* This event is fired when a resolution grid view row is fully loaded. This is where we
		 * bind each control in the row.
		 */
		protected void GridViewResolutions_RowDataBound(object sender, GridViewRowEventArgs e)
		{
			try
			{
				if (e.Row.RowType == DataControlRowType.DataRow)
				{
					// Built from the current UI without validation, once for each data row, so
					// each resolution is bound against the columns and name being edited.
					ReportDataProvider provider = m_collectProvider(false);

					Label lbl = e.Row.FindControl("LabelResolutionType") as Label;
					ObjectPropertyControl opc = (ObjectPropertyControl)e.Row.FindControl("ObjectPropertyControl");
					//Set property read only only if provider is read only. 
					opc.ReadOnly = provider.ReadOnly;
					if (opc != null)
					{
						Resolution res = ((ResolutionRepr)e.Row.DataItem).ToResolution();
						// The resolution is attached to the provider before the property control
						// reads it.
						res.Provider = provider;
						opc.SourceObject = res;
						opc.DataBind();
						lbl.Text = res.DisplayName;
					}
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Exception binding resolution GridViewRow. Message: {0}", ex.Message);
				ShowError(ex);
			}
		}

		/* This event is fired when a user clicks the "Add Column" button
		 */
		protected void ButtonAddColumn_Clicked(Object sender, EventArgs e)
		{
			try
			{
				// Matches on TypeDisplayName, which is both text and value of the type dropdown.
				Column newSelectedCol = m_getColumns().FindIf((c) => { return c.TypeDisplayName == DropDownListColumnType.SelectedValue; });
				
				if(newSelectedCol != null)
				{
					// The name "New" and the empty data field mark the row as freshly added;
					// GridViewColumns_RowCancel relies on the empty field to drop it again.
					newSelectedCol.Name = "New";
					newSelectedCol.DataField = DataField.Empty;

					ProviderColumns.Add(new ColumnRepr(newSelectedCol, false));
					// The new row is last, so its index is Count - 1, and it opens directly in
					// edit mode.
					m_bindColumnMapping(ProviderColumns, ProviderColumns.Count - 1);
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error adding Column. Message: {0}", ex.Message);
				ShowError(ex);
			}
		}

		/* This event is fired when a user has clicked the "Add Resoution" button.
		 */
		protected void ButtonAddResolution_Clicked(Object sender, EventArgs e)
		{
			try
			{
				m_synchronizeResolutions();
				// Matches on the type's short name, which is the item value set in
				// m_bindResolutions.
				Resolution newSelectedResolution = m_getResolutions().FindIf((r) => { return r.GetType().Name.Equals(DropDownListResolution.SelectedValue); });
				
				if(newSelectedResolution != null)
				{
					ProviderResolutions.Add(new ResolutionRepr(newSelectedResolution));

					Column providerColumn = newSelectedResolution.GetProviderColumn();

					if (providerColumn != null)
					{
						// The resolution's provider column is added as read-only, so it can only
						// leave the list when the resolution is deleted.
						ProviderColumns.Add(new ColumnRepr(providerColumn, true));
					}

					m_bindColumnMapping(ProviderColumns, -1);
					m_bindResolutions(ProviderResolutions, -1);
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error adding Resolution. Message: {0}", ex.Message);
				ShowError(ex);
			}
		}

		/* This event is fired when a user clicks the "Next" button.
		 */
		protected void ButtonNext_Clicked(Object sender, EventArgs e)
		{
			try
			{
				// With SelectedProviderID still 0, m_getProvider reads the type dropdown; for a
				// copy entry it creates the copy and stores the copy's ID.
				m_setConfigView("CONFIG_COLUMS");
				m_bindProvider(m_getProvider(SelectedProviderID));
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error binding provider view. Message {0}", ex.Message);
				ShowError(ex);
			}
		}

		#endregion

		#region Buttons

		/* This event is fired when the user clicks save.
		 */
		protected void ButtonSaveProvider_Clicked(Object sender, EventArgs e)
        {
		    try
		    {
		        // Commit is reached only after the update, the Save event handlers and the success
		        // message, so handlers run inside the transaction, and any exception before it
		        // skips the commit.
		        using (AutoTransaction dbt = new AutoTransaction())
		        {
		            m_nlog.Info("Start save provider");

		            // Validation is on here, so a provider without a name throws before anything
		            // is written.
		            ReportDataProvider rdp = m_collectProvider(true);
		            rdp.Update();

		            Save(this, rdp.ID);

		            ShowSuccess("Saved provider successfully!");

		            dbt.Commit();

		            // A provider created in this request gets its new ID, so the next postback
		            // edits it instead of creating another one.
		            SelectedProviderID = rdp.ID;

		            m_nlog.Info("Provider {0} saved", rdp);

		            // Re-entering the config view empties both lists, so m_bindProvider reloads
		            // them from the saved provider with its stored IDs.
		            m_setConfigView("CONFIG_COLUMS");
		            m_bindProvider(rdp);
		        }

		    }
		    catch (Exception ex)
		    {
		        m_nlog.ErrorException(String.Format("Error saving provider. Message: {0}", ex.Message), ex);

		        ShowError(ex);
		    }
		}

		/* This event is fired when the user clicks cancel.
		 */
		protected void ButtonCancelProvider_Clicked(object sender, EventArgs e)
		{
			try
			{
				// The list view is shown before Cancel fires, so the host sees the control already
				// reset.
				m_setListView();
				Cancel(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error canceling edit provider view. Message {0}", ex.Message);
				ShowError(ex);
			}
		}

		/* This event is fired when the user has clicked to delete a provider.
		 */
		protected void ButtonConfirmDelete_Click(Object sender, EventArgs e)
		{
			// Deleting is a soft delete: the provider is flagged Deleted and updated inside this
			// transaction.
			Transaction
				delete = Transaction.BeginTransaction();

			ReportDataProvider
				rdp = m_getProvider(SelectedProviderID);

			try
			{
				int
					saveId = rdp.ID;

				rdp.Deleted = true;

				rdp.Update();

				// The server is told about the removal only after the database update has
				// succeeded.
				WelmeRelClientCmd
					welmeRelCmd = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
				welmeRelCmd.Connect("TRUST", WebContext.Session.User.Username, null);
				welmeRelCmd.CmdToServer(new RemoveReportDataProviderCmdBuilder(rdp.ID));
				welmeRelCmd.Disconnect();

				// Commit happens only after the server command has returned without an exception.
				delete.Commit();

				m_setListView();

				Delete(this, saveId);
			}
			catch (Exception ex)
			{
				// On any failure the transaction is rolled back and the flag is reset and written
				// again. A ReportingDependencyException is shown with a prefix that names
				// dependent queries.
				delete.Rollback();

				rdp.Deleted = false;
				rdp.Update();

				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error deleting provider. Message {0}", ex.Message);
				if (ex is ReportingDependencyException)
				{
					ShowError(new Exception("Found dependent queries: " + ex.Message));
				}
				else
				{
					ShowError(ex);
				}
			}
		}

		#endregion

		#region Control State

		/* Collects a provider based on all UI configuration. Used when saving.
		 */
		private ReportDataProvider m_collectProvider(bool bDoValidate)
		{
			// Starts from the provider cached for this request; name and description are taken
			// from the text boxes as typed.
			ReportDataProvider rdp = m_getProvider(SelectedProviderID);

			rdp.Name = TextBoxDataProviderName.Text;
			rdp.ProviderDescription = TextBoxDataProviderDescription.Text;

			// Clear all provider columns/resolutions in the provider object to
			// remove duplicates when editing same provider multiple times
			rdp.Resolutions.Clear();
			rdp.Columns.Clear();

			// Provider columns of the resolutions are gathered first so the column loop below can
			// leave them out.
			List<Column> resolutionColumns = new List<Column>();
			foreach (ResolutionRepr resRepr in ProviderResolutions)
			{
				Resolution resolution = resRepr.ToResolution();
				Column providerColumn = resolution.GetProviderColumn();

				if (providerColumn != null)
					resolutionColumns.Add(providerColumn);
			}

			foreach (ColumnRepr col in ProviderColumns)
			{
				Column colObject = col.ToColumn();

				/* Resolution columns belong to the resolutions collected above. We do not want to include
				 * them in the Provider Column list.
				 */
				if (resolutionColumns.Contains(colObject))
					continue;

				/* If the column's data store slot is already occupied then remove that columns
				 * database info.
				 */
				if (rdp.Columns.IsSlotOccupied(colObject))
				{
					colObject.ReportDataStoreSlot = new DbColumn();
				}
				
				rdp.Columns.Add(colObject);
			}
			
			// Resolutions are paired with grid rows by position: the nth resolution takes custom
			// data from the nth row's property control, even when that value is empty. Resolutions
			// beyond the row count keep the data held in their ResolutionRepr.
			int resolutionsWithCustomData = 0;

			foreach (ResolutionRepr resolutionRepr in ProviderResolutions)
			{
				Resolution resolution = resolutionRepr.ToResolution();
				if (resolutionsWithCustomData < GridViewResolutions.Rows.Count)
				{
					ObjectPropertyControl opc = GridViewResolutions.Rows[resolutionsWithCustomData++].FindControl("ObjectPropertyControl") as ObjectPropertyControl;
					if (opc != null)
					{
						resolution.CustomData = opc.SelectedValue;
					}
				}
				rdp.AddResolution(resolution);
			}

			// The only validation is a non-empty name; previews in
			// GridViewResolutions_RowDataBound pass false to skip it.
			if(bDoValidate)
			{
				if(String.IsNullOrEmpty(rdp.Name))
				{
					throw new Exception("Provider must have a name");
				}
			}

			return rdp;
		}

		/* Columns the user has configured in edit view. SAVE when creating new provider.
		 */
		private ArrayList ProviderColumns
		{
			get
			{
				// Created on first access and kept in ViewState, so the list and the serializable
				// ColumnRepr items in it persist across postbacks.
				if (ViewState["Columns"] == null)
				{
					ViewState["Columns"] = new ArrayList();
				}

				return (ArrayList)ViewState["Columns"];
			}
		}

		/* Resolutions the user has configured in edit view. SAVE when creating new provider.
		 */
		private ArrayList ProviderResolutions
		{
			get
			{
				// Same lazy pattern under its own key; the items are ResolutionRepr objects.
				if (ViewState["Resolution"] == null)
				{
					ViewState["Resolution"] = new ArrayList();
				}

				return (ArrayList)ViewState["Resolution"];
			}
		}

		/* Resolution Representation. Serializable object with some resolution data.
		 */
		[Serializable]
		public class ResolutionRepr
		{
			/// <summary>
			/// Holds only the values needed to rebuild the resolution through TypeManager, so it
			/// can be stored in ViewState.
			/// </summary>
			private int m_iID;
			private string m_strData;
			private Type m_Type;
			private string m_strDataField;
			private string m_strDataFieldType;

			public ResolutionRepr(Resolution res)
			{
				m_iID = res.ID;
				m_strData = res.CustomData;
				m_Type = res.GetType();

				// The data field name and type are stored only when the resolution uses a data
				// field other than DataField.Empty; otherwise both stay null.
				if (!res.UsingDataField.Equals(DataField.Empty))
				{
					m_strDataField = res.UsingDataField.Name;
					m_strDataFieldType = res.UsingDataField.DataType.FullName;
				}
			}

			public int ID
			{
				get { return m_iID; }
				set { m_iID = value; }
			}

			public string CustomData
			{
				get { return m_strData; }
				set { m_strData = value; }
			}

			public Type Type
			{
				get { return m_Type; }
				set { m_Type = value; }
			}

			public string FieldName
			{
				get { return m_strDataField; }
				set { m_strDataField = value; }
			}

			public string FieldType
			{
				get { return m_strDataFieldType; }
				set { m_strDataFieldType = value; }
			}

			public override bool Equals(object obj)
			{
				// Equality compares hash codes, which come only from the type name, so two
				// resolutions of the same type count as equal whatever their ID or data. This is
				// what blocks duplicate non-Multi types.
				return obj is ResolutionRepr && obj.GetHashCode().Equals(GetHashCode());
			}

			public override int GetHashCode()
			{
				return Type.Name.GetHashCode();
			}

			/*
			 * Convert internal representation to actual object
			 */
			public Resolution ToResolution()
			{
				// The stored values are written into a dictionary under the keys TypeManager.Load
				// reads, together with the assembly and type names, and the object is built from
				// that.
				Dictionary<string, object> obj = new Dictionary<string, object>();

				obj["assembly_name"] = m_Type.Assembly.GetName().FullName;
				obj["type_name"] = m_Type.FullName;
				obj["res_id"] = m_iID;
				obj["res_cust_data"] = m_strData;
				obj["res_data_field"] = m_strDataField;
				obj["res_data_field_type"] = m_strDataFieldType;

				LoadableType lt = new LoadableType(obj, m_iID);

				return (Resolution)TypeManager.Load(lt, true);
			}
		}

		/* Column Representation. Serializable object with some column data.
		 */
		[Serializable]
		public class ColumnRepr
		{
			private int m_iID;
			private string m_strName;
			private Type m_Type;
			private string m_strSlot;
			private string m_strFieldName;
			private string m_strDisplayName;
			private Type m_FieldType;
			private string m_strCustomData;
			private bool m_bIsReadOnly;
			private string m_strTableName;
			private Type m_SlotType;

			/// <summary>
			/// The column, its data field and its data store slot are copied out; bReadOnly only
			/// controls whether the grid allows editing and removing the row.
			/// </summary>
			public ColumnRepr(Column c, bool bReadOnly)
			{
				m_iID = c.ID;
				m_strName = c.Name;
				m_strCustomData = c.CustomField;
				m_strFieldName = c.DataField.Name;
				m_FieldType = c.DataField.DataType;
				m_strSlot = c.ReportDataStoreSlot.ColumnName;
				m_strTableName = c.ReportDataStoreSlot.SourceTable;
				m_SlotType = c.ReportDataStoreSlot.DataType;
				m_Type = c.GetType();

				m_strDisplayName = c.TypeDisplayName;
				m_bIsReadOnly = bReadOnly;
			}

			public Type FieldType
			{
				get { return m_FieldType; }
				set { m_FieldType = value; }
			}

			public string FieldName
			{
				get { return m_strFieldName; }
				set { m_strFieldName = value; }
			}

			public string TypeDisplayName
			{
				get { return m_strDisplayName; }
				set { m_strDisplayName = value; }
			}

			public Type Type
			{
				get { return m_Type; }
				set { m_Type = value; }
			}

			public string Name
			{
				get { return m_strName; }
				set { m_strName = value; }
			}

			public string CustomField
			{
				get { return m_strCustomData; }
				set { m_strCustomData = value; }
			}

			public string Slot
			{
				get { return m_strSlot; }
				set { m_strSlot = value; }
			}

			public int ID
			{
				get { return m_iID; }
				set { m_iID = value; }
			}

			public bool IsRO
			{
				get { return m_bIsReadOnly; }
				set { m_bIsReadOnly = value; }
			}

			public override int GetHashCode()
			{
				// Equality goes by Name alone, so two columns of different types with the same
				// name are equal.
				return Name.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				return obj is ColumnRepr && obj.GetHashCode().Equals(GetHashCode());
			}

			/*
			 * Convert internal representation to Column object.
			 */
			public Column ToColumn()
			{
				Dictionary<string, object> obj = new Dictionary<string, object>();

				obj["assembly_name"] = m_Type.Assembly.GetName().FullName;
				obj["type_name"] = m_Type.FullName;
				obj["col_id"] = m_iID;
				obj["col_name"] = m_strName;
				obj["col_custom_data"] = m_strCustomData;
				// An empty slot name is passed as null rather than as an empty string.
				obj["col_data_store_slot"] = String.IsNullOrEmpty(m_strSlot) ? null : m_strSlot;
				obj["col_data_field"] = m_strFieldName;
				obj["col_data_field_type"] = m_FieldType;
				obj["col_data_store_table"] = m_strTableName;

				LoadableType lt = new LoadableType(obj, m_iID);

				return (Column)TypeManager.Load(lt, true);
			}
		}

		/* Private: ID of the selected provider. 0 = new.
		 */
		private int SelectedProviderID
		{
			// The key is prefixed with UniqueID so several instances on one page keep separate
			// IDs. Convert.ToInt32(null) returns 0, so a missing entry reads as "new provider".
			get { return Convert.ToInt32(ViewState[UniqueID + "PROVIDER_ID"]); }
			set { ViewState[UniqueID + "PROVIDER_ID"] = value; }
		}

		/* Used in the edit process to keep track of the current provider configuration.
		 */
		private ReportDataProvider m_provider = null;

		/* Gets current selected (edit) provider.
		 */
		private ReportDataProvider m_getProvider(int iID)
		{
			if (m_provider == null)
			{
				// A positive ID is read from storage; otherwise the type dropdown decides, and
				// int.Parse throws if its value is not numeric.
				if (iID > 0)
					m_provider = new ReportDataProviderReader().GetByID(iID);
				else
				{
					// is drop down of a installed provider

					int
						providerTypeId = int.Parse(DropDownListProviderType.SelectedValue);

					foreach (ReportDataProviderType type in new ReportDataProviderReader().GetTypes())
					{
						if (type.LoadableType.ID == providerTypeId)
						{
							// A provider taken from an installed type gets its default columns and
							// resolution set up before editing.
							m_provider = type.Provider;
							m_provider.SetupDefaultColumns();
							m_provider.SetupDefaultResolution();

							break;
						}
					}

					// is copy

					if (m_provider == null && providerTypeId < 0)
					{
						int
							iBaseProviderID = -providerTypeId;

						ReportDataProvider rdpOriginal = new ReportDataProviderReader().GetByID(iBaseProviderID);
						if (rdpOriginal == null)
						{
							throw new NotFoundException(string.Format("Provider ID = {0} not found", iBaseProviderID));
						}

						string
							strUniquePrefix = generateUniquePrefix(rdpOriginal.Name);

						QueryWriter
							qwOriginal = (QueryWriter)BOItem.CreateBoItem("reportv3_query", "report_query_id", rdpOriginal.QueryID);

						// use template manager in order to use its deep copy facilities

						TemplateManager
							tmCopy = new TemplateManager();

						// While the copy is made, each copied query writer and provider gets the
						// unique prefix added to its name.
						tmCopy.ItemUpdating += new TemplateImporter.ItemUpdatingEventHandler(delegate(BOItem item)
						{
							if (item is QueryWriter)
							{
								QueryWriter qw = item as QueryWriter;

								qw.Name = strUniquePrefix + qw.Name;
							}
							else if (item is ReportDataProvider)
							{
								ReportDataProvider rdp = item as ReportDataProvider;

								rdp.Name = strUniquePrefix + rdp.Name;
							}
						});

						QueryWriter
							qwCopy = (QueryWriter)tmCopy.Copy(qwOriginal);

						TemplateBag
							providerCopyBag = tmCopy.GetTemplateByObject(qwCopy.ID, "WelmeRel.Reporting.v3.QueryWriter");

						TemplateBag
							providerCopyBagSub = tmCopy.GetTemplatesByParent(providerCopyBag.ID).FindIf(delegate(TemplateBag tb)
						{
							// The copied provider is found as a child template of the query copy
							// whose object type contains both substrings.
							return tb.ObjectType.IndexOf("WelmeRel.Reporting.v3") > -1 && tb.ObjectType.IndexOf("Provider") > -1;
						});

						// if copy succeeded, continue like the provider was an installed one...

						if (providerCopyBagSub != null)
						{
							m_provider = new ReportDataProviderReader().GetByID(providerCopyBagSub.ObjectID);

							// Storing the copy's ID means later postbacks load the copy instead of
							// copying again.
							SelectedProviderID = m_provider.ID;
						}
						else
						{
							m_nlog.Error("Failed to create copy of provider {0}", iBaseProviderID);

							throw new Exception("Failed to create copy of provider");
						}
					}
				}
			}

			return m_provider;
		}

		/* Used when seeing if a name is available.
		 */
		private bool isNameAvailable(string strName)
		{
			// An ID of -1 from the name lookup is taken to mean the name is free.
			return new ReportDataProviderReader().GetIDByName(strName) == -1;
		}

		/* Creates a prefix that upon adding to a Name will generate a new unique name.
		 */
		private string generateUniquePrefix(string strBaseName)
		{
			string strPrefixResult = "CopyOf";
			int iCount = 1;

			// For "Sales" it tries "CopyOfSales", then "Copy1OfSales", "Copy2OfSales" and so on
			// until a name is free.
			while (!isNameAvailable(strPrefixResult + strBaseName))
			{
				strPrefixResult = string.Format("Copy{0}Of", iCount++);
			}

			return strPrefixResult;
		}

		/* Gets installed columns.
		 */
		private IEnumerable<Column> m_getColumns()
		{
			return m_getLoadable<Column>();
		}

		/* Gets installed resolutions. When there is a current provider, only the resolutions
		 * it supports are returned.
		 */
		private IEnumerable<Resolution> m_getResolutions()
		{
			// This is an iterator, so m_getProvider runs only when the result is enumerated, and
			// on a new provider it may create one, including a copy.
			ReportDataProvider anyProvider = m_getProvider(SelectedProviderID);

			if (anyProvider != null)
			{
				foreach (Resolution res in m_getLoadable<Resolution>())
				{
					// With a provider, only resolutions it supports are returned.
					if (anyProvider.SupportResolution(res))
						yield return res;
				}
			}
			else
				foreach (Resolution res in m_getLoadable<Resolution>())
					yield return res;
		}

		/* Cache installed LoadableType types to avoid fetching every time we
		 * cycle through LoadableTypes.
		 */
		private Dictionary<Type, List<LoadableType>> m_LT = new Dictionary<Type, List<LoadableType>>();

		/* Created to improve performance on not fetching LoadableTypes every
		 * time we ask for them.
		 */
		private IEnumerable<T> m_getLoadable<T>() where T : ILoadable
		{
			// The LoadableType list for each base type is fetched once per control instance; each
			// enumeration still loads the objects again.
			if (!m_LT.ContainsKey(typeof(T)))
			{
				m_LT[typeof(T)] = new List<LoadableType>();

				TypeCollection tc = new TypeCollection();
				tc.LoadByBaseType(typeof(T));

				foreach (LoadableType lt in tc)
					m_LT[typeof(T)].Add(lt);
			}

			foreach (LoadableType lt in m_LT[typeof(T)])
			{
				// Objects that fail to load come back null and are skipped, so an unloadable type
				// does not appear in any list.
				T obj = (T)TypeManager.Load(lt, false);

				if (obj != null)
					yield return obj;
			}
		}

		#endregion

		#region ILayoutContent Members

		/// <summary>
		/// The layout calls this after loading; initialization runs only on the first request, and
		/// postbacks keep the view held in ViewState.
		/// </summary>
		public void OnLoaded(bool bIsPostBack)
		{
			if(!bIsPostBack)
				this.InitControl();
		}

		#endregion
	}
}
