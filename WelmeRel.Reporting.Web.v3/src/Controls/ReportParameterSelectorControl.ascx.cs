/*
 * Hosts a set of report SQL parameter editor controls inside one placeholder and acts as their
 * single front end for creating them, looking them up, reading and writing values, and switching
 * visibility. InitControl or AddParameter loads each child from its parameter's ASCX path, and
 * m_AppendControl gives it an ID and subscribes this control to its events. A value change in one
 * child is passed to every other child through Update, then raised as ValueChanged. On postback,
 * LoadViewState rebuilds the children from the IDs and types that SaveViewState stored, so the
 * same tree exists again. ReportDefinitionContext lives in ViewState, and Queries is loaded from
 * its scope on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix;
using Privitix.DAO;
using WelmeRel.Online;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3;
using Privitix.Web.UI;
using NLog;
using System.Linq;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class ReportParameterSelectorControl : UserControlBase
    {
        /// <summary>
        /// Container for the parameter instance controls; every lookup in this class searches only
        /// beneath it.
        /// </summary>
        protected PlaceHolder PlaceHolderParameterInstances;

        /// <summary>
        /// Cache behind Queries, filled on first read and reused after that for this control
        /// instance.
        /// </summary>
        List<Query> m_QuerySource = null;
        bool m_bShowLables = false;
        /// <summary>
        /// Backing field for ShowVariables, which defaults to true.
        /// </summary>
        bool m_bShowVariables = true;

        /// <summary>
        /// Applied to each child as it is appended; InitControl then sets edit mode per parameter,
        /// replacing this value for the controls it creates.
        /// </summary>
        bool m_bEnableEdit = false;

        /// <summary>
        /// Event for control error
        /// </summary>
        public event EventHandler<ErrorEventArgs> ControlError;

        #region Members (i.e. fields)

        /// <summary>
        /// IDs of the children rebuilt from view state, set in LoadViewState.
        /// </summary>
        string[] m_ViewStateParamIDs = null;

        #endregion

        #region Event handling

        /// <summary>
        /// A parameter value has changed.
        /// </summary>
        public event ReportParameterInstanceEventHandler ValueChanged;
        #endregion

        /// <summary>
        /// Handler for the page load event.
        /// </summary>
        protected override void Page_Load(object sender, EventArgs e)
        {
        }

        #region Properties

        /// <summary>
        /// Raised with the edited ReportSqlParameter as the sender rather than the child control.
        /// </summary>
        public event EventHandler ParameterEditing;

        public bool ShowLables
        {
            get { return m_bShowLables; }
            set { m_bShowLables = value; }
        }

        public bool ShowVariables
        {
            get { return m_bShowVariables; }
            set { m_bShowVariables = value; }
        }
        public bool EnableEdit
        {
            get { return m_bEnableEdit; }
            set { m_bEnableEdit = value; }
        }

        #endregion

        /// <summary>
        /// Clean control
        /// </summary>
        public void Clear()
        {
            // Removes every child, so the next SaveViewState stores empty ID and type lists.
            PlaceHolderParameterInstances.Controls.Clear();
        }
        
        /// <summary>
        /// Set parameter value
        /// </summary>
        /// <param name="name">parameter name</param>
        /// <param name="strValue">value string</param>
        public void SetValueString(string name, string strValue)
        {
            // Every control whose GetName matches receives the string; if no name matches, nothing
            // happens.
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                if (control.GetName() == name)
                    control.SetValue(strValue);
            }
        }

        /// <summary>
        /// AddParameter to control
        /// </summary>
        /// <param name="param"></param>
        public void AddParameter(ReportSqlParameter param)
        {
            // Throws ArgumentException, not ArgumentNullException, for a null parameter.
            if (param == null)
                throw new ArgumentException("Parameter cannot be null");

            // Duplicates are detected with ReportSqlParameter.Equals against each existing child;
            // if one matches, the call adds nothing.
            bool bExist = false;
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                ReportSqlParameter reportParam = control.ToReportSqlParameter();
                if (reportParam != null && reportParam.Equals(param))
                {
                    bExist = true;
                    break;
                }

            }

            if (!bExist)
            {
                // The control is appended, which gives it an ID and wires its events, before it is
                // initialised, put in Select mode and rendered.
                IReportSqlParameterInstanceControl newControl = (IReportSqlParameterInstanceControl)LoadControl(param.VirtualASCXFilePath);
                m_AppendControl(newControl, param.Name);
                newControl.InitControl(param, ReportDefinitionContext);
                newControl.SetDisplayMode(ParameterDisplayMode.Select);
                newControl.Render();
            }
        }

        /// <summary>
        /// Get ReportSqlParameter by name
        /// </summary>
        /// <param name="strParamName">parameter name</param>
        /// <returns>The matching ReportSqlParameter, or null</returns>
        public ReportSqlParameter GetParameterByName(string strParamName)
        {
            // Linear scan that returns the first child whose parameter Name matches, or null if
            // none does.
            if (strParamName == null)
                throw new ArgumentException("strParamName cannot be null");

            ReportSqlParameter paramReturn = null;
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                ReportSqlParameter param = control.ToReportSqlParameter();
                if (param != null && param.Name == strParamName)
                {
                    paramReturn = param;
                    break;
                }

            }
            return paramReturn;
        }

        /// <summary>
        /// Remove parameter in Placeholder
        /// </summary>
        /// <param name="strParamName">parameter name</param>
        public void RemoveParameter(string strParamName)
        {
            if (strParamName == null)
                throw new ArgumentException("Parameter cannot be null");

            IReportSqlParameterInstanceControl controlFind = null;

            // Only the first child with a matching name is found, so only that one is removed.
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                ReportSqlParameter param = control.ToReportSqlParameter();
                if (param != null && param.Name == strParamName)
                {
                    controlFind = control;
                    break;
                }

            }

            if (controlFind != null)
            {
                PlaceHolderParameterInstances.Controls.Remove((Control)controlFind);
            }

        }

        public void HideAll()
        {
            // Each found item is a control in the tree, so it can be treated as a Control to hide
            // it.
            foreach (Control control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))            
                control.Visible = false;
         
        }

        /// <summary>
        /// Toggle parameter visibility to control
        /// </summary>
        /// <param name="strParameterName"></param>
        /// <param name="bVisibility"></param>
        public void ToggleVisibility(string strParameterName, bool bVisibility)
        {
            // Takes the first child whose GetName matches; the null check covers a name that has
            // no control.
            IReportSqlParameterInstanceControl controlFind = Privitix.Collections.Enumerable.FindIf<IReportSqlParameterInstanceControl>(m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances), p => p.GetName() == strParameterName);
            if (controlFind != null)
                ((Control)controlFind).Visible = bVisibility;
        }




        /// <summary>
        /// Shortcut with no saved values and edit mode off, so every parameter starts visible
        /// unless the role rules below hide it.
        /// </summary>
        public void InitControl(IEnumerable<ReportSqlParameter> parameters, ReportDefinitionContext context)
        {
            InitControl(parameters, context, null, false);
        }

        /// <summary>
        /// Rebuilds all children from parameters. When editReport is false, each child's
        /// Control.Visible comes from pm. When it is true, Control.Visible is left as it is and the
        /// stored flag is passed inverted to SetVisibility.
        /// </summary>
        public void InitControl(IEnumerable<ReportSqlParameter> parameters, ReportDefinitionContext context, ParameterValues pm, bool editReport)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters", "parameters is null.");

            ReportDefinitionContext = context;

            // Set up all the parameter wrapper controls.           
            PlaceHolderParameterInstances.Controls.Clear();

            // Same object as pm, read only in the edit branch.
            ParameterValues paramStat = pm;

            // Create the controls
            foreach (ReportSqlParameter param in parameters)
            {

                bool visible = true;

                // Example: pm holds "Region" with Visible false, so visible becomes false; a
                // parameter missing from pm keeps true.
                if (!editReport && pm != null)
                    visible = pm.ContainsParameter(param.Name) ? pm[param.Name].Visible : true; 

                
                IReportSqlParameterInstanceControl paramInstance = (IReportSqlParameterInstanceControl)LoadControl(param.VirtualASCXFilePath);
                m_AppendControl(paramInstance, param.Name);

                if (editReport)
                {
                    // Edit mode: a stored Visible of false becomes SetVisibility(true); a
                    // parameter without a stored value gets false.
                    if (paramStat != null && paramStat.ContainsParameter(param.Name))
                        paramInstance.SetVisibility(!paramStat[param.Name].Visible);                    
                    else
                        paramInstance.SetVisibility(false);
                }

                // Site-admin status is judged only by the application's BOType string and is
                // computed again for each parameter.
                bool isSiteAdmin = WebContext.Application.BOType == "WelmeRel.SiteAdminApplication.SiteAdminApplication";
               
                paramInstance.InitControl(param, ReportDefinitionContext);
                paramInstance.SetDisplayMode(ParameterDisplayMode.Select);
                // Editing is allowed only for a site admin and never for ApplicationID, replacing
                // the EnableEdit value applied in m_AppendControl.
                paramInstance.SetEnableEdit(param.Name != "ApplicationID" && (isSiteAdmin));

                // For a non-admin, data-scope parameters and ApplicationID are always hidden,
                // whatever pm says; the second test amounts to !isSiteAdmin. Example: a non-admin
                // with ApplicationID marked visible in pm still gets Visible false.
                if ((param is DataScopeReportSqlParameter && !isSiteAdmin) || (param.Name == "ApplicationID" && WebContext.Application.BOType != "WelmeRel.SiteAdminApplication.SiteAdminApplication"))
                    ((Control)paramInstance).Visible = false;
                else if(!editReport)
                    ((Control)paramInstance).Visible = visible;
                            

            }

            // The second pass renders each child only after all of them are in the placeholder; a
            // hidden ApplicationID is then given the current application's ID as its value.
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                control.Render();
                if(control.GetName() == "ApplicationID" && !((Control)control).Visible)
                {
                    control.SetValue(new GenericReportParameter(WebContext.Application.ID));
                }
            }
        }

        /// <summary>
        /// Hide unselected parameter values 
        /// </summary>        
        public void HideUnselected()
        {
            // Passes true to every child.
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
                control.HideUnselectedValues(true);
        }

        /// <summary>
        /// Enable only spesific parameter values
        /// </summary>
        /// <param name="parameters">Parameters with values</param>
        public void EnableValues(ParameterValues parameters)
        {
            // A null parameters argument throws on the first child; children with no entry keep
            // their current state.
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                string name = control.GetName();
                if (parameters.ContainsParameter(name))
                    control.EnableValues(parameters[name]);
            }
        }

        /// <summary>
        /// Hide hide checkboxes
        /// </summary>
        public void HideCheckBoxesEnabled(bool enabled)
        {
            // Iterates the same set of children as the other methods, through GetSqlParameters.
            foreach (IReportSqlParameterInstanceControl control in GetSqlParameters())
                control.ToogleHiddenEnabled(enabled);
        }

        /// <summary>
        /// Render parameters
        /// </summary>
        public void RenderParameters()
        {

            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                control.Render();
            }
        }

        #region Helper methods

        /// <summary>
        /// Also used by LoadViewState, so rebuilt children get the same ID and the same event
        /// wiring as when they were first created. The ID is the parameter name, which is what
        /// GetName-based lookups compare against.
        /// </summary>
        private void m_AppendControl(IReportSqlParameterInstanceControl ctrl, string strID)
        {
            PlaceHolderParameterInstances.Controls.Add((Control)ctrl);
            ((Control)ctrl).ID = strID;
            ctrl.SetParentControl(this);
            ctrl.ControlError += ParamControl_Error;
            ctrl.ValueChanged += ParamControl_OnValueChanged;
            ctrl.SetEnableEdit(EnableEdit);

            ctrl.Deleting += ParamControl_OnDeleting;
            ctrl.Editing += ParamControl_OnEditing;

        }

        private void ParamControl_Error(object sender, ErrorEventArgs e)
        {
            // forward the event from the parameter control to the subscribers of this event.
            if (ControlError != null)
                ControlError(sender, e);
        }

        private void ParamControl_OnDeleting(object sender, EventArgs e)
        {
            // Removes the sender from the placeholder without raising any event to this control's
            // subscribers.
            PlaceHolderParameterInstances.Controls.Remove((Control)sender);

        }

        private void ParamControl_OnEditing(object sender, EventArgs e)
        {

            // The child is asked for its ReportSqlParameter only when someone is subscribed.
            if (ParameterEditing != null)
            {
                IReportSqlParameterInstanceControl control = ((IReportSqlParameterInstanceControl)sender);
                ReportSqlParameter param = control.ToReportSqlParameter();
                ParameterEditing(param, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fan-out: every other child gets Update with the changed name and value, and only then
        /// are outside subscribers notified.
        /// </summary>
        private void ParamControl_OnValueChanged(string strName, object value)
        {
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                if (control.GetName() != strName)
                    control.Update(strName, value);
            }

            if (ValueChanged != null)
                ValueChanged(strName, value);
        }


        /// <summary>
        /// Lazily yields each child's ToReportSqlParameter result as is, in tree order.
        /// </summary>
        public IEnumerable<ReportSqlParameter> GetParameters()
        {            
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                yield return control.ToReportSqlParameter();
            }
        }

        public IEnumerable<IReportSqlParameterInstanceControl> GetSqlParameters()
        {
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                yield return control;
            }
        }

        /// <summary>
        /// Set parameter values
        /// </summary>
        /// <param name="values"></param>
        public void SetValues(ParameterValues values)
        {
            if (values == null) throw new ArgumentNullException("values", "values is null.");

            // Copies the children into a list so the order can be changed before values are set.
            List<IReportSqlParameterInstanceControl> controls = new List<IReportSqlParameterInstanceControl>(m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances));
            
            // Move ApplicationID parameter control to the front of the list. its values are used when populating other values, so it is important to set them.
            if (controls.Count > 1)
            {                
                // Example: [Region, ApplicationID, Date] becomes [ApplicationID, Region, Date]; an
                // index of 0 or -1 leaves the order alone.
                int idx= controls.FindIndex(_param => _param.GetName() == "ApplicationID");
                if (idx > 0)
                {
                    IReportSqlParameterInstanceControl control = controls[idx];
                    controls.RemoveAt(idx);
                    controls.Insert(0, control);
                } 
            }

            foreach (IReportSqlParameterInstanceControl control in controls)
            {
                string name = control.GetName();
                // Children with no entry in values keep their current value.
                if (values.ContainsParameter(name))
                {
                    control.SetValue(values[name]);
                }
            }

        }

        public ParameterValues GetValues()
        {
            // Builds one entry per child, keyed by GetName, from the parameter's storable form of
            // the current value.
            ParameterValues _values = new ParameterValues();

            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {                                
                string name = control.GetName();                
                var reportParam = control.ToReportSqlParameter();
                ReportParameter storableParameter = reportParam.ToStorableParameter(control.GetValue());

                try{
                    // Visible is stored as the inverse of GetVisibility, and InitControl inverts
                    // it back in edit mode; any exception from this assignment is swallowed, so
                    // the entry is still added.
                    storableParameter.Visible = !control.GetVisibility();
                }catch{}

                _values.AddParameter(name, storableParameter);
            }
            

            return _values;
        }

        /// <summary>
        /// Gets a specific parameter value.
        /// </summary>
        /// <param name="strName">The other control's name</param>
        /// <returns>The parameter value as an object</returns>
        public ReportParameter GetValue(string strName)
        {
            ReportParameter value = null;

            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                if (control.GetName() == strName)
                {
                    // An uninitiated child is rendered first, so GetValue reads it from a rendered
                    // control.
                    if (!control.GetIsInitiated()) control.Render();                    
                    // The first match wins; with no match the method returns null.
                    value = control.ToReportSqlParameter().ToStorableParameter(control.GetValue());
                    break;                 
                }
                
            }

            return value;
        }

        /// <summary>
        /// Enable Autopostback for parameter
        /// </summary>
        /// <param name="strName">The other control's name</param>
        public void EnableNotify(string strName)
        {
            // Turns on autopostback only for the first child with that name.
            foreach (IReportSqlParameterInstanceControl control in m_FindReportSqlParameterInstanceControl(PlaceHolderParameterInstances))
            {
                if (control.GetName() == strName)
                {
                    control.SetAutoPostback(true);
                    break;
                }

            }
        }

        public IEnumerable<Query> Queries
        {
            get
            {
                // Requires ReportDefinitionContext to be set, since its ScopeID selects the
                // queries.
                if (m_QuerySource == null)
                {
                    QueryReader reader = new QueryReader();
                    m_QuerySource = new List<Query>(reader.GetByScope(ReportDefinitionContext.ScopeID, false));
                }

                return m_QuerySource;
            }

        }

        public Query GetQuery(string strQueryName)
        {

            // Returns the first query whose Name matches.
            return Privitix.Collections.Enumerable.FindIf<Query>(Queries, q => q.Name == strQueryName);

        }

        /// <summary>
        /// Depth-first search that yields a matching control without descending into its children.
        /// </summary>
        private IEnumerable<T> m_FindControls<T>(Control control) where T : Control
        {
            if (control is T)
            {
                yield return control as T;
            }
            else
            {
                foreach (Control ctrl in control.Controls)
                {
                    foreach (T c in m_FindControls<T>(ctrl))
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, and it does not descend into a match, so parameter controls nested inside
        /// another one are not returned. Each call builds a new list, so callers can change the
        /// placeholder's children while iterating the result.
        /// </summary>
        private IEnumerable<IReportSqlParameterInstanceControl> m_FindReportSqlParameterInstanceControl(Control control)
        {
            List<IReportSqlParameterInstanceControl> paramInstanceCtrls = new List<IReportSqlParameterInstanceControl>();

            if (control is IReportSqlParameterInstanceControl)
                paramInstanceCtrls.Add(control as IReportSqlParameterInstanceControl);
            else
            {
                foreach (Control ctrl in control.Controls)
                {
                    foreach (IReportSqlParameterInstanceControl c in m_FindReportSqlParameterInstanceControl(ctrl))
                        paramInstanceCtrls.Add(c);
                }
            }

            return paramInstanceCtrls;
        }






        #endregion // Helper methods

        #region Properties

        /// <summary>
        /// The ReportDefinitionContext of this selector.
        /// </summary>
        public ReportDefinitionContext ReportDefinitionContext
        {
            get
            {
                // The key is prefixed with UniqueID; before anything is stored, the getter returns
                // null.
                return (ReportDefinitionContext)ViewState[this.UniqueID + "ReportDefinitionContext"];
            }
            set
            {
                ViewState[this.UniqueID + "ReportDefinitionContext"] = value;
            }
        }

        #endregion // Properties

        #region Logging

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #endregion // Logging

        #region ViewState code

        /// <summary>
        /// Saves a three-slot array: child IDs, child runtime types and the base state.
        /// LoadViewState reads these slots by position.
        /// </summary>
        protected override object SaveViewState()
        {
            object[] returnValue = new object[3];

            List<string> parameterIDs = new List<string>();
            List<Type> parameterTypes = new List<Type>();

            // Every direct child of the placeholder must implement
            // IReportSqlParameterInstanceControl, or this cast throws.
            foreach (IReportSqlParameterInstanceControl ctrl in PlaceHolderParameterInstances.Controls)
            {
                parameterIDs.Add(((Control)ctrl).ID);
                parameterTypes.Add(ctrl.GetType());
            }

            returnValue[0] = parameterIDs.ToArray();
            returnValue[1] = parameterTypes.ToArray();

            returnValue[2] = base.SaveViewState();

            return returnValue;
        }

        protected override void LoadViewState(object savedState)
        {
            // Only a three-element array is treated as this control's own format.
            if (savedState is object[] && ((object[])savedState).Length == 3)
            {
                object[] savedStateArray = (object[])savedState;

                m_ViewStateParamIDs = (string[])savedStateArray[0];
                Type[] paramTypes = (Type[])savedStateArray[1];

                // Base state, including ReportDefinitionContext, is restored before the children
                // are re-created.
                base.LoadViewState(savedStateArray[2]);

                if (m_ViewStateParamIDs != null && paramTypes != null)
                {
                    // IDs and types are paired by index. Children are recreated from their type
                    // and appended with their old ID, so their own view state can attach to them.
                    // InitControl and Render are not called here.
                    for (int n = 0; n < m_ViewStateParamIDs.Length; n++)
                    {
                        IReportSqlParameterInstanceControl paramInstanceCtrl = (IReportSqlParameterInstanceControl)LoadControl(paramTypes[n], null);

                        m_AppendControl(paramInstanceCtrl, m_ViewStateParamIDs[n]);                        
                        paramInstanceCtrl.SetDisplayMode(ParameterDisplayMode.Select);
                    }
                }
            }
            else
            {
                // Any other saved shape goes to the base class unchanged.
                base.LoadViewState(savedState);
            }
        }

        #endregion
    }
}
