/*
 * Loads the hostname setting into a text box on first load. On save it reloads the settings
 * namespace, sets the value and updates it, and reports success or failure in its status panel.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using Privitix.Directory;
using Privitix.Web.UI;

using NLog;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Edits the ServerHostname value in the WelmeRel server settings namespace.
    /// </summary>
    public class ServerHostnameControl : UserControlBase, ILayoutContent
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected System.Web.UI.WebControls.Panel PanelStatus;
        protected System.Web.UI.WebControls.Label LabelStatus;
        protected System.Web.UI.WebControls.TextBox TextBoxHostname;
        protected System.Web.UI.WebControls.Button ButtonSave;
        protected System.Web.UI.WebControls.Label LabelSaveMessage;

        /// <summary>
        /// The box is filled only on the first request, so a posted edit is not overwritten before
        /// the click handler reads it. The button label is localized on every load.
        /// </summary>
        public void OnLoaded( bool bIsPostBack )
        {
            if( !bIsPostBack )
            {
                TextBoxHostname.Text = this.m_GetServerHostname();
            }
            ButtonSave.Text = this.Lang.Server["SMSPROXYCONTROL_BTN_SAVE"];
        }
        
        private string m_GetServerHostname()
        {
            SiteSettings s = new SiteSettings();
            s.LoadByNamespace( Privitix.Directory.Settings.WelmeRelServerNamespace );
            return s.GetValue( "ServerHostname", typeof( string ) ) as string;
        }

        /// <summary>
        /// Any exception in loading, setting or updating is logged twice, once with its type and
        /// once as full text, and the user sees only a generic failure message.
        /// </summary>
        protected void ButtonSave_Click( object sender, EventArgs e )
        {
            try
            {
                SiteSettings s = new SiteSettings();
                s.LoadByNamespace( Privitix.Directory.Settings.WelmeRelServerNamespace );                
                s.SetValue( "ServerHostname", TextBoxHostname.Text );
                s.Update();

                this.TriggerSuccess( "Server hostname is saved successfully." );
            }
            catch( Exception ex )
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex );
                m_nlog.Error( ex.ToString() );

                this.TriggerError( "Failed to save server hostname." );
            }
        }
        /// <summary>
        /// Shows the message text in the status panel and styles the panel with the given CSS
        /// class.
        /// </summary>
        protected override void DisplayMessage(string strMessage, string strCssClass)
        {
            LabelStatus.Text = strMessage;
            PanelStatus.CssClass = strCssClass;
            PanelStatus.Visible = true;
        }
    }
}
