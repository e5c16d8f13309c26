/*
 * A small fixed-size form that shows only a progress bar, with no control box or taskbar entry,
 * centred on its parent. Callers set the caption through the string constructor and drive the
 * public progressBar directly.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
	/// <summary>
	/// Summary description for NonModalMessageBox.
	/// </summary>
	public class NonModalMessageBox : System.Windows.Forms.Form
	{
        /// <summary>
        /// Public so that callers can set the bar's value and range directly.
        /// </summary>
        public System.Windows.Forms.ProgressBar progressBar;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

		public NonModalMessageBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}
		
		/// <summary>
		/// Chains to the default constructor first, so the controls exist before the caption is
		/// set.
		/// </summary>
		public NonModalMessageBox(string captionText):this()
		{
			this.Text = captionText;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NonModalMessageBox));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 43);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(275, 23);
            this.progressBar.TabIndex = 0;
            // 
            // NonModalMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 79);
            this.ControlBox = false;
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "NonModalMessageBox";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "NonModalMessageBox";
            this.ResumeLayout(false);

		}
		#endregion
        
	}
}
