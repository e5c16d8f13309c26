using System.Drawing;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// First page: offers a new install, an upgrade or an uninstall, as ActivePanel allows, and shows
    /// the version of the software.
    /// </summary>
    public class WelcomePage : WizardPage
    {
        private Label labelTitle;
        private Label labelVersion;
        private RadioButton radioButtonInstall;
        private RadioButton radioButtonUpgrade;
        private RadioButton radioButtonUninstall;
        /// <summary>
        /// The constructor sets ActivePanel again, so the radio buttons match this default.
        /// </summary>
        private ActivePanelMode m_activePanel = ActivePanelMode.InstallNew;

        public WelcomePage()
        {
            InitializeComponent();
            this.StepName = "Welcome";
            ActivePanel = ActivePanelMode.InstallNew;
        }

        public string LabelVersion
        {
            get { return labelVersion.Text; }
            set { labelVersion.Text = value; }
        }

        /// <summary>
        /// InstallNew offers only a new install, UninstallAndUpgrade an upgrade (chosen) or an uninstall,
        /// Uninstall only an uninstall.
        /// </summary>
        public ActivePanelMode ActivePanel
        {
            get { return m_activePanel; }
            set
            {
                // Each mode checks exactly one button, and the checked button is always enabled.
                // Uninstall is enabled in both modes other than InstallNew.
                m_activePanel = value;
                radioButtonInstall.Enabled = value == ActivePanelMode.InstallNew;
                radioButtonUpgrade.Enabled = value == ActivePanelMode.UninstallAndUpgrade;
                radioButtonUninstall.Enabled = value != ActivePanelMode.InstallNew;
                radioButtonInstall.Checked = value == ActivePanelMode.InstallNew;
                radioButtonUpgrade.Checked = value == ActivePanelMode.UninstallAndUpgrade;
                radioButtonUninstall.Checked = value == ActivePanelMode.Uninstall;
            }
        }

        /// <summary>
        /// The mode chosen on the page.
        /// </summary>
        public WizardMode WizardType
        {
            get
            {
                // Uninstall is tested first, then Upgrade; Install is returned when neither is
                // checked.
                if (radioButtonUninstall.Checked)
                    return WizardMode.Uninstall;
                if (radioButtonUpgrade.Checked)
                    return WizardMode.Upgrade;
                return WizardMode.Install;
            }
        }

        private void InitializeComponent()
        {
            this.labelTitle = new Label();
            this.labelVersion = new Label();
            this.radioButtonInstall = new RadioButton();
            this.radioButtonUpgrade = new RadioButton();
            this.radioButtonUninstall = new RadioButton();
            this.SuspendLayout();
            this.labelTitle.Font = new Font(this.Font.FontFamily, 14F, FontStyle.Bold);
            this.labelTitle.Location = new Point(16, 16);
            this.labelTitle.Size = new Size(440, 32);
            this.labelTitle.Text = "Welcome to the WelmeRel Server setup";
            this.labelVersion.Location = new Point(16, 52);
            this.labelVersion.Size = new Size(440, 20);
            this.radioButtonInstall.Location = new Point(32, 100);
            this.radioButtonInstall.Size = new Size(400, 24);
            this.radioButtonInstall.Text = "Install WelmeRel Server";
            this.radioButtonUpgrade.Location = new Point(32, 130);
            this.radioButtonUpgrade.Size = new Size(400, 24);
            this.radioButtonUpgrade.Text = "Upgrade the installed WelmeRel Server";
            this.radioButtonUninstall.Location = new Point(32, 160);
            this.radioButtonUninstall.Size = new Size(400, 24);
            this.radioButtonUninstall.Text = "Uninstall WelmeRel Server";
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.radioButtonInstall);
            this.Controls.Add(this.radioButtonUpgrade);
            this.Controls.Add(this.radioButtonUninstall);
            this.Name = "WelcomePage";
            this.ResumeLayout(false);
        }
    }
}
