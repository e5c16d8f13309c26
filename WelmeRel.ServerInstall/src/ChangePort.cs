using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Dialog that asks for the port of the web site when the proposed one is taken; Check tells whether a
    /// port is free (IsPortOpen).
    /// </summary>
    public class ChangePort : Form
    {
        private Label labelText;
        private NumericUpDown numericPort;
        private Button buttonCheck;
        private Label labelState;
        private Button buttonOk;
        private bool m_bIsPortOpen = false;

        public ChangePort(int iPort)
        {
            InitializeComponent();
            // A port outside 1..65535 throws ArgumentOutOfRangeException.
            numericPort.Value = iPort;
            // Checked at once, so IsPortOpen and the label match the proposed port before any
            // click.
            m_Check();
            buttonCheck.Click += delegate(object sender, EventArgs e) { m_Check(); };
            // IsPortOpen keeps its last value until the next check.
            numericPort.ValueChanged += delegate(object sender, EventArgs e) { labelState.Text = ""; };
            buttonOk.Click += delegate(object sender, EventArgs e)
            {
                // Checked again so IsPortOpen matches the returned Port. The dialog closes with OK
                // even when the port is in use.
                m_Check();
                this.DialogResult = DialogResult.OK;
                this.Close();
            };
        }

        public int Port
        {
            get { return (int)numericPort.Value; }
        }

        /// <summary>
        /// Whether Port was free when last checked.
        /// </summary>
        public bool IsPortOpen
        {
            get { return m_bIsPortOpen; }
        }

        private void m_Check()
        {
            m_bIsPortOpen = Privitix.Diagnostics.Net.IsPortOpen(Port);
            labelState.Text = m_bIsPortOpen ? "The port is free." : "The port is in use.";
        }

        private void InitializeComponent()
        {
            this.labelText = new Label();
            this.numericPort = new NumericUpDown();
            this.buttonCheck = new Button();
            this.labelState = new Label();
            this.buttonOk = new Button();
            this.SuspendLayout();
            this.labelText.Location = new Point(12, 12);
            this.labelText.Size = new Size(360, 36);
            this.labelText.Text = "The port for the web site is in use. Choose another port:";
            this.numericPort.Location = new Point(12, 52);
            this.numericPort.Size = new Size(100, 22);
            this.numericPort.Minimum = 1;
            this.numericPort.Maximum = 65535;
            this.buttonCheck.Location = new Point(120, 50);
            this.buttonCheck.Size = new Size(80, 26);
            this.buttonCheck.Text = "Check";
            this.labelState.Location = new Point(12, 84);
            this.labelState.Size = new Size(360, 20);
            this.buttonOk.Location = new Point(292, 112);
            this.buttonOk.Size = new Size(80, 26);
            this.buttonOk.Text = "OK";
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.numericPort);
            this.Controls.Add(this.buttonCheck);
            this.Controls.Add(this.labelState);
            this.Controls.Add(this.buttonOk);
            this.ClientSize = new Size(384, 150);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Web site port";
            this.Name = "ChangePort";
            this.ResumeLayout(false);
        }
    }
}
