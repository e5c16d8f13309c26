using System.Drawing;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Uninstall progress: the steps (stop and remove the services, remove the virtual directories and
    /// the files) marked done or failed, the current one highlighted, and the file removal progress.
    /// </summary>
    public class UninstallPage : WizardPage
    {
        /// <summary>
        /// Each step shows done, failed or neither; the Check* setters mark it done or failed, and
        /// the Current* setters mark it as the active step.
        /// </summary>
        private Label labelTitle;
        private SidebarStep sidebarStepStoppingNMEAService;
        private SidebarStep sidebarStepStoppingMonitorService;
        private SidebarStep sidebarStepNMEAService;
        private SidebarStep sidebarStepMonitorService;
        private SidebarStep sidebarStepIISDirs;
        private SidebarStep sidebarStepRemoveFiles;
        private ProgressBar progressBarRemove;
        private Label labelFileName;
        private Label labelDone;

        public UninstallPage()
        {
            InitializeComponent();
            this.StepName = "Uninstall";
        }

        /// <summary>
        /// Failed is always set to the opposite of Checked, so a step is shown either done or
        /// failed, never both.
        /// </summary>
        private static void m_SetCheck(SidebarStep step, bool value)
        {
            step.Failed = !value;
            step.Checked = value;
        }

        public bool CheckStoppingNMEAService { set { m_SetCheck(sidebarStepStoppingNMEAService, value); } }
        public bool CheckStoppingMonitorService { set { m_SetCheck(sidebarStepStoppingMonitorService, value); } }
        public bool CheckNMEAService { set { m_SetCheck(sidebarStepNMEAService, value); } }
        public bool CheckMonitorService { set { m_SetCheck(sidebarStepMonitorService, value); } }
        public bool CheckIISDirs { set { m_SetCheck(sidebarStepIISDirs, value); } }
        public bool CheckRemoveFiles { set { m_SetCheck(sidebarStepRemoveFiles, value); } }

        public bool CurrentNMEAService { set { sidebarStepNMEAService.Current = value; } }
        public bool CurrentMonitorService { set { sidebarStepMonitorService.Current = value; } }
        public bool CurrentStoppingMonitorService { set { sidebarStepStoppingMonitorService.Current = value; } }
        public bool CurrentIISDirs { set { sidebarStepIISDirs.Current = value; } }
        public bool CurrentRemoveFiles { set { sidebarStepRemoveFiles.Current = value; } }

        public int ProgressbarRemoveMaximum
        {
            get { return progressBarRemove.Maximum; }
            set { progressBarRemove.Maximum = value; }
        }

        /// <summary>
        /// Kept within Minimum..Maximum.
        /// </summary>
        public int ProgressbarRemoveValue
        {
            // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped first.
            // With Minimum 0 and Maximum 10, 12 becomes 10 and -1 becomes 0.
            set { progressBarRemove.Value = System.Math.Max(progressBarRemove.Minimum, System.Math.Min(progressBarRemove.Maximum, value)); }
        }

        /// <summary>
        /// True makes PerformStep count down.
        /// </summary>
        public bool ProgressbarRemoveReverse
        {
            // PerformStep adds Step to Value, so -1 runs the bar from Maximum down towards
            // Minimum.
            set { progressBarRemove.Step = value ? -1 : 1; }
        }

        public void ProgressbarRemovePerformStep()
        {
            progressBarRemove.PerformStep();
        }

        public string LabelFileName
        {
            set { labelFileName.Text = value; }
        }

        public bool labelDoneVisibility
        {
            set { labelDone.Visible = value; }
        }

        /// <summary>
        /// Adds a step row at x 24 and height 18; the rows are 22 px apart, at y 56, 78, 100 and so
        /// on.
        /// </summary>
        private SidebarStep m_NewStep(string strName, int y)
        {
            SidebarStep step = new SidebarStep();
            step.StepName = strName;
            step.Location = new Point(24, y);
            step.Size = new Size(400, 18);
            this.Controls.Add(step);
            return step;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.labelTitle = new Label();
            this.labelTitle.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.labelTitle.Location = new Point(16, 16);
            this.labelTitle.Size = new Size(440, 26);
            this.labelTitle.Text = "Uninstalling WelmeRel Server";
            this.Controls.Add(this.labelTitle);
            this.sidebarStepStoppingNMEAService = m_NewStep("Stop NMEA service", 56);
            this.sidebarStepStoppingMonitorService = m_NewStep("Stop monitor service", 78);
            this.sidebarStepNMEAService = m_NewStep("Uninstall NMEA service", 100);
            this.sidebarStepMonitorService = m_NewStep("Uninstall monitor service", 122);
            this.sidebarStepIISDirs = m_NewStep("Remove virtual directories", 144);
            this.sidebarStepRemoveFiles = m_NewStep("Remove files", 166);
            this.progressBarRemove = new ProgressBar();
            this.progressBarRemove.Location = new Point(24, 200);
            this.progressBarRemove.Size = new Size(420, 20);
            this.labelFileName = new Label();
            this.labelFileName.Location = new Point(24, 226);
            this.labelFileName.Size = new Size(420, 20);
            this.labelFileName.AutoEllipsis = true;
            this.labelDone = new Label();
            this.labelDone.Location = new Point(24, 256);
            this.labelDone.Size = new Size(420, 20);
            this.labelDone.Text = "WelmeRel Server has been uninstalled. Click Finish.";
            this.labelDone.Visible = false;
            this.Controls.Add(this.progressBarRemove);
            this.Controls.Add(this.labelFileName);
            this.Controls.Add(this.labelDone);
            this.Name = "UninstallPage";
            this.ResumeLayout(false);
        }
    }
}
