/*
 * Lets a user choose an account, either by searching existing users by name or by creating one
 * through the embedded CreateUserControl. Both paths end in OnUserSelected, which raises
 * UserSelected with a CreateUserEventArgs holding the User. The link buttons only switch the
 * MultiView between the search and create views, and Display turns the whole MultiView on or off.
 * Search results fill a drop-down whose values are user ids, and btSelectUser_Click loads the
 * chosen id into a User before raising the event.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using WelmeRel.Online.Directory;
using Privitix.Directory;
namespace WelmeRel.WebControls
{
   [Obsolete("Only used by old site admin")]
   public class AddUserControl : System.Web.UI.UserControl
   {
      protected LinkButton LinkButtonCreateNewAdmin;
      protected LinkButton LinkButtonSearchExisting;
      protected MultiView MultiViewSearchCreateUser;
      protected System.Web.UI.WebControls.View vSearchUser;
      protected TextBox TextBoxSearchUserField;
      protected Button btSearch;
      protected DropDownList ddlSearchResult;
      protected Label LabelSelectedAdminUser;
      protected Button btSelectUser;
      protected System.Web.UI.WebControls.View vCreateUser;
      protected CreateUserControl CreateUserControl;
      protected Label LabelErrorMessage;

      public event UserCreatedEventHandler UserSelected;

      protected void Page_Load(object sender, EventArgs e)
      {
      }

      protected void LinkButtonCreateNewAdmin_Click(object sender, EventArgs e)
      {
         MultiViewSearchCreateUser.SetActiveView(vCreateUser);
      }

      protected void LinkButtonSearchExisting_Click(object sender, EventArgs e)
      {
         MultiViewSearchCreateUser.SetActiveView(vSearchUser);
      }

      protected void CreateUserControl_UserCreated(object sender, CreateUserEventArgs cue)
      {
         // The same args object is passed on, so a Cancel set by a UserSelected handler is visible
         // to whoever raised UserCreated.
         OnUserSelected(cue);
      }

      protected void btSearch_Click(object sender, EventArgs e)
      {
         GateUserSearch search = new GateUserSearch();
         // '*' is rewritten to '%' before the search, so an entry of "ad*" is passed as "ad%".
         search.SearchGateUsersByUsername(TextBoxSearchUserField.Text.Replace('*', '%'));
         DataView dv = new DataView(search.ToDataSet().Tables[0]);

         ddlSearchResult.DataSource = dv;
         ddlSearchResult.DataTextField = "username";
         ddlSearchResult.DataValueField = "user_id";
         ddlSearchResult.DataBind();
         // The first result is preselected and shown in the label; with no results the label keeps
         // its previous text.
         if (dv.Count > 0)
         {
            ddlSearchResult.SelectedIndex = 0;
            LabelSelectedAdminUser.Text = ddlSearchResult.SelectedItem.Text;
         }
      }


      protected void ddlSearchResult_SelectedIndexChanged(object sender, EventArgs e)
      {
         if (ddlSearchResult.SelectedIndex >= 0)
         {
            LabelSelectedAdminUser.Text = ddlSearchResult.SelectedItem.Text;
         }
      }

      protected void btSelectUser_Click(object sender, EventArgs e)
      {
         string strErrorMessage = string.Empty;
         try
         {
            // int.Parse throws FormatException on an empty value and ArgumentNullException, an
            // ArgumentException, on null; both give the same "select a user" message, while any
            // other failure, such as from LoadByID, shows its own message.
            if (ddlSearchResult.SelectedValue != null)
            {
               int id = int.Parse(ddlSearchResult.SelectedValue);
               User user = new User();
               user.LoadByID(id);
               OnUserSelected(new CreateUserEventArgs(user));
            }
         }
         catch (ArgumentException)
         {
            strErrorMessage = "You have to select a user";
         }
         catch (FormatException)
         {
            strErrorMessage = "You have to select a user";
         }
         catch (Exception ex)
         {
            strErrorMessage = ex.Message;
         }
         // The label is always written, so a successful selection clears an earlier error.
         LabelErrorMessage.Text = strErrorMessage;
      }

      public void OnUserSelected(CreateUserEventArgs cue)
      {
         if (UserSelected != null)
         {
            UserSelected(this, cue);
         }
      }

      public bool Display
      {
         get
         {
            return MultiViewSearchCreateUser.ActiveViewIndex != -1;
         }
         set
         {
            // True shows the first view by index, false sets -1 so no view renders; the getter
            // reports whether any view is active.
            MultiViewSearchCreateUser.ActiveViewIndex = value ? 0 : -1;
         }
      }
   }


   /// <summary>
   /// Carries the User from both controls; Cancel lets a handler tell CreateUserControl to keep its
   /// form values.
   /// </summary>
   public class CreateUserEventArgs : EventArgs
   {
      private User m_user;

      public CreateUserEventArgs(User userCreated)
      {
         User = userCreated;
      }

      public User User
      {
         get
         {
            return m_user;
         }
         set { m_user = value; }
      }

      public bool Cancel = false;
   }

}
