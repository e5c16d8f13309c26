/*
 * Installation progress page whose write-only properties let outside code drive the display: a
 * file-copy progress bar, a current-file label, a "done" hint, and five SidebarStep markers for
 * resources, IIS, two services and service startup. The page runs no installation work itself;
 * callers mark a step as in progress through its Current property and then report the outcome
 * through its Check property. Each activation retitles the wizard window, while the Back-only
 * buttons from InnerWizardPage still apply.
 */
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    public class InstallPage : InnerWizardPage
    {
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ProgressBar progressBarFileCopy;
        private SidebarStep sidebarStepIISVDir;
        private SidebarStep sidebarStepNMEAService;
        private SidebarStep sidebarStepMonitorService;
        private SidebarStep sidebarStepStartService;
        private System.Windows.Forms.Label labelFileName;
        private System.Windows.Forms.Label labelDone;
        private SidebarStep sidebarStepCopyLang;
        private System.ComponentModel.IContainer components = null;

        public InstallPage()
        {
            InitializeComponent();

            this.StepName = "Copy files";
            this.SetActive += delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                this.GetWizard().Text = "Install WelmeRel Server software";
            };
        }

        /// <summary>
        /// Flips the step sign so PerformStep counts down instead of up, for example from Value 10
        /// to 9.
        /// </summary>
        public bool ProgressbarCopyReverse
        {
            set
            {
                if (value)
                    progressBarFileCopy.Step = -1;
                else
                    progressBarFileCopy.Step = 1;
            }
        }
        public int ProgressbarCopyMaximum
        {
            set
            {
                progressBarFileCopy.Maximum = value;
            }
        }
        public int ProgressbarCopyMinimum
        {
            set
            {
                progressBarFileCopy.Minimum = value;
            }
        }
        /// <summary>
        /// ProgressBar throws if Value lies outside Minimum..Maximum, so set the range before the
        /// value.
        /// </summary>
        public int ProgressbarCopyValue
        {
            set
            {
                progressBarFileCopy.Value = value;
            }
        }
        /// <summary>
        /// Adds Step to Value, clamped to the bar's range; with Maximum 100 and Value 100, stepping
        /// by 1 leaves it at 100.
        /// </summary>
        public void ProgressbarCopyPerformStep()
        {
            progressBarFileCopy.PerformStep();
        }

        /// <summary>
        /// Failed and Checked are always set as opposites, so true shows success and false shows
        /// failure, never both at once.
        /// </summary>
        public bool CheckConfigIIS
        {
            set
            {
                sidebarStepIISVDir.Failed = !value;
                sidebarStepIISVDir.Checked = value;
            }
        }
        public bool CheckInstallingNMEAService
        {
            set
            {
                sidebarStepNMEAService.Failed = !value;
                sidebarStepNMEAService.Checked = value;
            }
        }
        public bool CheckInstallingMonitorService
        {
            set
            {
                sidebarStepMonitorService.Failed = !value;
                sidebarStepMonitorService.Checked = value;
            }
        }
        public bool CheckStartingServices
        {
            set
            {
                sidebarStepStartService.Failed = !value;
                sidebarStepStartService.Checked = value;
            }
        }
        public bool CheckCopyResources
        {
            set
            {
                sidebarStepCopyLang.Failed = !value;
                sidebarStepCopyLang.Checked = value;
            }
        }

        /// <summary>
        /// Only sets this flag; the caller must clear it on the previous step when moving on, or
        /// several steps appear current.
        /// </summary>
        public bool CurrentCopyResources
        {
            set
            {
                sidebarStepCopyLang.Current = value;
            }
        }
        public bool CurrentConfigIIS
        {
            set
            {
                sidebarStepIISVDir.Current = value;
            }
        }
        public bool CurrentInstallingNMEAService
        {
            set
            {
                sidebarStepNMEAService.Current = value;
            }
        }
        public bool CurrentInstallingMonitorService
        {
            set
            {
                sidebarStepMonitorService.Current = value;
            }
        }
        public bool CurrentStartingServices
        {
            set
            {
                sidebarStepStartService.Current = value;
            }
        }
        public string LabelFileName
        {
            set
            {
                labelFileName.Text = value;
            }
        }
        /// <summary>
        /// The label starts visible because the designer leaves Visible at its default, so callers
        /// hide it until the work finishes.
        /// </summary>
        public bool LabelDoneVisibility
        {
            set
            {
                labelDone.Visible = value;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; all five steps start Checked, not Failed and not Current until callers
        /// update them.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.sidebarStepCopyLang = new SidebarStep();
            this.labelDone = new System.Windows.Forms.Label();
            this.labelFileName = new System.Windows.Forms.Label();
            this.sidebarStepStartService = new SidebarStep();
            this.sidebarStepMonitorService = new SidebarStep();
            this.sidebarStepNMEAService = new SidebarStep();
            this.sidebarStepIISVDir = new SidebarStep();
            this.progressBarFileCopy = new System.Windows.Forms.ProgressBar();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.ForeColor = System.Drawing.Color.FromArgb(68, 111, 147);
            this.labelTitle.Location = new System.Drawing.Point(55, 8);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(411, 19);
            this.labelTitle.TabIndex = 4;
            this.labelTitle.Text = "Deploy Web applications and Contoso NMEA Service";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.sidebarStepCopyLang);
            this.groupBox1.Controls.Add(this.labelDone);
            this.groupBox1.Controls.Add(this.labelFileName);
            this.groupBox1.Controls.Add(this.sidebarStepStartService);
            this.groupBox1.Controls.Add(this.sidebarStepMonitorService);
            this.groupBox1.Controls.Add(this.sidebarStepNMEAService);
            this.groupBox1.Controls.Add(this.sidebarStepIISVDir);
            this.groupBox1.Controls.Add(this.progressBarFileCopy);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBox1.Location = new System.Drawing.Point(59, 42);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(405, 200);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Copying files";
            // 
            // sidebarStepCopyLang
            // 
            this.sidebarStepCopyLang.Checked = true;
            this.sidebarStepCopyLang.Current = false;
            this.sidebarStepCopyLang.Failed = false;
            this.sidebarStepCopyLang.Location = new System.Drawing.Point(6, 67);
            this.sidebarStepCopyLang.Name = "sidebarStepCopyLang";
            this.sidebarStepCopyLang.SelectedFontColor = System.Drawing.Color.Empty;
            this.sidebarStepCopyLang.Size = new System.Drawing.Size(233, 15);
            this.sidebarStepCopyLang.StepName = "Copy Resources";
            this.sidebarStepCopyLang.TabIndex = 7;
            this.sidebarStepCopyLang.UnselectedFontColor = System.Drawing.Color.Empty;
            // 
            // labelDone
            // 
            this.labelDone.AutoSize = true;
            this.labelDone.Location = new System.Drawing.Point(7, 184);
            this.labelDone.Name = "labelDone";
            this.labelDone.Size = new System.Drawing.Size(145, 13);
            this.labelDone.TabIndex = 6;
            this.labelDone.Text = "Click \"Next\" to continue";
            // 
            // labelFileName
            // 
            this.labelFileName.AutoSize = true;
            this.labelFileName.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
            this.labelFileName.Location = new System.Drawing.Point(7, 50);
            this.labelFileName.Name = "labelFileName";
            this.labelFileName.Size = new System.Drawing.Size(0, 13);
            this.labelFileName.TabIndex = 5;
            // 
            // sidebarStepStartService
            // 
            this.sidebarStepStartService.Checked = true;
            this.sidebarStepStartService.Current = false;
            this.sidebarStepStartService.Failed = false;
            this.sidebarStepStartService.Location = new System.Drawing.Point(7, 147);
            this.sidebarStepStartService.Name = "sidebarStepStartService";
            this.sidebarStepStartService.SelectedFontColor = System.Drawing.Color.Empty;
            this.sidebarStepStartService.Size = new System.Drawing.Size(232, 15);
            this.sidebarStepStartService.StepName = "Starting Services";
            this.sidebarStepStartService.TabIndex = 4;
            this.sidebarStepStartService.UnselectedFontColor = System.Drawing.Color.Empty;
            // 
            // sidebarStepMonitorService
            // 
            this.sidebarStepMonitorService.Checked = true;
            this.sidebarStepMonitorService.Current = false;
            this.sidebarStepMonitorService.Failed = false;
            this.sidebarStepMonitorService.Location = new System.Drawing.Point(7, 127);
            this.sidebarStepMonitorService.Name = "sidebarStepMonitorService";
            this.sidebarStepMonitorService.SelectedFontColor = System.Drawing.Color.Empty;
            this.sidebarStepMonitorService.Size = new System.Drawing.Size(232, 15);
            this.sidebarStepMonitorService.StepName = "Installing Contoso Monitor Service";
            this.sidebarStepMonitorService.TabIndex = 3;
            this.sidebarStepMonitorService.UnselectedFontColor = System.Drawing.Color.Empty;
            // 
            // sidebarStepNMEAService
            // 
            this.sidebarStepNMEAService.Checked = true;
            this.sidebarStepNMEAService.Current = false;
            this.sidebarStepNMEAService.Failed = false;
            this.sidebarStepNMEAService.Location = new System.Drawing.Point(6, 107);
            this.sidebarStepNMEAService.Name = "sidebarStepNMEAService";
            this.sidebarStepNMEAService.SelectedFontColor = System.Drawing.Color.Empty;
            this.sidebarStepNMEAService.Size = new System.Drawing.Size(233, 16);
            this.sidebarStepNMEAService.StepName = "Installing Contoso NMEA Service";
            this.sidebarStepNMEAService.TabIndex = 2;
            this.sidebarStepNMEAService.UnselectedFontColor = System.Drawing.Color.Empty;
            // 
            // sidebarStepIISVDir
            // 
            this.sidebarStepIISVDir.Checked = true;
            this.sidebarStepIISVDir.Current = false;
            this.sidebarStepIISVDir.Failed = false;
            this.sidebarStepIISVDir.Location = new System.Drawing.Point(6, 88);
            this.sidebarStepIISVDir.Name = "sidebarStepIISVDir";
            this.sidebarStepIISVDir.SelectedFontColor = System.Drawing.Color.Empty;
            this.sidebarStepIISVDir.Size = new System.Drawing.Size(233, 15);
            this.sidebarStepIISVDir.StepName = "Configure IIS Web Server";
            this.sidebarStepIISVDir.TabIndex = 1;
            this.sidebarStepIISVDir.UnselectedFontColor = System.Drawing.Color.Empty;
            // 
            // progressBarFileCopy
            // 
            this.progressBarFileCopy.Location = new System.Drawing.Point(7, 20);
            this.progressBarFileCopy.Name = "progressBarFileCopy";
            this.progressBarFileCopy.Size = new System.Drawing.Size(392, 23);
            this.progressBarFileCopy.Step = 1;
            this.progressBarFileCopy.TabIndex = 0;
            // 
            // InstallPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.groupBox1);
            this.Name = "InstallPage";
            this.Size = new System.Drawing.Size(518, 321);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
