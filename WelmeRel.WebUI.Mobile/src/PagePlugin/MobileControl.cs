/*
 * Lets a settings page edit the content URL in the chcp config file. On a first request, OnLoaded
 * fills the text box from ChcpConfigFile.Load. On save, the handler reloads the file, replaces
 * only ContentUrl and writes the whole file back, so the other fields keep their stored values.
 * Exceptions are logged and reported through SetStatus. DisplayMessage shows messages in a status
 * panel that the parent control must provide.
 */
using System;
using Privitix.Web.UI;
using NLog;
using System.Web.UI.WebControls;

namespace WelmeRel.WebUI.Mobile.PagePlugin
{
    public class MobileControl : UserControlBase, ILayoutContent
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected TextBox TextBoxRepository;
        protected Button ButtonSave;

        public void OnLoaded(bool bIsPostBack)
        {
            // Filling only on the first request keeps a postback from overwriting the user's typed
            // URL before ButtonSave_Click reads it.
            if (!bIsPostBack)
            {
                try
                {
                    ChcpConfigFile configFile = ChcpConfigFile.Load();
                    // Load returns null when the file is missing, and the text box is then left as
                    // it is.
                    if (configFile != null)
                    {
                        TextBoxRepository.Text = configFile.ContentUrl;
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.Message, ex);
                    SetStatus(string.Format("An error occurred: {0}", ex.Message), StatusType.Error);
                }
            }

        }

        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            try
            {
                //map from controls to object
                var configFile = ChcpConfigFile.Load();
                // The file is only updated, never created. Without a loaded file, the fields not
                // shown on the form would have no values to write.
                if (configFile != null)
                {
                    configFile.ContentUrl = TextBoxRepository.Text;
                    ChcpConfigFile.Save(configFile);

                    SetStatus("Settings saved successfully!", StatusType.Success);
                }
                else
                {
                    SetStatus("Unable to save new config file. The old config file could not be loaded.", StatusType.Error);
                }

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.Message, ex);
                SetStatus(string.Format("An error occurred: {0}", ex.Message), StatusType.Error);
            }
        }

        protected override void DisplayMessage(string strMessage, string strCssClass)
        {
            // The parent must contain a Panel named "PanelStatus" holding a Label named
            // "LabelStatus", or these lookups fail.
            Panel phPanel = (Panel)Parent.FindControl("PanelStatus");
            Label lblLabel = (Label)phPanel.FindControl("LabelStatus");

            lblLabel.Text = strMessage;
            phPanel.CssClass = strCssClass;
            // The CSS class passed in styles the panel, which is hidden until a message arrives.
            phPanel.Visible = true;

        }

    }
}
