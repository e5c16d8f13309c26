using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Progress window of a download (IDownloadView); Cancel raises OnCancel. The view methods may be
    /// called from the download's thread.
    /// </summary>
    public class DownloadWindow : Form, IDownloadView
    {
        private Label labelFile;
        private ProgressBar progressBar;
        private Label labelBytes;
        private Button buttonCancel;

        public event EventHandler OnCancel;

        public DownloadWindow()
        {
            InitializeComponent();
            buttonCancel.Click += delegate(object sender, EventArgs e)
            {
                if (OnCancel != null)
                    OnCancel(this, EventArgs.Empty);
                // OnCancel is raised before the window closes.
                this.Close();
            };
        }

        /// <summary>
        /// Calls on a disposed window are dropped. From another thread, BeginInvoke queues the call
        /// and returns at once.
        /// </summary>
        private void m_OnUIThread(MethodInvoker action)
        {
            if (this.IsDisposed)
                return;
            if (this.InvokeRequired)
                this.BeginInvoke(action);
            else
                action();
        }

        public void UpdateStatus(int iPercentage, long totalBytes, long receivedBytes)
        {
            m_OnUIThread(delegate()
            {
                // Clamped because ProgressBar.Value outside 0..100 throws.
                progressBar.Value = Math.Max(0, Math.Min(100, iPercentage));
                // Integer division, so 1536 bytes shows as 1 KB.
                labelBytes.Text = string.Format("{0:N0} of {1:N0} KB", receivedBytes / 1024, totalBytes / 1024);
            });
        }

        public void Start(string fileName)
        {
            m_OnUIThread(delegate()
            {
                labelFile.Text = "Downloading " + fileName;
                progressBar.Value = 0;
            });
        }

        public void Done(bool success)
        {
            m_OnUIThread(delegate()
            {
                // On failure the window stays open with a message.
                if (success)
                    this.Close();
                else
                    labelFile.Text = "The download failed.";
            });
        }

        public void Error(string error)
        {
            m_OnUIThread(delegate()
            {
                labelFile.Text = error;
                // The relabelled button still raises OnCancel.
                buttonCancel.Text = "Close";
            });
        }

        private void InitializeComponent()
        {
            this.labelFile = new Label();
            this.progressBar = new ProgressBar();
            this.labelBytes = new Label();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            this.labelFile.Location = new Point(12, 12);
            this.labelFile.Size = new Size(360, 36);
            this.progressBar.Location = new Point(12, 52);
            this.progressBar.Size = new Size(360, 22);
            this.progressBar.Maximum = 100;
            this.labelBytes.Location = new Point(12, 80);
            this.labelBytes.Size = new Size(260, 20);
            this.buttonCancel.Location = new Point(292, 80);
            this.buttonCancel.Size = new Size(80, 26);
            this.buttonCancel.Text = "Cancel";
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelBytes);
            this.Controls.Add(this.buttonCancel);
            this.ClientSize = new Size(384, 116);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Name = "DownloadWindow";
            this.ResumeLayout(false);
        }
    }
}
