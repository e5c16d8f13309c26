/*
 * Lets a user pick a report SQL parameter type from a dropdown, loads that type's editor user
 * control into a placeholder and hands back the edited, validated parameter through Collect.
 * InitControl or AddParameterInstanceForEdit must run first; the ReportDefinitionContext they use
 * is kept in ViewState so it lasts across postbacks. Changing the dropdown swaps the editor for a
 * fresh one of the new type. Because the editor is added at runtime, SaveViewState records its ID
 * and type and LoadViewState re-creates it on postback. Add, Cancel and editor errors are passed
 * on to the host as events.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;

using Privitix.Web.UI;

using WelmeRel.Online.Command;
using WelmeRel.Reporting.v3;

using Privitix.DAO;
using Privitix.Nmea;
using Privitix.Directory;
using Privitix.Reflection;
#endregion Using Directives

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class ReportParameterEditControl : UserControlBase
    {
        #region Controls
        protected DropDownList DropDownListParamType;
        protected PlaceHolder PlaceHolderParameterInstance;
        protected Button ButtonAdd;
        protected Button ButtonCancel;
        #endregion Controls

        #region Delegates / Events
        public event EventHandler<ErrorEventArgs> ControlError;
        public event EventHandler AddParameter;
        public event EventHandler CancelParameter;
        #endregion Delegates / Events

        #region Publix Methods

        /// <summary>
        /// Order matters: Clear empties the list and editor, binding refills the list, and the
        /// first sorted type is then selected by default, so its editor is loaded. If no types are
        /// found, SelectedValue is empty and loading the editor throws InvalidOperationException.
        /// </summary>
        public void InitControl(ReportDefinitionContext context)
        {
            Clear();
            this.ReportDefinitionContext = context;
            m_BindParameterTypes();
            m_AddParameterControl(DropDownListParamType.SelectedValue);
        }

        public void Clear()
        {
            DropDownListParamType.Enabled = true;
            DropDownListParamType.Items.Clear();
            m_ClearParameterInstance();
        }
        #endregion

        #region Public Properties
        public ReportDefinitionContext ReportDefinitionContext
        {
            get
            {
                // Yields null until a context has been set. Whatever is stored here is serialized
                // into page ViewState, so the context must be serializable.
                return (ReportDefinitionContext)ViewState[UniqueID + "ReportDefinitionContext"];
            }
            set
            {
                ViewState[UniqueID + "ReportDefinitionContext"] = value;
            }
        }

        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Reads only the first control in the placeholder. Throws InvalidOperationException when
        /// there is no editor, when it does not implement IReportSqlParameterInstanceControl, or
        /// when it returns null. Names must be non-empty, must not start with '_', and must not
        /// start with '[' or end with ']'. For example "[x" and "x]" are rejected, but "a[b]c"
        /// passes.
        /// </summary>
        public ReportSqlParameter Collect()
        {
            ReportSqlParameter rp = null;
            IReportSqlParameterInstanceControl paramInstCtrl = null;
            if (PlaceHolderParameterInstance.Controls.Count > 0)
            {
                paramInstCtrl = PlaceHolderParameterInstance.Controls[0] as IReportSqlParameterInstanceControl;
                if (paramInstCtrl != null)
                {
                    rp = paramInstCtrl.ToReportSqlParameter();
                }
            }

            if (rp == null)
            {
                throw new InvalidOperationException("Parameter was null");
            }

            if (string.IsNullOrEmpty(rp.Name))
            {
                throw new InvalidOperationException("Parameter must have a name");
            }

            if (rp.Name.StartsWith("_"))
            {
                throw new InvalidOperationException("Parameter name must not start with the reserved character '_'");
            }

            if (rp.Name.StartsWith("[") || rp.Name.EndsWith("]"))
            {
                throw new InvalidOperationException("Parameter name must not start or end with the reserved character '[' or ']'");
            }

            return rp;
        }

        #endregion Public Methods

        #region Private Methods
        #region Event handlers
        protected void ButtonAdd_Clicked(Object sender, EventArgs e)
        {
            // Raised only when the host has subscribed; the sender is this control, not the
            // button.
            if (AddParameter != null)
            {
                AddParameter(this, EventArgs.Empty);
            }
        }

        protected void ButtonCancel_Clicked(Object sender, EventArgs e)
        {
            if (CancelParameter != null)
            {
                CancelParameter(this, EventArgs.Empty);
            }
        }

        protected void DropDownListParamType_SelectedValueChanged(Object sender, EventArgs e)
        {
            m_AddParameterControl(DropDownListParamType.SelectedValue);
        }

        #endregion Event handlers

        /// <summary>
        /// The old editor is removed before the new one is loaded, so the placeholder holds at most
        /// one editor. The new control's ID is the selected type name. It is appended to the
        /// placeholder before InitControl runs.
        /// </summary>
        private void m_AddParameterControl(string strTypeName)
        {
            m_ClearParameterInstance();

            ReportSqlParameter rp = m_CreateParameterInstanceForEdit(strTypeName);

            if ( rp != null )
            {
                IReportSqlParameterInstanceControl paramInstCtrl = (IReportSqlParameterInstanceControl)LoadControl(rp.VirtualASCXFilePath);
                m_AppendControl(paramInstCtrl, DropDownListParamType.SelectedValue);

                paramInstCtrl.InitControl(rp, ReportDefinitionContext);
                paramInstCtrl.SetDisplayMode(ParameterDisplayMode.Edit);
            }
        }

        /// <summary>
        /// Mono keeps control state by registration order: the editor removed keeps none, and the
        /// one added after it takes none of the posted state (else the posted entries of one
        /// editor's controls would be handed to the other's).
        /// </summary>
        private void m_ClearParameterInstance()
        {
            // Unregistering has to happen before Controls.Clear, because the old controls can no
            // longer be reached once they leave the placeholder.
            foreach (Control ctrl in PlaceHolderParameterInstance.Controls)
            {
                m_UnregisterControlState(ctrl);
            }
            ClearChildControlState();
            PlaceHolderParameterInstance.Controls.Clear();
        }

        /// <summary>
        /// Walks the whole subtree depth-first, so every nested control of the editor is
        /// unregistered too, not just the top-level one.
        /// </summary>
        private void m_UnregisterControlState(Control control)
        {
            Page.UnregisterRequiresControlState(control);
            foreach (Control child in control.Controls)
            {
                m_UnregisterControlState(child);
            }
        }

        /// <summary>
        /// The error handler is attached here, so errors from every editor, including ones
        /// re-created from ViewState, reach ControlError.
        /// </summary>
        private void m_AppendControl(IReportSqlParameterInstanceControl ctrl, string strID)
        {
            PlaceHolderParameterInstance.Controls.Add((Control)ctrl);
            ((Control)ctrl).ID = strID;
            ctrl.ControlError += new EventHandler<ErrorEventArgs>(ParamControl_Error);
            ctrl.SetDisplayMode(ParameterDisplayMode.Edit);
        }


        /// <summary>
        /// Each loadable subtype of ReportSqlParameter becomes an item, except
        /// UserDefinedReportSqlParameter. The item's text is the localized "Reporting" string keyed
        /// by the type name, and its value is the type name itself. Items are sorted by display
        /// text before they are added. For example, texts "Tags" and "Date" end up listed as
        /// "Date", "Tags".
        /// </summary>
        private void m_BindParameterTypes()
        {
            DropDownListParamType.Items.Clear();
            TypeCollection tc = new TypeCollection();
            tc.LoadByBaseType(typeof(ReportSqlParameter));

            //Collect all items in a generic list so we can sort them properly
            List<ListItem> paramTypeItems = new List<ListItem>();
            foreach (LoadableType loadableType in tc)
            {
                //avoid user defined here, since that should be defined from another parameter type control
                if(loadableType.TypeName != "WelmeRel.Reporting.v3.UserDefinedReportSqlParameter")
                    paramTypeItems.Add( new ListItem(Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server[loadableType.TypeName], loadableType.TypeName));
            }

            //sort the generic list items
            paramTypeItems.Sort(delegate(ListItem li1, ListItem li2) 
            {
                // string.CompareTo uses the current culture, so the order follows the session's
                // language rules.
                return li1.Text.CompareTo(li2.Text);
            });

            //Add the items to the dropdownlist in the correct order
            foreach (ListItem item in paramTypeItems)
            {
                DropDownListParamType.Items.Add(item);
            }

        }


#region Parameter Instance Control Management
        /// <summary>
        /// Scans the loadable types for an exact, case-sensitive name match and creates a new
        /// instance of the first match. Throws when no type matches or the loaded object is not a
        /// ReportSqlParameter, so callers never receive null.
        /// </summary>
        private ReportSqlParameter m_CreateParameterInstanceForEdit(string strTypeName)
        {
            ReportSqlParameter param = null;
            TypeCollection tc = new TypeCollection();
            tc.LoadByBaseType(typeof(ReportSqlParameter));
            foreach (LoadableType loadableType in tc)
            {
                if (loadableType.TypeName == strTypeName)
                {
                    param = TypeManager.Load(loadableType, false) as ReportSqlParameter;
                    break;
                }
            }
            if (param == null)
            {
                throw new InvalidOperationException(string.Format("Could not load report parameter with type name {0}", strTypeName));
            }

            return param;
        }

        /// <summary>
        /// A null parameter is silently ignored. The list is rebound before the type is selected,
        /// because setting SelectedValue to a value missing from the list throws
        /// ArgumentOutOfRangeException. Disabling the dropdown stops the type from being changed
        /// while an existing parameter is edited.
        /// </summary>
        public void AddParameterInstanceForEdit(ReportSqlParameter param)
        {
            if (param != null)
            {
                m_BindParameterTypes();
                m_ClearParameterInstance();

                IReportSqlParameterInstanceControl paramInstCtrl = (IReportSqlParameterInstanceControl)LoadControl(param.VirtualASCXFilePath);
                m_AppendControl(paramInstCtrl, param.GetType().FullName);

                paramInstCtrl.InitControl(param, ReportDefinitionContext);
                paramInstCtrl.SetDisplayMode(ParameterDisplayMode.Edit);
                DropDownListParamType.SelectedValue = param.GetType().FullName;
                
                DropDownListParamType.Enabled = false;
            }
        }
#endregion Parameter Instance Control Management

        private void ParamControl_Error(object sender, ErrorEventArgs e)
        {
            if (ControlError != null)
            {
                // The editor's own sender is passed through, so handlers can tell which editor
                // raised the error.
                ControlError(sender, e);
            }
        }
        #endregion Private Methods

        #region ViewState management
        private string[] m_ViewStateParamIDs = null;

        /// <summary>
        /// Saves a three-slot array: editor IDs, editor runtime types, then the base ViewState.
        /// LoadViewState relies on this exact layout. Every placeholder child is cast to
        /// IReportSqlParameterInstanceControl, so any other kind of child control makes this throw
        /// InvalidCastException.
        /// </summary>
        protected override object SaveViewState()
        {
            object[] viewStates = new object[3];

            List<string> paramIDs = new List<string>();
            List<Type> paramTypes = new List<Type>();

            foreach (IReportSqlParameterInstanceControl c in PlaceHolderParameterInstance.Controls)
            {
                paramIDs.Add(((Control)c).ID);
                paramTypes.Add(((Control)c).GetType());
            }

            viewStates[0] = paramIDs.ToArray();
            viewStates[1] = paramTypes.ToArray();
            viewStates[2] = base.SaveViewState();

            return viewStates;
        }

        protected override void LoadViewState(object savedState)
        {
            // Only a three-element array is treated as this control's own format; any other saved
            // state goes to the base class unchanged.
            if ((savedState is object[]) && ((object[])savedState).Length == 3)
            {
                Object[] viewStates = (object[])savedState;
                m_ViewStateParamIDs = (string[])viewStates[0];
                Type[] paramTypes = (Type[])viewStates[1];

                // The base state is restored first, so ReportDefinitionContext is available again
                // before the editors are rebuilt.
                base.LoadViewState(viewStates[2]);
                if (m_ViewStateParamIDs != null && paramTypes != null)
                {
                    // The ID and type arrays are paired by index, so both must have the same
                    // length. Re-created editors are only appended and set to edit mode.
                    // InitControl is not called on them, so their values come from their own
                    // restored state.
                    for (int i = 0; i < m_ViewStateParamIDs.Length; i++)
                    {
                        IReportSqlParameterInstanceControl paramInstCtrlForRefill = (IReportSqlParameterInstanceControl)LoadControl(paramTypes[i], null);
                        m_AppendControl(paramInstCtrlForRefill, m_ViewStateParamIDs[i]);
                        paramInstCtrlForRefill.SetDisplayMode(ParameterDisplayMode.Edit);
                    }
                }
            }
            else
            {
                base.LoadViewState(savedState);
            }
        }
        #endregion ViewState management
    }
}
