/*
 * A user control that shows a property of a source object marked with UIPropertyAttribute as a
 * text box or a drop-down list and returns the chosen text through SelectedValue. Setting
 * SourceObject clears the Initialized flag in ViewState; DataBind then reflects over the object's
 * public properties, calls RenderAttribute for each marked one and sets the flag, so later binds
 * leave the control as it is. All marked properties share one label, text box and list, so each
 * rendered attribute can overwrite what earlier ones set. ReadOnly must be set before binding
 * because RenderAttribute reads it.
 */
using System;
using System.Reflection;
using WelmeRel.Reporting.v3;
using Privitix.Web.UI;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    /// <summary>
    /// Allows user to view and edit properties of object using the UIPropertyAttribute.
    /// </summary>
    public partial class ObjectPropertyControl : Privitix.Web.UI.UserControlBase
    {
        #region fields
        /// <summary>
        /// Held in a plain field, not in ViewState, so it must be set again on each request before
        /// a bind that is meant to render.
        /// </summary>
        private object oSource;
        private bool m_readOnly;
        #endregion

        #region properties
        /// <summary>
        /// Sets the source object whos properties to display.
        /// </summary>
        public object SourceObject
        {
            set
            {
                this.Initialized = false;
                oSource = value;
            }
        }

        private bool Initialized
        {
            get { return Convert.ToBoolean(this.ViewState[this.UniqueID + "Init"]); }
            set { this.ViewState[this.UniqueID + "Init"] = value; }
        }

        #endregion

        #region methods
        public override void DataBind()
        {
            base.DataBind();
            int nBoundUIs = 0;
            bool wasInitialized = this.Initialized;
            if (!this.Initialized && oSource!=null)
            {
                // GetProperties without binding flags returns only public properties.
                System.Reflection.PropertyInfo[] pis = oSource.GetType().GetProperties();
                foreach (System.Reflection.PropertyInfo pi in pis)
                {
                    
                    
                    // Passing false for inherit means attributes declared on an overridden
                    // property in a base class are not found.
                    foreach (Attribute attr in pi.GetCustomAttributes(typeof(UIPropertyAttribute), false))
                    {
                        if (attr is UIPropertyAttribute)
                        {
                            nBoundUIs++;
                            RenderAttribute(attr as UIPropertyAttribute, pi);
                        }
                    }
                }
                this.Initialized = true;
            }           
            // Counted only during the bind that renders, so visibility is set only by that bind.
            if (!wasInitialized)
                this.Visible=nBoundUIs > 0;
        }

        protected void RenderAttribute(UIPropertyAttribute attr, System.Reflection.PropertyInfo pi)
        {
            // Only string property values are used; a non-string, null or empty value falls back
            // to the attribute's default.
            string val = pi.GetValue(oSource,null) as string;
            
            if (string.IsNullOrEmpty(val))
            {
                val = attr.DefaultValue;
            }
            

            if(!string.IsNullOrEmpty(attr.Label))
			{
                this.Label.Text = attr.Label;
			}

            string[] listValues = GetValues(attr, pi);

            if (attr.Kind == UIPropertyAttribute.ControlKind.DropDownList)
            {
                // In read-only mode the list is replaced by a disabled text box showing the
                // current value.
                this.DropDownListValues.Visible = !this.ReadOnly;
                this.TextBoxValue.Visible = this.ReadOnly;
                this.TextBoxValue.Enabled = !this.ReadOnly;
                if (this.ReadOnly)
                {
                    this.TextBoxValue.Text = val;
                }
                else
                {
                    this.DropDownListValues.Items.Clear();
                    if (listValues!=null)
                    {
                         
                        foreach (string s in listValues)
						{
                            System.Web.UI.WebControls.ListItem li=new System.Web.UI.WebControls.ListItem(s,s);
                            // Selection uses an exact, case-sensitive string comparison, so a
                            // value "Sum" selects the item "Sum" but not "sum".
                            li.Selected=(s==val); 
							// Items are appended to a freshly cleared list, so it holds only
							// the current values.
							this.DropDownListValues.Items.Add(li);
						}
                    }
                }
            }
            else if (attr.Kind == UIPropertyAttribute.ControlKind.TextBox)
            {

               
                this.TextBoxValue.Text = val;
                this.TextBoxValue.Visible = true;
                this.TextBoxValue.Enabled = !this.ReadOnly;
                this.DropDownListValues.Visible = false;
            }
        }

        public string SelectedValue
        {
            get
            {
                // The value comes from whichever control RenderAttribute left visible.
                if (this.DropDownListValues.Visible)
                    return DropDownListValues.SelectedValue;
                else
                    return this.TextBoxValue.Text;
            }
        }
        /// <summary>
        /// Sets readonly mode.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return m_readOnly;
            }
            set
            {
                m_readOnly = value;

            }
        }

        private string[] GetValues(UIPropertyAttribute attr,PropertyInfo pi)
        {
            string[] listValues = attr.Values;
            // The attribute's fixed Values win; the named method is used only when Values is null,
            // is found by name among the source object's public methods, is called with no
            // arguments and must return a string array.
            if (listValues == null && !string.IsNullOrEmpty(attr.ValueMethodName))
            {
                System.Reflection.MethodInfo mi = oSource.GetType().GetMethod(attr.ValueMethodName);
                if (mi != null)
                {
                    listValues = (string[])mi.Invoke(oSource, null);
                }
            }
            return listValues;
        }


        #endregion
    }
}
