using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WebSite = Privitix.Diagnostics.IISInfo.WebSite;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Installation folder, web site and virtual directory of the installation. PathChanged is raised
    /// when the folder text changes; the keep-files choice is shown when the folder holds an older
    /// installation.
    /// </summary>
    public class PathSetupPage : InnerWizardPage
    {
        private Label labelTitle;
        private Label labelPath;
        private TextBox textBoxPath;
        private Button buttonBrowse;
        private Label labelWebSite;
        private ComboBox comboBoxWebSites;
        private Label labelVirtualDirectory;
        private TextBox textBoxVirtualDirectory;
        private CheckBox checkBoxKeepFiles;
        private List<WebSite> m_lstWebSites = new List<WebSite>();

        public event EventHandler PathChanged;

        public PathSetupPage()
        {
            InitializeComponent();
            this.StepName = "Installation path";
            // Raised on every edit, including text set by Browse or FilePath.
            this.textBoxPath.TextChanged += delegate(object sender, EventArgs e)
            {
                if (PathChanged != null)
                    PathChanged(this, EventArgs.Empty);
            };
            this.buttonBrowse.Click += delegate(object sender, EventArgs e)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    // Browsing starts at the typed folder.
                    dialog.SelectedPath = textBoxPath.Text;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                        textBoxPath.Text = dialog.SelectedPath;
                }
            };
        }

        public string FilePath
        {
            get { return textBoxPath.Text; }
            set { textBoxPath.Text = value; }
        }

        public string VirtualDirectory
        {
            get { return textBoxVirtualDirectory.Text; }
            set { textBoxVirtualDirectory.Text = value; }
        }

        /// <summary>
        /// The web sites to choose from (by SiteName).
        /// </summary>
        public List<WebSite> WebSites
        {
            // The same list is returned. Changing it later does not refill the combo box.
            get { return m_lstWebSites; }
            set
            {
                // Null becomes an empty list. Names are added in list order, so the combo index is
                // the list index.
                m_lstWebSites = value ?? new List<WebSite>();
                comboBoxWebSites.Items.Clear();
                foreach (WebSite ws in m_lstWebSites)
                    comboBoxWebSites.Items.Add(ws.SiteName);
                // Clearing the items leaves no selection, so an empty list gives -1.
                if (comboBoxWebSites.Items.Count > 0)
                    comboBoxWebSites.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Index in WebSites of the chosen site; -1 when there is none.
        /// </summary>
        public int SelectedWebSite
        {
            get { return comboBoxWebSites.SelectedIndex; }
            // Any value other than -1 must be a valid index, or ComboBox throws.
            set { comboBoxWebSites.SelectedIndex = value; }
        }

        public WebSite? GetSelectedWebSite()
        {
            int i = comboBoxWebSites.SelectedIndex;
            // Null when nothing is selected or the index is past the list.
            if (i < 0 || i >= m_lstWebSites.Count)
                return null;
            return m_lstWebSites[i];
        }

        public bool KeepFiles
        {
            // A hidden checkbox counts as false even when checked.
            get { return checkBoxKeepFiles.Visible && checkBoxKeepFiles.Checked; }
        }

        /// <summary>
        /// Write-only: shown when the folder holds an older installation.
        /// </summary>
        public bool cbKeepFilesVisible
        {
            set { checkBoxKeepFiles.Visible = value; }
        }

        private void InitializeComponent()
        {
            this.labelTitle = new Label();
            this.labelPath = new Label();
            this.textBoxPath = new TextBox();
            this.buttonBrowse = new Button();
            this.labelWebSite = new Label();
            this.comboBoxWebSites = new ComboBox();
            this.labelVirtualDirectory = new Label();
            this.textBoxVirtualDirectory = new TextBox();
            this.checkBoxKeepFiles = new CheckBox();
            this.SuspendLayout();
            this.labelTitle.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.labelTitle.Location = new Point(16, 16);
            this.labelTitle.Size = new Size(440, 26);
            this.labelTitle.Text = "Installation path";
            this.labelPath.Location = new Point(16, 60);
            this.labelPath.Size = new Size(440, 18);
            this.labelPath.Text = "Install WelmeRel Server in this folder (at most 50 characters):";
            this.textBoxPath.Location = new Point(16, 80);
            this.textBoxPath.Size = new Size(340, 22);
            this.buttonBrowse.Location = new Point(364, 79);
            this.buttonBrowse.Size = new Size(80, 24);
            this.buttonBrowse.Text = "Browse...";
            this.checkBoxKeepFiles.Location = new Point(16, 108);
            this.checkBoxKeepFiles.Size = new Size(440, 22);
            this.checkBoxKeepFiles.Text = "Keep the files of the installation in this folder";
            this.checkBoxKeepFiles.Visible = false;
            this.labelWebSite.Location = new Point(16, 144);
            this.labelWebSite.Size = new Size(440, 18);
            this.labelWebSite.Text = "Web site:";
            this.comboBoxWebSites.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxWebSites.Location = new Point(16, 164);
            this.comboBoxWebSites.Size = new Size(340, 22);
            this.labelVirtualDirectory.Location = new Point(16, 200);
            this.labelVirtualDirectory.Size = new Size(440, 18);
            this.labelVirtualDirectory.Text = "Virtual directory:";
            this.textBoxVirtualDirectory.Location = new Point(16, 220);
            this.textBoxVirtualDirectory.Size = new Size(340, 22);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelPath);
            this.Controls.Add(this.textBoxPath);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.checkBoxKeepFiles);
            this.Controls.Add(this.labelWebSite);
            this.Controls.Add(this.comboBoxWebSites);
            this.Controls.Add(this.labelVirtualDirectory);
            this.Controls.Add(this.textBoxVirtualDirectory);
            this.Name = "PathSetupPage";
            this.ResumeLayout(false);
        }
    }
}
