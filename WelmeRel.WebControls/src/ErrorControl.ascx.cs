/*
 * Shows validation errors as a bulleted list beside a warning image. Page_Load picks a small or
 * large image from an images folder next to the control's own file, and AddError appends each
 * message to a hidden running list that is wrapped again into the visible one.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;


namespace WelmeRel.WebControls
{
    public class ErrorControl : Privitix.Web.UI.UserControlBase
    {
        protected PlaceHolder PlaceHolderError;
        protected Image ImageWarning;
        protected HtmlGenericControl divError;
        protected Literal LiteralError;
        protected Literal LiteralHiddenErrors;

        private bool m_bCompact = false;

        protected override void Page_Load(object sender, EventArgs e)
        {
            // Example: for ~/controls/ErrorControl.ascx in an application at /app, directory
            // becomes ~/controls/ and then /app/controls/. Compact must be set before this runs to
            // change the icon size.
            string directory = System.Web.VirtualPathUtility.GetDirectory(this.AppRelativeVirtualPath);
            directory = System.Web.VirtualPathUtility.ToAbsolute(directory);

            if (this.Compact)
            {
                this.ImageWarning.ImageUrl = directory + "images/ErrorControl/notification_small.png";
                this.ImageWarning.Attributes.Add("style", "margin:0px 2px");
            }
            else
            {
                this.ImageWarning.ImageUrl = directory + "images/ErrorControl/notification_large.png";
            }

            base.Page_Load(sender, e);
        }

        /// <summary>
        /// Adds error to error control.
        /// </summary>
        public void AddError(Privitix.Validation.ValidationError error)
        {
            PlaceHolderError.Visible = true;
            // Line breaks become </br>; the hidden literal keeps the li items so that each call
            // can wrap all of them in a fresh ul.
            LiteralHiddenErrors.Text += "<li>" + error.Message.Replace("\n", "</br>") + "</li>";
            LiteralError.Text = "<ul style=\"padding: 0px 0px 2px 20px\">" + LiteralHiddenErrors.Text + "</ul>";
        }

        /// <summary>
        /// Empties both literals and hides the placeholder, so the next AddError starts a new list.
        /// </summary>
        public void ClearErrors()
        {
            this.LiteralError.Text = String.Empty;
            this.LiteralHiddenErrors.Text = String.Empty;
            PlaceHolderError.Visible = false;
        }

        public bool Compact
        {
            get { return m_bCompact; }
            set { m_bCompact = value; }
        }
    }
}
