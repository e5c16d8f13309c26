using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// A page of the WizardSheet. The sheet raises SetActive when the page is shown, WizardPreNext and
    /// WizardNext on Next (a cancelled WizardNext keeps the page), WizardBack on Back, WizardFinish and
    /// WizardCancel on Finish and Cancel (cancelled: the wizard stays open).
    /// </summary>
    public class WizardPage : UserControl
    {
        private WizardSheet m_wizard = null;

        public event CancelEventHandler SetActive;
        public event EventHandler WizardPreNext;
        public event WizardPageEventHandler WizardNext;
        public event WizardPageEventHandler WizardBack;
        public event CancelEventHandler WizardFinish;
        public event CancelEventHandler WizardCancel;

        public WizardPage()
        {
            this.Name = "WizardPage";
            this.Size = new System.Drawing.Size(480, 340);
        }

        /// <summary>
        /// The name of the page in the wizard's step list.
        /// </summary>
        public string StepName { get; set; }

        /// <summary>
        /// Set by the page's handlers when its work is done; the step list marks done steps.
        /// </summary>
        public bool StepDone { get; set; }

        /// <summary>
        /// The wizard the page has been added to (null before).
        /// </summary>
        public WizardSheet GetWizard()
        {
            return m_wizard;
        }

        internal void SetWizard(WizardSheet wizard)
        {
            m_wizard = wizard;
        }

        /// <summary>
        /// Shows the message with OK and Cancel; the callers go on (e.g. to a help page) on OK.
        /// </summary>
        public DialogResult ShowErrorDialog(string strMessage)
        {
            string strCaption = m_wizard != null ? m_wizard.Text : "WelmeRel Server Setup";
            return MessageBox.Show(this, strMessage, strCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Enables the given buttons of the wizard (the others keep their state).
        /// </summary>
        public void SetWizardButtons(WizardButtons buttons)
        {
            if (m_wizard != null)
                m_wizard.SetWizardButtons(buttons);
        }

        internal void OnSetActive(CancelEventArgs e)
        {
            if (SetActive != null)
                SetActive(this, e);
        }

        /// <summary>
        /// True when WizardPreNext has handlers: they may add the pages that follow.
        /// </summary>
        internal bool HasPreNext
        {
            get { return WizardPreNext != null; }
        }

        internal void OnWizardPreNext()
        {
            if (WizardPreNext != null)
                WizardPreNext(this, EventArgs.Empty);
        }

        internal void OnWizardNext(WizardPageEventArgs e)
        {
            if (WizardNext != null)
                WizardNext(this, e);
        }

        internal void OnWizardBack(WizardPageEventArgs e)
        {
            if (WizardBack != null)
                WizardBack(this, e);
        }

        internal void OnWizardFinish(CancelEventArgs e)
        {
            if (WizardFinish != null)
                WizardFinish(this, e);
        }

        internal void OnWizardCancel(CancelEventArgs e)
        {
            if (WizardCancel != null)
                WizardCancel(this, e);
        }
    }
}
