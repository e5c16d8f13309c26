/*
 * Collects username, password, name, surname and email and turns them into a User, or a GateUser
 * when Usertype asks for it. On click it validates the button's validation group, calls
 * CreateUser, and then always raises CreateClicked. CreateUser fills the object, passes it to
 * UserCreated handlers and returns it. A handler can set Cancel on the event args to keep the
 * entered values; otherwise the text fields are cleared.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using WelmeRel.Online;
using Privitix.Directory;

namespace WelmeRel.WebControls
{
   public class CreateUserControl : System.Web.UI.UserControl
   {
      protected TextBox TextBoxAdminUsername;
      protected RegularExpressionValidator RegExpUsername;
      protected RequiredFieldValidator ReqValidatorUsername;
      protected TextBox TextBoxPassword1;
      protected CompareValidator CompareValidator1;
      protected RequiredFieldValidator RequiredFieldValidatorPassword;
      protected RegularExpressionValidator RegularExpressionValidatorPassword;
      protected TextBox TextBoxPassword2;
      protected TextBox TextBoxAdminEmail;
      protected RegularExpressionValidator EmailValidator;
      protected RequiredFieldValidator RequiredValEmail;
      protected TextBox TextBoxAdminName;
      protected TextBox TextBoxSurname;
      protected Button ButtonCreateUser;
      protected Label LabelErrorMessage;

      public event UserCreatedEventHandler UserCreated;
      public event EventHandler CreateClicked;

      protected void Page_Load(object sender, EventArgs e)
      {
      }

      /// <summary>
      /// When false, a click skips validation and CreateUser entirely and only CreateClicked fires.
      /// </summary>
      private bool m_bCreateUser = true;

      public bool CreateUserOnClick
      {
         get
         {
            return m_bCreateUser;
         }
         set
         {
            m_bCreateUser = value;
         }
      }

      /// <summary>
      /// Only GateUser selects the GateUser subtype; every other value builds a plain User.
      /// </summary>
      protected UserType m_userTypeToCreate = UserType.User;

      public UserType Usertype
      {
         get
         {
            return m_userTypeToCreate;
         }
         set
         {
            m_userTypeToCreate = value;
         }
      }

      protected void ButtonCreateUser_Click(object sender, EventArgs e)
      {
         if (CreateUserOnClick)
         {
            try
            {
               // Validating just the button's group means IsValid reflects only those validators;
               // an invalid form creates nothing and sets no message here.
               Page.Validate(ButtonCreateUser.ValidationGroup);
               if (Page.IsValid)
               {
                  CreateUser();
               }
            }
            catch (Exception ex)
            {
               // Exceptions from validation, CreateUser or UserCreated handlers end up in the
               // label, and CreateClicked still fires afterwards.
               ErrorMessage = ex.Message;
            }
         }

         if (CreateClicked != null)
         {
            CreateClicked(this, new EventArgs());
         }
      }

      public User CreateUser()
      {
         User user = null;
         if (Usertype == UserType.GateUser)
         {
            user = new GateUser();
         }
         else
         {
            user = new User();
         }
         user.Username = TextBoxAdminUsername.Text;
         // Only the first password box is read; TextBoxPassword2 is not used in this code.
         user.Password = TextBoxPassword1.Text;
         user.IsActivated = true;
         user.Name = TextBoxAdminName.Text;
         user.Surname = TextBoxSurname.Text;
         user.Email = TextBoxAdminEmail.Text;
         CreateUserEventArgs cue = new CreateUserEventArgs(user);
         if (UserCreated != null)
         {
            UserCreated(this, cue);
         }
         // Example: a handler that rejects a duplicate username sets Cancel, so the form keeps
         // what was typed.
         if (!cue.Cancel)
         {
            m_resetFields();
         }
         return user;
      }

      public string ErrorMessage
      {
         get
         {
            return LabelErrorMessage.Text;
         }
         set
         {
            LabelErrorMessage.Text = value;
         }
      }

      public string Username
      {
         get
         {
            return TextBoxAdminUsername.Text;
         }
      }

      public string Password
      {
         get
         {
            return TextBoxPassword1.Text;
         }
      }

      public string Email
      {
         get
         {
            return TextBoxAdminEmail.Text;
         }
      }

      public string Surname
      {
         get
         {
            return TextBoxSurname.Text;
         }
      }

      public string Name
      {
         get
         {
            return TextBoxAdminName.Text;
         }
      }

      /// <summary>
      /// The password boxes are not cleared here.
      /// </summary>
      private void m_resetFields()
      {
         TextBoxAdminUsername.Text = string.Empty;
         TextBoxAdminName.Text = string.Empty;
         TextBoxSurname.Text = string.Empty;
         TextBoxAdminEmail.Text = string.Empty;
      }
   }
}
