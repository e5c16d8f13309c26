using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Last page: the address of the installed site (StartURL) as a link; LinkClick is raised when it is
    /// clicked.
    /// </summary>
    public class CompletePage : WizardPage
    {
        private Label labelTitle;
        private Label labelText;
        private LinkLabel linkLabelStartURL;

        /// <summary>
        /// Carries no address; handlers read StartURL.
        /// </summary>
        public event EventHandler LinkClick;

        public CompletePage()
        {
            InitializeComponent();
            this.StepName = "Complete";
            this.linkLabelStartURL.LinkClicked += delegate(object sender, LinkLabelLinkClickedEventArgs e)
            {
                // With no handler, a click does nothing.
                if (LinkClick != null)
                    LinkClick(this, EventArgs.Empty);
            };
        }

        public string StartURL
        {
            // The link text is both what is shown and the address.
            get { return linkLabelStartURL.Text; }
            set { linkLabelStartURL.Text = value; }
        }

        private void InitializeComponent()
        {
            this.labelTitle = new Label();
            this.labelText = new Label();
            this.linkLabelStartURL = new LinkLabel();
            this.SuspendLayout();
            this.labelTitle.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.labelTitle.Location = new Point(16, 16);
            this.labelTitle.Size = new Size(440, 26);
            this.labelTitle.Text = "WelmeRel Server has been installed";
            this.labelText.Location = new Point(16, 56);
            this.labelText.Size = new Size(440, 40);
            this.labelText.Text = "Open the site administration to finish the setup (it opens when you click Finish):";
            this.linkLabelStartURL.Location = new Point(16, 100);
            this.linkLabelStartURL.Size = new Size(440, 20);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.linkLabelStartURL);
            this.Name = "CompletePage";
            this.ResumeLayout(false);
        }
    }
}
