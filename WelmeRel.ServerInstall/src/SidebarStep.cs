using System.Drawing;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// One line of a step list: the step name, marked done (Checked), failed (Failed) or in progress
    /// (Current, in bold and SelectedFontColor).
    /// </summary>
    public class SidebarStep : UserControl
    {
        private Label m_label;
        private bool m_bChecked = false;
        private bool m_bCurrent = false;
        private bool m_bFailed = false;
        private string m_strStepName = "";

        public SidebarStep()
        {
            m_label = new Label();
            m_label.Dock = DockStyle.Fill;
            m_label.AutoEllipsis = true;
            this.Controls.Add(m_label);
            this.Size = new Size(233, 15);
            m_Refresh();
        }

        public bool Checked
        {
            get { return m_bChecked; }
            set { m_bChecked = value; m_Refresh(); }
        }

        public bool Current
        {
            get { return m_bCurrent; }
            set { m_bCurrent = value; m_Refresh(); }
        }

        public bool Failed
        {
            get { return m_bFailed; }
            set { m_bFailed = value; m_Refresh(); }
        }

        public string StepName
        {
            get { return m_strStepName; }
            set { m_strStepName = value ?? ""; m_Refresh(); }
        }

        /// <summary>
        /// Text colour of the current step; Color.Empty keeps the default.
        /// </summary>
        public Color SelectedFontColor { get; set; }

        /// <summary>
        /// Text colour of the other steps; Color.Empty keeps the default.
        /// </summary>
        public Color UnselectedFontColor { get; set; }

        private void m_Refresh()
        {
            // A failed step shows a cross, a done one a tick, the one in progress an arrow.
            string strMark = m_bFailed ? "\u2717 " : (m_bChecked ? "\u2713 " : (m_bCurrent ? "\u25B6 " : "   "));
            m_label.Text = strMark + m_strStepName;
            m_label.Font = new Font(this.Font, m_bCurrent ? FontStyle.Bold : FontStyle.Regular);
            Color color = m_bCurrent ? SelectedFontColor : UnselectedFontColor;
            m_label.ForeColor = color.IsEmpty ? SystemColors.ControlText : color;
        }
    }
}
