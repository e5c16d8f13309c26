using System.Drawing;
using System.Windows.Forms;

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Choice of the database server: MySQL or Microsoft SQL Server.
    /// </summary>
    public class DatabaseSelectionPage : InnerWizardPage
    {
        private Label labelTitle;
        private RadioButton radioButtonMySQL;
        private RadioButton radioButtonMSSQL;

        public DatabaseSelectionPage()
        {
            InitializeComponent();
            this.StepName = "Database selection";
        }

        public DatabaseType SelectedDatabase
        {
            // MySQL whenever SQL Server is not checked. MySQL is checked from the start.
            get { return radioButtonMSSQL.Checked ? DatabaseType.MSSQL : DatabaseType.MySQL; }
        }

        private void InitializeComponent()
        {
            this.labelTitle = new Label();
            this.radioButtonMySQL = new RadioButton();
            this.radioButtonMSSQL = new RadioButton();
            this.SuspendLayout();
            this.labelTitle.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.labelTitle.Location = new Point(16, 16);
            this.labelTitle.Size = new Size(440, 26);
            this.labelTitle.Text = "Select the database server";
            this.radioButtonMySQL.Location = new Point(32, 64);
            this.radioButtonMySQL.Size = new Size(400, 24);
            this.radioButtonMySQL.Text = "MySQL";
            this.radioButtonMySQL.Checked = true;
            this.radioButtonMSSQL.Location = new Point(32, 94);
            this.radioButtonMSSQL.Size = new Size(400, 24);
            this.radioButtonMSSQL.Text = "Microsoft SQL Server";
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.radioButtonMySQL);
            this.Controls.Add(this.radioButtonMSSQL);
            this.Name = "DatabaseSelectionPage";
            this.ResumeLayout(false);
        }
    }
}
