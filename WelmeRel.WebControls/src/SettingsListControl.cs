/*
 * Renders a list of typed settings as repeater rows and reads edited values back. The
 * SettingsItems setter stores items, and Page_Load binds them. Binding gives each row a label, a
 * help note, a hidden type name and a generated input in a placeholder: a text box for string, int
 * and double, or a check box for bool. Int and double text boxes also get a validator. The getter
 * walks the rows and turns each input back into a SettingsItem by its stored type name, skipping
 * rows it cannot read. CheckAllSettingsValid reports whether every row's validator passed.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Localization;
using Privitix.Web;
using Privitix.Web.UI;

using NLog;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Displays settings
    /// </summary>
    public class SettingsListControl : UserControlBase
    {
        /// <summary>
        /// Items to bind, assigned only through the SettingsItems setter. The getter does not
        /// return this list; it rebuilds values from the rows.
        /// </summary>
        private List<SettingsItem> m_lstSettingsItems;
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected System.Web.UI.WebControls.Literal LiteralListName;
        protected System.Web.UI.WebControls.Repeater RepeaterSettingsItems;

        /// <summary>
        /// The repeater is bound before the base Page_Load runs, so the rows and their generated
        /// controls exist by then. Items must be assigned before this point to appear.
        /// </summary>
        protected override void Page_Load( object sender, EventArgs e )
        {
            RepeaterSettingsItems.DataSource = m_lstSettingsItems;
            RepeaterSettingsItems.DataBind();
            base.Page_Load( sender, e );
        }

        /// <summary>
        /// Returns a fresh list built from the current rows, not the assigned items. Rows that
        /// yield no value are left out, for example an empty int box or a DateTime row.
        /// </summary>
        public List<SettingsItem> SettingsItems
        {
            get
            {
                List<SettingsItem> lstSettingsItems = new List<SettingsItem>();
                if( RepeaterSettingsItems.Items != null )
                {
                    foreach( RepeaterItem ri in RepeaterSettingsItems.Items )
                    {
                        SettingsItem? itmSettings = this.ParseSettingsItemFromRepeaterItem( ri );
                        if( itmSettings != null )
                        {
                            lstSettingsItems.Add( itmSettings.Value );
                        }
                    }
                }
                return lstSettingsItems;
            }
            set{ m_lstSettingsItems = value; }
        }
        public string ListName
        {
            get{ return LiteralListName.Text; }
            set{ LiteralListName.Text = value; }
        }

        /// <summary>
        /// Chooses how to read the input by comparing the hidden type name, case-insensitively,
        /// with CLR type names. "System.Int32" is converted through GetTypedValue, "System.Double"
        /// is parsed with the session culture, "System.Boolean" takes the check box state, and
        /// strings are taken as typed. Returns null when the row lacks its controls, the
        /// placeholder is empty (as for DateTime rows), the control is the wrong kind, numeric text
        /// is empty, or conversion throws, which is logged.
        /// </summary>
        private SettingsItem? ParseSettingsItemFromRepeaterItem( RepeaterItem repeaterItem )
        {
            SettingsItem? settingsItem = null;
            PlaceHolder phTypedControl = ( repeaterItem.FindControl("PlaceHolderTypedControl") as PlaceHolder );
            HiddenField hfValueType = ( repeaterItem.FindControl("HiddenFieldSettingsItemValueType") as HiddenField );
            Literal  lbTextLabel = ( repeaterItem.FindControl("LiteralSettingsItemLabel") as Literal );
            if( phTypedControl != null && hfValueType != null )
            {
                Locale locale = Privitix.Directory.Session.CurrentSession.Locale;

                if( phTypedControl.Controls.Count > 0 )
                {
                    if( hfValueType.Value.Equals( typeof(string).ToString(), StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        TextBox textBox = phTypedControl.Controls[0] as TextBox;
                        if(textBox != null)
                        {
                            settingsItem = 
                                new SettingsItem( lbTextLabel.Text, hfValueType.Value, textBox.Text );
                        }
                    }
                    else if( hfValueType.Value.Equals( typeof(Int32).ToString(), StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        TextBox textBox = phTypedControl.Controls[0] as TextBox;
                        if(textBox != null)
                        {
                            // Empty text yields no item rather than zero.
                            if(!String.IsNullOrEmpty( textBox.Text ))
                            {
                                try
                                {
                                    object oVal = Privitix.DAO.DAOBase.GetTypedValue( textBox.Text, hfValueType.Value );
                                    settingsItem =
                                        new SettingsItem( lbTextLabel.Text, hfValueType.Value, oVal );
                                }
                                catch( Exception ex )
                                {
                                    m_nlog.ErrorException( ex.GetType().ToString(), ex );
                                    m_nlog.Error( "Could not cast setting {0} value {1} to type {2}", lbTextLabel.Text, textBox.Text, hfValueType.Value );
                                }
                            }
                        }
                    }
                    else if( hfValueType.Value.Equals( typeof(double).ToString(), StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        TextBox textBox = phTypedControl.Controls[0] as TextBox;
                        if(textBox != null)
                        {
                            if(!String.IsNullOrEmpty( textBox.Text ))
                            {
                                try
                                {
                                    // Parse using current locale as double value is localized
                                    double dVal = Double.Parse( textBox.Text, locale.CultureInfo );
                                    settingsItem =
                                        new SettingsItem( lbTextLabel.Text, hfValueType.Value, dVal );
                                }
                                catch( Exception ex )
                                {
                                    m_nlog.ErrorException( ex.GetType().ToString(), ex );
                                    m_nlog.Error( "Could not cast setting {0} value {1} to type {2}", lbTextLabel.Text, textBox.Text, hfValueType.Value );
                                }
                            }
                        }
                    }
                    else if( hfValueType.Value.Equals( typeof(Boolean).ToString(), StringComparison.InvariantCultureIgnoreCase ) )
                    {
                        CheckBox checkBox = phTypedControl.Controls[0] as CheckBox;
                        if( checkBox != null )
                        {
                            settingsItem = new SettingsItem( lbTextLabel.Text, hfValueType.Value, checkBox.Checked );
                        }
                    }
                    else if( hfValueType.Value.Equals( typeof(DateTime).ToString(), StringComparison.InvariantCultureIgnoreCase ) )
                    {
                    }
                }
            }
            return settingsItem;
        }
        /// <summary>
        /// Builds one row from a SettingsItem; a row whose item has an empty type gets no label and
        /// no input. The type is compared with exact CLR names such as "System.Int32", the same
        /// strings the parse side compares case-insensitively. Double values are formatted with the
        /// session culture, matching the Double.Parse with that culture on read.
        /// </summary>
        protected void RepeaterSettingsItems_DataBound(object sender, RepeaterItemEventArgs e)
        {
            if( e.Item.DataItem != null )
            {
                // Unboxing cast: the data source must hold SettingsItem values, or this throws.
                SettingsItem setting = (SettingsItem)e.Item.DataItem;
                Control cCustom = null;

                if(!String.IsNullOrEmpty( setting.type ))
                {
                    Locale locale = Privitix.Directory.Session.CurrentSession.Locale;

                    Literal literalLabel = ( e.Item.FindControl("LiteralSettingsItemLabel") as Literal );
                    literalLabel.Text = setting.key;

                    Literal literalHelpNote = ( e.Item.FindControl("LiteralSettingsItemHelpNote") as Literal );
                    literalHelpNote.Text = setting.Description;

                    HiddenField hfValueType = ( e.Item.FindControl("HiddenFieldSettingsItemValueType") as HiddenField );
                    hfValueType.Value = setting.type;

                    if(setting.type == typeof(string).ToString())
                    {
                        TextBox txtbox = new TextBox();
                        txtbox.CssClass = "stringValueType";
                        if(setting.value != null)
                        {
                            txtbox.Text = setting.value as string;
                        }
                        cCustom = txtbox;
                    }
                    else if(setting.type == typeof(int).ToString())
                    {
                        TextBox txtbox = new TextBox();
                        if(setting.value != null)
                        {
                            // Unboxing requires the stored value to be a boxed int exactly; any
                            // other numeric type throws InvalidCastException.
                            int iValue = (int)(setting.value);
                            txtbox.Text = iValue.ToString(locale.CultureInfo);
                        }
                        cCustom = txtbox;
                    }
                    else if(setting.type == typeof(double).ToString())
                    {
                        TextBox txtbox = new TextBox();
                        if(setting.value != null)
                        {
                            double dValue = (double)(setting.value);
                            txtbox.Text = dValue.ToString(locale.CultureInfo);
                        }
                        cCustom = txtbox;
                    }
                    else if(setting.type == typeof(bool).ToString())
                    {
                        CheckBox checkBox = new CheckBox();
                        // A null value shows as unchecked.
                        checkBox.Checked = ( setting.value != null && (bool)(setting.value) );
                        cCustom = checkBox;
                    }
                    else if(setting.type == typeof(DateTime).ToString())
                    {
                        
                    }

                    if(cCustom != null)
                    {
                        // Every generated input gets the ID "TypedControl". Only int and double
                        // text boxes get a validator, added to the same placeholder so its
                        // ControlToValidate resolves within the row.
                        if(cCustom is TextBox)
                        {
                            TextBox tbCustom = cCustom as TextBox;
                            tbCustom.ID = "TypedControl";
                            PlaceHolder phCustom = ( e.Item.FindControl("PlaceHolderTypedControl") as PlaceHolder );
                            phCustom.Controls.Add( tbCustom );

                            if( setting.type == typeof(int).ToString() )
                            {
                                AddLocalizedValueTypeValidator( phCustom, setting.type, tbCustom.ID, "Enter a number.", true );
                            }

                            if( setting.type == typeof(double).ToString() )
                            {
                                AddLocalizedValueTypeValidator( phCustom, setting.type, tbCustom.ID, "Enter a decimal point number.", true );
                            }
                        }
                        else
                        {
                            cCustom.ID = "TypedControl";
                            PlaceHolder phCustom = ( e.Item.FindControl("PlaceHolderTypedControl") as PlaceHolder );
                            phCustom.Controls.Add( cCustom );
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Uses the fixed ID "TypedControlValidator", which CheckAllSettingsValid finds in each
        /// row, so a row can hold at most one such validator.
        /// </summary>
        private void AddLocalizedValueTypeValidator( Control addToControl, string strValueType, string strControlToValidate, string strErrorMessage, bool bValidateEmptyText )
        {
            LocalizedValueTypeValidator v = new LocalizedValueTypeValidator();
            v.ID = "TypedControlValidator";
            v.ControlToValidate = strControlToValidate;
            v.ValueType = strValueType;
            v.ErrorMessage = strErrorMessage;
            v.Display = ValidatorDisplay.Dynamic;
            v.ValidateEmptyText = bValidateEmptyText;
            addToControl.Controls.Add( v );
        }

        /// <summary>
        /// Returns false at the first row whose validator is invalid. Rows without a validator
        /// (string, bool, DateTime) are not checked, and validation must already have run for
        /// IsValid to reflect the posted values.
        /// </summary>
        public bool CheckAllSettingsValid()
        {
            bool bValid = true;
            foreach( RepeaterItem ri in RepeaterSettingsItems.Items )
            {
                LocalizedValueTypeValidator typeValidator = ri.FindControl( "TypedControlValidator" ) as LocalizedValueTypeValidator;
                if(typeValidator != null)
                {
                    if( !typeValidator.IsValid )
                    {
                        bValid = false;
                        break;
                    }
                }
            }
            return bValid;
        }
    }
}
