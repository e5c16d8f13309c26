/*
 * A web user control that holds one numeric report parameter and switches between a select view,
 * where a value is typed, and an edit view, where the parameter's name and default are defined.
 * InitControl must run first: it stores the parameter, its context and its name in ViewState, and
 * Render, GetValue and ToReportSqlParameter all read them back from there. Render fills the labels
 * and the value box only while the Initiated flag in ViewState is false, then sets it. Typed
 * numbers are parsed with the session's culture, falling back to the parameter's default when the
 * text does not parse.
 */
using System;
using System.Web.UI;
using Privitix.Web.UI;
using WelmeRel.Reporting.v3;
using WelmeRel.Reporting;
using System.Web.UI.WebControls;
using Privitix.Directory;
using NLog;
using System.IO;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public partial class NumberParameterInstanceControl : UserControlBase, IReportSqlParameterInstanceControl
    {
        #region Properties

        private ReportParameterSelectorControl m_Parent = null;

        /// <summary>
        /// The command control that created this instance
        /// </summary>
        public ReportParameterSelectorControl ParentControl
        {
            get
            {
                return m_Parent;
            }
            set
            {
                m_Parent = value;
            }
        }
        
        public bool Initiated
        {
            // Every ViewState key is prefixed with UniqueID so several instances on one page keep
            // separate entries; a missing entry converts to false, so a new control reports not
            // initiated.
            get { return Convert.ToBoolean(this.ViewState[this.UniqueID + "I"]); }
            set { this.ViewState[this.UniqueID + "I"] = value; }
        }


        public ParamRepr Param
        {
            get { return this.ViewState[this.UniqueID + "P"] as ParamRepr; }
            set { this.ViewState[this.UniqueID + "P"] = value; }
        }

        public string Name
        {
            get { return this.ViewState[this.UniqueID + "NAME"] as string; }
            set { this.ViewState[this.UniqueID + "NAME"] = value; }
        }

        public double NumberValue
        {
            get
            {
                double doubleValue = 0;
                // A missing or unparsable entry leaves the value at 0; the stored double is
                // round-tripped through ToString and TryParse with the thread's current culture,
                // not the session's.
                if (this.ViewState[this.UniqueID + "NRVAL"] != null)
                    double.TryParse(this.ViewState[this.UniqueID + "NRVAL"].ToString(), out doubleValue);
                return doubleValue;
            }
            set
            {
                this.ViewState[this.UniqueID + "NRVAL"] = value;
            }
        }        

        public ReportDefinitionContext ReportDefinitionContext
        {
            get { return this.ViewState[this.UniqueID + "ReportDefinitionContext"] as ReportDefinitionContext; }
            set { this.ViewState[this.UniqueID + "ReportDefinitionContext"] = value; }
        }

        #endregion

        #region events
        /// <summary>
        /// The empty delegate lets the event be raised without a null check; "new" hides a base
        /// member of the same name.
        /// </summary>
        public new event System.EventHandler<System.IO.ErrorEventArgs> ControlError = delegate { };
        public event ReportParameterInstanceEventHandler ValueChanged;
        public event EventHandler Deleting;
        public event EventHandler Editing;
        #endregion

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region events bubbling

        protected override void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion

        #region IReportParameterInstanceControl

        public void SetParentControl(ReportParameterSelectorControl parentControl)
        {
            ParentControl = parentControl;
        }

        public string GetName()
        {
            return Name;
        }

        public void SetAutoPostback(bool bAutoPostback)
        {
        }

        public void SetEnableEdit(bool bEnableEdit)
        {
            this.PlaceHolderEdit.Visible = bEnableEdit;
        }

        public bool GetIsInitiated()
        {
            return Initiated;
        }

        public ReportSqlParameter ToReportSqlParameter()
        {
            ReportSqlParameter retParam = null;

            // If neither view is active the method returns null.
            if (MultiViewParameterDisplayMode.GetActiveView() == ViewEdit)
            {

                // Surrounding brackets are stripped, so "[Amount]" becomes "Amount", matching the
                // bracketed form Render puts in LabelName; an empty box keeps the stored
                // parameter's name.
                string paramName = TextBoxParamName.Text != string.Empty ? TextBoxParamName.Text.TrimStart('[').TrimEnd(']') : Param.ToParam().Name;
                double defaultValue = 0;
                if (! string.IsNullOrEmpty(TextBoxDefaultValue.Text))
                {
                    // The Float style accepts an exponent but no thousands separator, unlike the
                    // Number style used for the value box: in en-US "1e3" gives 1000 here, while
                    // "1,000" is rejected.
                    if (!double.TryParse(TextBoxDefaultValue.Text, System.Globalization.NumberStyles.Float, Privitix.Directory.Session.CurrentSession.Locale.CultureInfo, out defaultValue))
                    {
                        throw new FormatException(TextBoxDefaultValue.Text + " is not a valid number.");
                    }
                }
                // An empty default box yields a default of 0, not null.
                retParam = new NumberSqlParameter(paramName, false, typeof(double), defaultValue);
            }
            else if (MultiViewParameterDisplayMode.GetActiveView() == ViewSelect)
            {
                retParam = Param.ToParam();
            }

            return retParam;
        }

        public void SetDisplayMode(ParameterDisplayMode mode)
        {
            if (mode == ParameterDisplayMode.Select)
            {
                this.MultiViewParameterDisplayMode.SetActiveView(ViewSelect);
            }
            else if (mode == ParameterDisplayMode.Edit)
            {
                if(Param != null)
                {
                    ReportSqlParameter param = Param.ToParam();
                    if(param != null)
                    {
                        TextBoxParamName.Text = param.Name;
                        // The default is cast to double, so a stored default must be a boxed
                        // double; it is written in the session culture so ToReportSqlParameter
                        // parses it back with the same culture.
                        TextBoxDefaultValue.Text = param.DefaultValue != null ? ((double)param.DefaultValue).ToString(Privitix.Directory.Session.CurrentSession.Locale.CultureInfo) : string.Empty;
                    }
                }                
                this.MultiViewParameterDisplayMode.SetActiveView(ViewEdit);
            }
        }

        public object GetValue()
        {
            return GetValueAsDouble();
        }

        public void SetValue(WelmeRel.Online.Reporting.ReportParameter param)
        {
            WelmeRel.Online.Reporting.GenericReportParameter genericParam = param as WelmeRel.Online.Reporting.GenericReportParameter;
            // The incoming parameter must be a GenericReportParameter whose Value is a boxed
            // double.
            ParseToTextBox((double)genericParam.Value);
            // ValueChanged has no empty default handler, so a handler must be attached before this
            // overload is called.
            ValueChanged(this.Name, this.GetValue());
        }

        public void SetValue(string strvalue)
        {
        }

        public void Update(string strParamName, object value)
        {

        }

        /// <summary>
        /// Supports parameters of type float only.
        /// </summary>
        /// <param name="param"></param>
        public void InitControl(ReportSqlParameter param, ReportDefinitionContext context)
        {
            if (param == null)
            {
                throw new ArgumentNullException("param", "param is null.");
            }
            if (!(param is NumberSqlParameter))
            {
                string errorMessage = string.Format("NumberParameterInstanceControl expects type {0} but got parameter of type {1}.", typeof(NumberSqlParameter).Name, param.GetType().Name);
                throw new ArgumentException(errorMessage, "param");
            }

            ReportDefinitionContext = context;
            // The parameter is kept wrapped in ParamRepr and unwrapped with ToParam wherever it is
            // read.
            Param = new ParamRepr(param);
            this.Name = param.Name;
        }

        public void Render()
        {
            // After the first call the flag stays set, so later calls leave the labels and the
            // value box as view state restored them.
            if (!Initiated)
            {
                CheckBoxVisibility.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang["Reporting"].Server["Hide"];

                ReportSqlParameter param = Param.ToParam();
                if(param == null) { m_nlog.Error("param was null"); }
                LabelName.Text = "[" + param.Name + "]";
                // The friendly name is looked up in the language section named by the report
                // definition, so ReportDefinitionContext must already be set by InitControl.
                LabelFriendlyName.Text = Privitix.Directory.Session.CurrentSession.Locale.Lang[ReportDefinitionContext.ReportDefinitionName].Server[param.FriendlyName];                
                // The default is formatted with the session culture, the same culture
                // GetValueAsDouble parses with.
                this.TextBoxValue.Text = param.DefaultValue == null ? string.Empty : string.Format(Privitix.Directory.Session.CurrentSession.Locale.CultureInfo,"{0}",param.DefaultValue);



                // Without a parent both labels keep the visibility given in the markup.
                if (ParentControl != null)
                {
                    LabelName.Visible = ParentControl.ShowVariables;
                    LabelFriendlyName.Visible = ParentControl.ShowLables;
                }

                Initiated = true;
            }
        }

        /// <summary>
        /// Converts the string in the textbox to a value of double.
        /// </summary>
        /// <param name="textBox"></param>
        /// <returns>Returns false if parsing fails.</returns>
        private bool ParseFromTextBox(TextBox textBox)
        {
            // Clearing the message first removes an earlier error once valid input arrives.
            ltrNumBox.Text = string.Empty;
            double val;
            // On success the box is rewritten in canonical form, so in en-US " 1,234.50 " becomes
            // "1234.5" and NumberValue becomes 1234.5.
            if (double.TryParse(textBox.Text.Trim(), System.Globalization.NumberStyles.Number, Privitix.Directory.Session.CurrentSession.Locale.CultureInfo, out val))
            {
                this.NumberValue = val;
                textBox.Text = val.ToString(Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);
                return true;
            }
            else
            {
                ltrNumBox.Text = "<strong style='color:red;'>" + Privitix.Directory.Session.CurrentSession.Locale.Lang.Modules["Reporting"].Server["Input is not valid"] + "</strong>";
                return false;
            }
        }

        private void ParseToTextBox(double value)
        {
            // The box and NumberValue are set together so both hold the same number.
            this.TextBoxValue.Text= value.ToString(Privitix.Directory.Session.CurrentSession.Locale.CultureInfo);
            this.NumberValue = value;
        }

        /// <summary>
        /// Returns the value converted to the type of parameter, or the default value for the parameter.
        /// </summary>
        /// <returns></returns>
        private double GetValueAsDouble()
        {            
            // The value is read from the text box itself, not from NumberValue.
            double retVal = 0;
            // Text that does not parse, including an empty box, falls back to the parameter's
            // default, which is cast to double and so must be a double; without a default it is 0.
            if ( !double.TryParse(this.TextBoxValue.Text.Trim(), System.Globalization.NumberStyles.Number, Privitix.Directory.Session.CurrentSession.Locale.CultureInfo, out retVal))
            {
                ReportSqlParameter param = Param.ToParam();
                retVal = param.DefaultValue != null ? (double)param.DefaultValue : 0;
            }
            return retVal;
        }
        #endregion

        #region Events Handlers

        protected void ButtonDelete_Click(object sender, EventArgs e)
        {
            Deleting(this, EventArgs.Empty);
        }

        protected void ButtonEdit_Click(object sender, EventArgs e)
        {
            Editing(this, EventArgs.Empty);
        }



        public bool Hidden
        {
            // A missing entry, or no ViewState at all, counts as not hidden.
            get { return ViewState == null || ViewState[this.UniqueID + "HIDDEN"] == null ? false : (bool)ViewState[this.UniqueID + "HIDDEN"]; }
            set { ViewState[this.UniqueID + "HIDDEN"] = value; }
        }

        public void SetVisibility(bool hidden)
        {
            // The checkbox is made visible here, and ToogleHiddenEnabled only acts on it once it
            // is visible.
            CheckBoxVisibility.Visible = true;
            CheckBoxVisibility.Checked = hidden;
            Hidden = hidden;
        }

        public bool GetVisibility()
        {
            return Hidden;
        }

        #endregion

        protected void CheckBoxVisibility_CheckedChanged(object sender, EventArgs e)
        {
            // The checkbox state is copied into the ViewState flag that GetVisibility returns.
            Hidden = CheckBoxVisibility.Checked;
        }

        public void ToogleHiddenEnabled(bool enabled)
        {
            if (CheckBoxVisibility.Visible)
                CheckBoxVisibility.Enabled = enabled;
        }

        protected void TextBoxValue_TextChanged(object sender, EventArgs e)
        {
            ParseFromTextBox(this.TextBoxValue);
        }

        #region IReportSqlParameterInstanceControl Members


        public void HideUnselectedValues(bool hide)
        {
        }

        #endregion

        #region IReportSqlParameterInstanceControl Members


        public void EnableValues(WelmeRel.Online.Reporting.ReportParameter parameter)
        {
        }

        #endregion

    }
}
