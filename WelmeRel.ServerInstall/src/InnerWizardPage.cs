/*
 * Base page for wizard steps nested inside the setup: each time the page becomes active it limits
 * the wizard's buttons to Back, and it disposes its component container along with itself.
 */
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    public class InnerWizardPage : WizardPage
    {
        private System.ComponentModel.IContainer components = null;

        public InnerWizardPage()
        {
            InitializeComponent();

            //Back is allow for all page inside setups
            this.SetActive += delegate(object sender, System.ComponentModel.CancelEventArgs e)
            {
                // Handlers added later in subclass constructors run after this one, so a subclass
                // can override this button set.
                this.SetWizardButtons(WizardButtons.Back);
            };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "InnerWizardPage";
            this.ResumeLayout(false);
        }
    }
}
