/*
 * Manages the referrer sites allowed for the current signup application's admin group. The grid is
 * bound from the group's referrers. Adding turns the typed text into an absolute URI before
 * saving, and a grid Delete command removes the URI carried in its argument. Each change runs in
 * its own transaction, rolls back on error with the message on LabelErrorMessage, and is followed
 * by a rebind.
 */
using System;
using System.Linq;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Directory;
using WelmeRel.SignUp.Application;
using System.Web.UI.WebControls.WebParts;
using WelmeRel.SignUp.Web;
using Privitix.DAO;

namespace WelmeRel.SignUp.WebUI
{
    public class SettingsSignUpSites : WelmeRel.WebControls.TabContent
    {
        protected TextBox TextBoxReferrerURL;
        protected Button ButtonAddReferrer;
        protected GridView GridViewReferrers;
        protected Label LabelErrorMessage;

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
            LabelErrorMessage.Text = string.Empty;
            
        }

        public override void Load()
        {
            BindControl();
        }

        public override string Title
        {
            get { return "Sign Up Sites"; }
        }

        protected override Privitix.Web.ServiceIncludes ServiceIncludes
        {
            get { return Privitix.Web.ServiceIncludes.Javascript; }
        }

        protected SignUpApplication SignUpApp 
        {
            get { return this.WebContext.Application as SignUpApplication; }
        }

        protected virtual void BindControl()
        {
            GroupReferrers groupReferrers = new GroupReferrers();
            groupReferrers.LoadByGroupId(SignUpApp.AdminGroup.ID);
            GridViewReferrers.DataSource = groupReferrers;
            GridViewReferrers.DataBind();
        }

        protected void ButtonAddReferrer_Click(object sender, EventArgs e)
        {
            GroupReferrers groupReferrers = new GroupReferrers();
            Transaction t = groupReferrers.BeginTransaction();

            try
            {
                string strReferrer = TextBoxReferrerURL.Text;

                // Prefix the URI with http:// if not explicitly specified with a protocol
                if (!strReferrer.Contains("://"))
                {
                    strReferrer = "http://" + strReferrer;
                }

                // Text that is still not a valid absolute URI makes the constructor throw
                // UriFormatException, which rolls back the transaction and shows its message.
                Uri uri = new Uri(strReferrer);

                groupReferrers.LoadByGroupId(SignUpApp.AdminGroup.ID);
                groupReferrers.AddAllowedRefererSite(uri);
                groupReferrers.Update();

                t.Commit();
            }
            catch (Exception ex)
            {
                t.Rollback();
                OnError(null, ex);
            }

            // Runs after both success and failure, so the grid always shows what is stored.
            BindControl();
        }

        protected void GridViewReferrers_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Matches the command name regardless of case, e.g. "Delete" or "delete".
            // CommandArgument must be the referrer's URI text.
            if (e.CommandName.ToUpper() == "DELETE")
            {
                GroupReferrers groupReferrers = new GroupReferrers();
                Transaction t = groupReferrers.BeginTransaction();

                try
                {
                    int iAdminGroupID = SignUpApp.AdminGroup.ID;

                    groupReferrers.LoadByGroupId(iAdminGroupID);
                    groupReferrers.RemoveAllowedReferrerSite(new Uri(e.CommandArgument.ToString()));
                    groupReferrers.Update();

                    t.Commit();
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    OnError(null, ex);
                }
            }

            // Rebinds after every row command, including commands other than delete.
            BindControl();
        }

        /// <summary>
        /// GridView raises RowDeleting for a Delete command and throws when a grid bound through
        /// DataSource has no handler for it. The removal itself is done in RowCommand.
        /// </summary>
        protected void GridViewReferrers_RowDeleteing(object sender, GridViewDeleteEventArgs e)
        {
        }

        protected override void OnError(string strMessage, Exception ex)
        {
            base.OnError(strMessage, ex);
            if (ex != null)
                LabelErrorMessage.Text = ex.Message;
            else if(strMessage != null)
                LabelErrorMessage.Text = strMessage;
        }
    }
}
