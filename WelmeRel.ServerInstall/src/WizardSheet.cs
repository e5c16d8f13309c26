using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// The wizard window: shows one WizardPage at a time with Back, Next, Finish and Cancel, and a step
    /// list of the pages' StepName at the left (SideStepVisible). Next and Back move through Pages; on the
    /// last page Finish takes the place of Next.
    /// </summary>
    public class WizardSheet : Form
    {
        /// <summary>
        /// The pages; a page added here belongs to this wizard (WizardPage.GetWizard).
        /// </summary>
        public class WizardPageCollection : Collection<WizardPage>
        {
            private readonly WizardSheet m_wizard;

            internal WizardPageCollection(WizardSheet wizard)
            {
                m_wizard = wizard;
            }

            protected override void InsertItem(int index, WizardPage item)
            {
                item.SetWizard(m_wizard);
                base.InsertItem(index, item);
                m_wizard.m_RefreshSideSteps();
            }

            protected override void SetItem(int index, WizardPage item)
            {
                item.SetWizard(m_wizard);
                base.SetItem(index, item);
                m_wizard.m_RefreshSideSteps();
            }

            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                m_wizard.m_RefreshSideSteps();
            }

            protected override void ClearItems()
            {
                base.ClearItems();
                m_wizard.m_RefreshSideSteps();
            }
        }

        private Panel m_panelSide;
        private FlowLayoutPanel m_panelSteps;
        private Panel m_panelPage;
        private FlowLayoutPanel m_panelButtons;
        private Button m_buttonBack;
        private Button m_buttonNext;
        private Button m_buttonFinish;
        private Button m_buttonCancel;
        private WizardPageCollection m_pages;
        private int m_iActivePageIndex = -1;

        public WizardSheet()
        {
            m_pages = new WizardPageCollection(this);
            InitializeComponent();
        }

        public WizardPageCollection Pages
        {
            get { return m_pages; }
        }

        /// <summary>
        /// Index in Pages of the page shown; -1 before the wizard is shown.
        /// </summary>
        public int ActivePageIndex
        {
            get { return m_iActivePageIndex; }
        }

        public void AddPage(WizardPage page)
        {
            m_pages.Add(page);
        }

        /// <summary>
        /// Removes every page; the page shown stays on screen until another is activated.
        /// </summary>
        public void ClearPages()
        {
            m_pages.Clear();
        }

        public bool SideStepVisible
        {
            get { return m_panelSide.Visible; }
            set { m_panelSide.Visible = value; }
        }

        public bool NextButtonEnabled
        {
            get { return m_buttonNext.Enabled; }
            set { m_buttonNext.Enabled = value; }
        }

        /// <summary>
        /// Enables or disables one or more of Back, Next and Finish.
        /// </summary>
        public void EnableButton(WizardButtons buttons, bool bEnable)
        {
            if ((buttons & WizardButtons.Back) != 0)
                m_buttonBack.Enabled = bEnable;
            if ((buttons & WizardButtons.Next) != 0)
                m_buttonNext.Enabled = bEnable;
            if ((buttons & WizardButtons.Finish) != 0)
                m_buttonFinish.Enabled = bEnable;
        }

        /// <summary>
        /// Enables the given buttons (the others keep their state).
        /// </summary>
        public void SetWizardButtons(WizardButtons buttons)
        {
            EnableButton(buttons, true);
        }

        /// <summary>
        /// Shows the page at the index: Back disabled, Next (or Finish on the last page) enabled, then the
        /// page's SetActive handlers adjust them.
        /// </summary>
        public void m_SetActivePage(int iIndex)
        {
            if (iIndex < 0 || iIndex >= m_pages.Count)
                return;

            WizardPage page = m_pages[iIndex];
            m_panelPage.SuspendLayout();
            m_panelPage.Controls.Clear();
            page.Dock = DockStyle.Fill;
            m_panelPage.Controls.Add(page);
            m_panelPage.ResumeLayout();
            m_iActivePageIndex = iIndex;

            // A page whose WizardPreNext handlers add the following pages is not the last one.
            bool bLast = iIndex == m_pages.Count - 1 && !page.HasPreNext;
            m_buttonBack.Enabled = false;
            m_buttonNext.Visible = !bLast;
            m_buttonNext.Enabled = !bLast;
            m_buttonFinish.Visible = bLast;
            m_buttonFinish.Enabled = bLast;
            m_RefreshSideSteps();

            page.OnSetActive(new CancelEventArgs());
            // SetActive handlers may add pages (the welcome page sets the wizard up per mode).
            if (iIndex < m_pages.Count - 1 && !m_buttonNext.Visible)
            {
                m_buttonNext.Visible = true;
                m_buttonNext.Enabled = true;
                m_buttonFinish.Visible = false;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (m_iActivePageIndex == -1)
                m_SetActivePage(0);
        }

        private WizardPage m_ActivePage
        {
            get { return (m_iActivePageIndex >= 0 && m_iActivePageIndex < m_pages.Count) ? m_pages[m_iActivePageIndex] : null; }
        }

        private void m_Next(object sender, EventArgs e)
        {
            WizardPage page = m_ActivePage;
            if (page == null)
                return;
            page.OnWizardPreNext();
            WizardPageEventArgs args = new WizardPageEventArgs();
            page.OnWizardNext(args);
            if (!args.Cancel)
                m_SetActivePage(m_pages.IndexOf(page) + 1);
        }

        private void m_Back(object sender, EventArgs e)
        {
            WizardPage page = m_ActivePage;
            if (page == null)
                return;
            WizardPageEventArgs args = new WizardPageEventArgs();
            page.OnWizardBack(args);
            if (!args.Cancel)
                m_SetActivePage(m_pages.IndexOf(page) - 1);
        }

        private void m_Finish(object sender, EventArgs e)
        {
            WizardPage page = m_ActivePage;
            CancelEventArgs args = new CancelEventArgs();
            if (page != null)
                page.OnWizardFinish(args);
            if (!args.Cancel)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void m_Cancel(object sender, EventArgs e)
        {
            WizardPage page = m_ActivePage;
            CancelEventArgs args = new CancelEventArgs();
            if (page != null)
                page.OnWizardCancel(args);
            if (!args.Cancel)
            {
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        /// <summary>
        /// Rebuilds the step list: one line per page with a step name, the shown one current.
        /// </summary>
        internal void m_RefreshSideSteps()
        {
            if (m_panelSteps == null)
                return;
            m_panelSteps.SuspendLayout();
            m_panelSteps.Controls.Clear();
            for (int i = 0; i < m_pages.Count; i++)
            {
                if (string.IsNullOrEmpty(m_pages[i].StepName))
                    continue;
                SidebarStep step = new SidebarStep();
                step.StepName = m_pages[i].StepName;
                step.Current = i == m_iActivePageIndex;
                step.Checked = i < m_iActivePageIndex && m_pages[i].StepDone;
                step.Width = 150;
                m_panelSteps.Controls.Add(step);
            }
            m_panelSteps.ResumeLayout();
        }

        private void InitializeComponent()
        {
            m_panelSide = new Panel();
            m_panelSteps = new FlowLayoutPanel();
            m_panelPage = new Panel();
            m_panelButtons = new FlowLayoutPanel();
            m_buttonBack = new Button();
            m_buttonNext = new Button();
            m_buttonFinish = new Button();
            m_buttonCancel = new Button();
            this.SuspendLayout();

            m_panelSteps.Dock = DockStyle.Fill;
            m_panelSteps.FlowDirection = FlowDirection.TopDown;
            m_panelSteps.WrapContents = false;
            m_panelSteps.Padding = new Padding(8, 16, 0, 0);

            m_panelSide.Dock = DockStyle.Left;
            m_panelSide.Width = 170;
            m_panelSide.BackColor = SystemColors.ControlLight;
            m_panelSide.Visible = false;
            m_panelSide.Controls.Add(m_panelSteps);

            m_panelPage.Dock = DockStyle.Fill;
            m_panelPage.Padding = new Padding(8);

            m_buttonBack.Text = "< &Back";
            m_buttonNext.Text = "&Next >";
            m_buttonFinish.Text = "&Finish";
            m_buttonCancel.Text = "Cancel";
            m_buttonFinish.Visible = false;
            // Right to left: Cancel at the right, then Finish / Next (one of them shown), then Back.
            foreach (Button button in new Button[] { m_buttonCancel, m_buttonFinish, m_buttonNext, m_buttonBack })
            {
                button.Size = new Size(80, 26);
                button.Margin = new Padding(4, 10, 4, 0);
                m_panelButtons.Controls.Add(button);
            }
            m_buttonBack.Click += m_Back;
            m_buttonNext.Click += m_Next;
            m_buttonFinish.Click += m_Finish;
            m_buttonCancel.Click += m_Cancel;

            m_panelButtons.Dock = DockStyle.Bottom;
            m_panelButtons.FlowDirection = FlowDirection.RightToLeft;
            m_panelButtons.Padding = new Padding(0, 0, 8, 0);
            m_panelButtons.Height = 46;

            this.Controls.Add(m_panelPage);
            this.Controls.Add(m_panelSide);
            this.Controls.Add(m_panelButtons);
            this.ClientSize = new Size(640, 440);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "WelmeRel Server Setup";
            this.Name = "WizardSheet";
            this.ResumeLayout(false);
        }
    }
}
