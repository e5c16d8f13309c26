/*
 * Drives the MySQL step of the server install wizard: when the page activates it checks that MySQL
 * and the MySQL ODBC driver(s) are present, and if either is missing it offers downloads or help
 * pages and marks the activation as cancelled. Once the drivers are found it loads and sorts the
 * system DSNs into the DSN combo box and applies simple or advanced mode. It then copies an
 * existing DSN's settings into the fields. The overridden properties read the connection settings
 * straight from the controls, and the database list is fetched from the server each time its
 * drop-down opens. m_existingDSN ties the DSN lookup to the password box's enabled state.
 */
using Privitix.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using NLog;

using Privitix.Diagnostics;
using OdbcDsnInfo = Privitix.Diagnostics.DatabaseInfo.OdbcDsnInfo;
using OdbcDriverInfo = Privitix.Diagnostics.DatabaseInfo.OdbcDriverInfo;


namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Wizard page whose driver lookups happen on each activation, so the driver fields are only
    /// meaningful after a successful activation.
    /// </summary>
    public class MySQLDatabaseSetupPage : ADatabaseSetupWizardPage
    {
        /// <summary>
        /// When true, a second (WoW64) driver lookup is made and both drivers must be present
        /// before the page proceeds.
        /// </summary>
        private bool m_bUseWow64 = false;

        private Panel panelContent;
        private Label labelTitle;
        private Label labelDbUser;
        private Label labelDbPass;
        private TextBox textBoxDbPass;
        private TextBox textBoxDbUser;
        private TextBox textBoxPort;
        private Label labelHostname;
        private Label labelPort;
        private ComboBox comboBoxDatabases;
        private Label labelDatabase;
        private ComboBox comboBoxSystemDSN;
        private GroupBox groupBoxDSN;
        private GroupBox groupBoxSystemDSN;
        private Label labeldbexpl;
        private System.Windows.Forms.ToolTip toolTip1;
        private Label DSN_expl;
        private CheckBox checkBoxAdvancedMode;
        private TextBox textBoxServername;
        /// <summary>
        /// DSNs read on activation, sorted by name and bound as the DSN combo box's data source;
        /// stays null until then.
        /// </summary>
        private List<OdbcDsnInfo> m_DSNs = null;
        private OdbcDriverInfo? m_odbcDriver = null;
        private OdbcDriverInfo? m_odbcDriverWow64 = null;

        /// <summary>
        /// Set by CheckDSNStatus when the typed DSN name matches a listed DSN; SetAdvancedMode
        /// reads it to decide whether the password box is editable.
        /// </summary>
        private bool m_existingDSN = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private static Logger m_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only wires event handlers; MySQL, driver and DSN checks all wait until the page is
        /// activated.
        /// </summary>
        public MySQLDatabaseSetupPage(bool bUseWow64)
        {
            InitializeComponent();

            this.StepName = "MySQL database setup";

            this.m_bUseWow64 = bUseWow64;

            // Runs on every activation, so installing a missing component and returning to the
            // page repeats all the checks.
            this.SetActive += (sender, e) =>
            {
                m_logger.Info("Database Setup step Activated: MySQL, WoW64: {0}", this.m_bUseWow64);

                // If MySQL is not found, OK starts an installer matching the OS bitness and
                // cancels activation, while Cancel only shows a help page and goes on to the
                // driver check, which allows a remote server.
                if (!Prerequirements.IsMySQLCompatible())
                {
                    // Install or download MySQL
                    DialogResult result = MessageBox.Show(
                        "You don't seem to have MySQL installed.\r\nClick OK to start download.\r\nMake Sure you enable UTF-8 when installing.\r\n(Please ignore if you are planning to connect to a remote MySQL database).", 
                        "MySQL Database", 
                        MessageBoxButtons.OKCancel);
                    
                    if (result == DialogResult.OK)
                    {
                        // The parent form stays disabled until the installer callback re-enables
                        // it, which keeps the user out of the wizard during the install.
                        ParentForm.Enabled = false;

                        if (SystemInfo.Is64BitSystem())
                        {
                            Prerequirements.InstallMySQL64( success64
                                => 
                                {
                                    ParentForm.Enabled = true;

                                    if (!success64)
                                        Prerequirements.ShowHelpFile("MySQL_x64.html");
                                }
                            );
                        }
                        else
                        {
                            Prerequirements.InstallMySQL32( success32
                                => 
                                {
                                    ParentForm.Enabled = true;

                                    if (!success32)
                                        Prerequirements.ShowHelpFile("MySQL_x86.html");
                                }
                            );
                        }

                        // Cancelling here skips the driver check for this activation; it runs on
                        // the next one.
                        e.Cancel = true;
                        return;

                    }
                    else
                    {
                        m_logger.Warn("User choose to manually install MySQL Database or use a remote database connection");
                        if (SystemInfo.Is64BitSystem())
                            Prerequirements.ShowHelpFile("MySQL_x64.html");
                        else
                            Prerequirements.ShowHelpFile("MySQL_x86.html");
                    }
                }

                // Get ODBC driver
                m_odbcDriver = DatabaseSetupStep.GetMySQLOdbcDriver(false);
                // The WoW64 lookup is skipped outside WoW64 mode, which leaves m_odbcDriverWow64
                // null there.
                if (m_bUseWow64)
                {
                    m_logger.Info("MySQL DataBase setup using Wow64 mode");
                    m_odbcDriverWow64 = DatabaseSetupStep.GetMySQLOdbcDriver(true);
                }

                // Fails when the native driver is missing or, in WoW64 mode, when either driver is
                // missing; the else branch needs every required driver to be present.
                if (!m_odbcDriver.HasValue || (m_bUseWow64 && (!m_odbcDriver.HasValue || !m_odbcDriverWow64.HasValue)))
                {
                    m_logger.Error("MySQL ODBC driver version 5.1.5 or later is required. Launching install helper..");

                    // The result is only logged; the VC++ redistributable install below is called
                    // either way.
                    bool bMySQLodbcCompatible = Prerequirements.IsVCRedistMySQLODBCCompatible();
                    if (!bMySQLodbcCompatible)
                        m_logger.Info("MySQL ODBC probably misses VC++ Redistributable");

                    // Install the VC++ redistributable if it is missing
                    Prerequirements.InstallVCppRedist2010SP1();

                    // WoW64 mode has three cases: both drivers missing, only the native one
                    // missing, or only the WoW64 one missing, and each installs only what is
                    // absent.
                    if (m_bUseWow64)
                    {
                        // Install the x86 VC++ redistributable if it is missing
                        Prerequirements.InstallVCppRedistx862010SP1();
                        DialogResult result = MessageBox.Show(
                            "MySQL ODBC/Connector is missing.\r\nYou will need both 32bit and 64bit version.\r\nClick OK to start download.", 
                            "ODBC/Connector (1 of 2)", 
                            MessageBoxButtons.OKCancel);

                        if (result == DialogResult.OK)
                        {
                            // With both drivers missing, the installs are chained: the 32-bit
                            // prompt appears only from inside the 64-bit install's callback, so
                            // the two never run at once.
                            if (m_odbcDriver == null && m_odbcDriverWow64 == null)
                            {
                                m_logger.Info("Enter ODBC Installation mixed mode missing both 32- and 64bit");

                                ParentForm.Enabled = false;
                                Prerequirements.InstallODBC64(success64
                                    =>
                                    {
                                        ParentForm.Enabled = true;

                                        DialogResult result2 = MessageBox.Show(
                                            "Click OK to start download 32bit MySQL ODBC/Connector.", 
                                            "ODBC/Connector (2 of 2)", 
                                            MessageBoxButtons.OKCancel);
                                        if (result2 == DialogResult.OK)
                                        {
                                            ParentForm.Enabled = false;
                                            Prerequirements.InstallODBC32(success32
                                                => 
                                                {
                                                    ParentForm.Enabled = true;

                                                    // success64 is captured from the outer callback, so
                                                    // the help page appears if either of the two
                                                    // installs failed.
                                                    if (!success32 || !success64)
                                                        Prerequirements.ShowHelpFile("MySQLOdbcDriver_mixed.html");
                                                }
                                            );
                                        }
                                        else
                                        {
                                            Prerequirements.ShowHelpFile("MySQLOdbcDriver_mixed.html");
                                        }
                                    }
                                );
                            }
                            else if (m_odbcDriver == null)
                            {
                                m_logger.Info("Enter ODBC Installation mixed mode missing 64bit driver but has 32bit");
                                ParentForm.Enabled = false;
                                Prerequirements.InstallODBC64(success64
                                    => 
                                    {
                                        ParentForm.Enabled = true;

                                        if (!success64)
                                            Prerequirements.ShowHelpFile("MySQLOdbcDriver_mixed.html");
                                    }
                                );
                            }
                            else
                            {
                                m_logger.Info("Enter ODBC Installation mixed mode missing 32bit driver but has 64bit");
                                ParentForm.Enabled = false;
                                Prerequirements.InstallODBC32( success32
                                    => 
                                    {
                                        ParentForm.Enabled = true;

                                        if (!success32)
                                            Prerequirements.ShowHelpFile("MySQLOdbcDriver_mixed.html");
                                    } 
                                );
                            }

                        }
                        else
                        {
                            m_logger.Warn("User choose to manually install ODBC Drivers");
                            m_logger.Error("IIS Express on a 64-bit system requires BOTH the 32- and 64-bit MySQL ODBC driver");
                            Prerequirements.ShowHelpFile("MySQLOdbcDriver_mixed.html");
                        }

                    }
                    else if (SystemInfo.Is64BitSystem())
                    {
                        // Non-WoW64 mode on a 64-bit OS needs only the 64-bit driver.
                        m_logger.Error("Missing 64-bit MySQL ODBC driver");

                        DialogResult result = MessageBox.Show(
                            "MySQL ODBC/Connector is missing.\r\nPress OK to start download.", 
                            "ODBC/Connector", 
                            MessageBoxButtons.OKCancel);

                        if (result == DialogResult.OK)
                        {
                            ParentForm.Enabled = false;
                            Prerequirements.InstallODBC64(
                                success64 => 
                                {
                                    ParentForm.Enabled = true;

                                    if (!success64)
                                        Prerequirements.ShowHelpFile("MySQLOdbcDriver_x64.html");
                                }
                            );
                        }
                        else
                        {
                            Prerequirements.ShowHelpFile("MySQLOdbcDriver_x64.html");
                        }

                    }
                    else
                    {
                        // On a 32-bit OS only the 32-bit driver is installed and its own help page
                        // is shown.
                        m_logger.Error("Missing 32-bit MySQL ODBC driver");

                        DialogResult result = MessageBox.Show(
                            "MySQL ODBC/Connector is missing.\r\nPress OK to start download.", 
                            "ODBC/Connector", 
                            MessageBoxButtons.OKCancel);

                        if (result == DialogResult.OK)
                        {
                            ParentForm.Enabled = false;
                            Prerequirements.InstallODBC32(
                                success32 => 
                                {
                                    ParentForm.Enabled = true;

                                    if (!success32)
                                        Prerequirements.ShowHelpFile("MySQLOdbcDriver_x86.html");
                                }
                            );
                        }
                        else
                        {
                            Prerequirements.ShowHelpFile("MySQLOdbcDriver_x86.html");
                        }
                    }

                    // Every missing-driver path cancels the activation, so the DSN list below is
                    // loaded only once the required drivers are found.
                    e.Cancel = true;
                }
                else
                {
                    m_DSNs = DatabaseSetupStep.GetMySQLDSNs();
                    // A bound combo box cannot sort itself, so the list is sorted by name instead.
                    if (m_DSNs != null)
                        m_DSNs.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.CurrentCulture));
                    // The designer sets Sorted to true, so it must be turned off before DataSource
                    // is assigned; binding a sorted combo box throws.
                    comboBoxSystemDSN.Sorted = false;
                    comboBoxSystemDSN.DataSource = m_DSNs;
                    comboBoxSystemDSN.DisplayMember = "Name";

                    // Preselects a DSN named WelmeRelServer if one exists, matched
                    // case-insensitively, so "welmerelserver" also counts.
                    foreach (OdbcDsnInfo dsn in comboBoxSystemDSN.Items)
                    {
                        if (dsn.Name.Equals("WelmeRelServer", StringComparison.InvariantCultureIgnoreCase))
                        {
                            comboBoxSystemDSN.SelectedItem = dsn;
                            break;
                        }
                    }
                    // CheckDSNStatus runs after SetAdvancedMode so that an existing DSN's stored
                    // settings replace the defaults that simple mode just wrote.
                    SetAdvancedMode(m_AdvancedMode);
                    CheckDSNStatus();
                }
            };

            // The database list is fetched again on every drop-down, using whatever server, port,
            // user and password the fields hold at that moment.
            comboBoxDatabases.DropDown += (sender, e) =>
            {
                try
                {
                    // A non-numeric port makes the Port getter throw inside this call, and the
                    // catch below reports it like any connection error.
                    IList<string> databases = DatabaseSetupStep.GetMySQLDatabases(Username, Password, Hostname, Port, OdbcDriver, Authentication);

                    if (databases == null)
                        ShowErrorDialog("No connection could be made to database server");
                    else
                        BindComboBoxDatabases(databases);
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException(ex.Message, ex);
                    ShowErrorDialog(ex.Message);
                }
            };

            // Re-running the check on each text change means typing a name that matches a listed
            // DSN loads its settings and locks the fields, while any other name unlocks them.
            comboBoxSystemDSN.TextChanged += (sender, e) =>
            {
                CheckDSNStatus();
            };

            checkBoxAdvancedMode.CheckedChanged += (sender, e) =>
            {
                SetAdvancedMode(checkBoxAdvancedMode.Checked);
            };
        }

        /// <summary>
        /// The setter only changes the flag; the drivers are looked up again on the next
        /// activation.
        /// </summary>
        public override bool UseWow64
        {
            get
            {
                return m_bUseWow64;
            }
            set
            {
                m_bUseWow64 = value;
            }
        }

        /// <summary>
        /// Reads the checkbox on every access, so there is no cached copy to keep in sync.
        /// </summary>
        private bool m_AdvancedMode
        {
            get
            {
                return checkBoxAdvancedMode.Checked;
            }
        }
        /// <summary>
        /// Looks up the current DSN name case-insensitively among the bound DSNs. On a match it
        /// locks the settings group and fills it from that DSN. Without a match it unlocks the
        /// group and clears the password, so a password loaded from an earlier DSN does not carry
        /// over to a new one.
        /// </summary>
        private void CheckDSNStatus()
        {
            m_existingDSN = false;
            OdbcDsnInfo? dsnInfoX = null;
            foreach (OdbcDsnInfo dsn in comboBoxSystemDSN.Items)
            {
                if (dsn.Name.Equals(DSNName, StringComparison.InvariantCultureIgnoreCase))
                {
                    m_existingDSN = true;
                    dsnInfoX = dsn;
                    break;
                }
            }

            if (!m_existingDSN)
            {
                textBoxDbPass.Text = "";
                groupBoxDSN.Enabled = true;
            }
            else
            {
                groupBoxDSN.Enabled = false;
                // dsnInfoX is assigned together with m_existingDSN, so .Value always has a DSN in
                // this branch.
                textBoxServername.Text = dsnInfoX.Value.Server;
                textBoxPort.Text = dsnInfoX.Value.Port.ToString();
                textBoxDbUser.Text = dsnInfoX.Value.UserID;
                textBoxDbPass.Text = dsnInfoX.Value.Password;
                comboBoxDatabases.Text = dsnInfoX.Value.Database;
            }
        }

        /// <summary>
        /// Prefers an existing "welmerelserver" entry, compared case-insensitively, keeping the
        /// server's spelling. Otherwise it types the default name, which is not in the list.
        /// </summary>
        private void BindComboBoxDatabases(IList<string> databases)
        {
            // Binding replaces the single WelmeRelServer item that the designer added.
            comboBoxDatabases.DataSource = databases;

            // Mark welmerelserver database as selected
            string dbName = null;
            foreach (string db in comboBoxDatabases.Items)
            {
                if (db.Equals("welmerelserver", StringComparison.InvariantCultureIgnoreCase))
                {
                    dbName = db;
                    break;
                }
            }

            if (dbName != null)
                comboBoxDatabases.SelectedItem = dbName;
            else
                comboBoxDatabases.Text = "WelmeRelServer";
        }

        #region IGenericDatabaseSetupStep Members

        public override string Username
        {
            get { return textBoxDbUser.Text; }
        }

        public override string Password
        {
            get { return textBoxDbPass.Text; }
        }

        public override string Hostname
        {
            get { return textBoxServername.Text;}
        }

        /// <summary>
        /// Returns -1 for an empty box. "3306" parses to 3306, and text that is not a number makes
        /// Int32.Parse throw a FormatException.
        /// </summary>
        public override int Port
        {
            get
            {
                if (String.IsNullOrEmpty(textBoxPort.Text))
                    return -1;
                else
                    return Int32.Parse(textBoxPort.Text);
            }
        }

        /// <summary>
        /// In WoW64 mode the name is given only when both drivers were found, yet it is always the
        /// native driver's name; otherwise the result is null if the native driver is missing.
        /// </summary>
        public override string OdbcDriver
        {
            get 
            {
                if (m_bUseWow64)
                    return (m_odbcDriver != null && m_odbcDriverWow64 != null) ? m_odbcDriver.Value.Name : null;
                else
                    return m_odbcDriver == null ? null : m_odbcDriver.Value.Name;
            }
        }

        public override string Database
        {
            get { return comboBoxDatabases.Text; }
            set { comboBoxDatabases.Text = value; }
        }

        public override string DSNName
        {
            get { return comboBoxSystemDSN.Text; }
            set { comboBoxSystemDSN.Text = value; }
        }

        /// <summary>
        /// Always reports 0, and the setter only logs, so this page never changes the
        /// authentication value.
        /// </summary>
        public override int Authentication
        {
            get 
            {
                return 0;
            }
            set 
            {
                // SQL Server only
                m_logger.Warn("MySQL database step only supports ODBC authentication => NOP");
            }
        }

        /// <summary>
        /// Database name checks are passed to the shared MySQL rules in DatabaseSetupStep.
        /// </summary>
        public override bool ValidateDatabaseName(string strDbName)
        {
            return DatabaseSetupStep.ValidateMySQLDatabaseName(strDbName);
        }
        #endregion

        /// <summary>
        /// Advanced mode only enables the fields and leaves their values alone. Simple mode forces
        /// localhost:3306, user root, and DSN and database "WelmeRelServer", then locks them.
        /// </summary>
        private void SetAdvancedMode(bool bUseAdvancedMode)
        {
            if (bUseAdvancedMode)
            {
                comboBoxSystemDSN.Enabled = true;
                textBoxPort.Enabled = true;
                textBoxServername.Enabled = true;
                textBoxDbUser.Enabled = true;
                comboBoxDatabases.Enabled = true;
                textBoxDbPass.Enabled = true;
            }
            else
            {
                // Changing the DSN text raises TextChanged, which re-runs CheckDSNStatus before
                // m_existingDSN is read below.
                comboBoxSystemDSN.Text = "WelmeRelServer";
                comboBoxSystemDSN.Enabled = false;
                textBoxPort.Text = "3306";
                textBoxPort.Enabled = false;
                textBoxServername.Text = "localhost";
                textBoxServername.Enabled = false;
                textBoxDbUser.Text = "root";
                textBoxDbUser.Enabled = false;
                // The password stays editable only for a new DSN, because an existing DSN already
                // supplies its stored password.
                textBoxDbPass.Enabled = !m_existingDSN;
                comboBoxDatabases.Text = "WelmeRelServer";
                comboBoxDatabases.Enabled = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the tooltip, so disposing it here releases the tooltip along with
            // the page.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelContent = new System.Windows.Forms.Panel();
            this.checkBoxAdvancedMode = new System.Windows.Forms.CheckBox();
            this.groupBoxSystemDSN = new System.Windows.Forms.GroupBox();
            this.DSN_expl = new System.Windows.Forms.Label();
            this.comboBoxSystemDSN = new System.Windows.Forms.ComboBox();
            this.groupBoxDSN = new System.Windows.Forms.GroupBox();
            this.textBoxServername = new System.Windows.Forms.TextBox();
            this.labeldbexpl = new System.Windows.Forms.Label();
            this.labelDbUser = new System.Windows.Forms.Label();
            this.textBoxDbUser = new System.Windows.Forms.TextBox();
            this.textBoxDbPass = new System.Windows.Forms.TextBox();
            this.labelDbPass = new System.Windows.Forms.Label();
            this.comboBoxDatabases = new System.Windows.Forms.ComboBox();
            this.labelDatabase = new System.Windows.Forms.Label();
            this.labelPort = new System.Windows.Forms.Label();
            this.labelHostname = new System.Windows.Forms.Label();
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panelContent.SuspendLayout();
            this.groupBoxSystemDSN.SuspendLayout();
            this.groupBoxDSN.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelContent
            // 
            this.panelContent.Controls.Add(this.checkBoxAdvancedMode);
            this.panelContent.Controls.Add(this.groupBoxSystemDSN);
            this.panelContent.Controls.Add(this.groupBoxDSN);
            this.panelContent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelContent.Location = new System.Drawing.Point(59, 30);
            this.panelContent.Name = "panelContent";
            this.panelContent.Size = new System.Drawing.Size(426, 316);
            this.panelContent.TabIndex = 0;
            // 
            // checkBoxAdvancedMode
            // 
            this.checkBoxAdvancedMode.AutoSize = true;
            this.checkBoxAdvancedMode.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxAdvancedMode.Location = new System.Drawing.Point(3, 275);
            this.checkBoxAdvancedMode.Name = "checkBoxAdvancedMode";
            this.checkBoxAdvancedMode.Size = new System.Drawing.Size(104, 17);
            this.checkBoxAdvancedMode.TabIndex = 10;
            this.checkBoxAdvancedMode.Text = "Advanced mode";
            this.checkBoxAdvancedMode.UseVisualStyleBackColor = true;
            // 
            // groupBoxSystemDSN
            // 
            this.groupBoxSystemDSN.BackColor = System.Drawing.SystemColors.Window;
            this.groupBoxSystemDSN.Controls.Add(this.DSN_expl);
            this.groupBoxSystemDSN.Controls.Add(this.comboBoxSystemDSN);
            this.groupBoxSystemDSN.ForeColor = System.Drawing.Color.Black;
            this.groupBoxSystemDSN.Location = new System.Drawing.Point(3, 12);
            this.groupBoxSystemDSN.Name = "groupBoxSystemDSN";
            this.groupBoxSystemDSN.Size = new System.Drawing.Size(410, 66);
            this.groupBoxSystemDSN.TabIndex = 0;
            this.groupBoxSystemDSN.TabStop = false;
            this.groupBoxSystemDSN.Text = "Choose / Create System DSN";
            // 
            // DSN_expl
            // 
            this.DSN_expl.AutoSize = true;
            this.DSN_expl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DSN_expl.Location = new System.Drawing.Point(6, 46);
            this.DSN_expl.Name = "DSN_expl";
            this.DSN_expl.Size = new System.Drawing.Size(398, 13);
            this.DSN_expl.TabIndex = 0;
            this.DSN_expl.Text = "Choose existing DSN or create new by typing desired name in the dropdown above";
            // 
            // comboBoxSystemDSN
            // 
            this.comboBoxSystemDSN.Font = new System.Drawing.Font("Arial", 8.25F);
            this.comboBoxSystemDSN.FormattingEnabled = true;
            this.comboBoxSystemDSN.Location = new System.Drawing.Point(9, 19);
            this.comboBoxSystemDSN.Name = "comboBoxSystemDSN";
            this.comboBoxSystemDSN.Size = new System.Drawing.Size(164, 22);
            this.comboBoxSystemDSN.Sorted = true;
            this.comboBoxSystemDSN.TabIndex = 1;
            this.comboBoxSystemDSN.Text = "WelmeRelServer";
            // 
            // groupBoxDSN
            // 
            this.groupBoxDSN.Controls.Add(this.textBoxServername);
            this.groupBoxDSN.Controls.Add(this.labeldbexpl);
            this.groupBoxDSN.Controls.Add(this.labelDbUser);
            this.groupBoxDSN.Controls.Add(this.textBoxDbUser);
            this.groupBoxDSN.Controls.Add(this.textBoxDbPass);
            this.groupBoxDSN.Controls.Add(this.labelDbPass);
            this.groupBoxDSN.Controls.Add(this.comboBoxDatabases);
            this.groupBoxDSN.Controls.Add(this.labelDatabase);
            this.groupBoxDSN.Controls.Add(this.labelPort);
            this.groupBoxDSN.Controls.Add(this.labelHostname);
            this.groupBoxDSN.Controls.Add(this.textBoxPort);
            this.groupBoxDSN.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxDSN.ForeColor = System.Drawing.Color.Black;
            this.groupBoxDSN.Location = new System.Drawing.Point(3, 84);
            this.groupBoxDSN.Name = "groupBoxDSN";
            this.groupBoxDSN.Size = new System.Drawing.Size(410, 185);
            this.groupBoxDSN.TabIndex = 0;
            this.groupBoxDSN.TabStop = false;
            this.groupBoxDSN.Text = "Datasource settings";
            // 
            // textBoxServername
            // 
            this.textBoxServername.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxServername.Location = new System.Drawing.Point(9, 36);
            this.textBoxServername.Name = "textBoxServername";
            this.textBoxServername.Size = new System.Drawing.Size(279, 20);
            this.textBoxServername.TabIndex = 10;
            this.textBoxServername.Text = "localhost";
            // 
            // labeldbexpl
            // 
            this.labeldbexpl.AutoSize = true;
            this.labeldbexpl.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labeldbexpl.Location = new System.Drawing.Point(6, 146);
            this.labeldbexpl.Name = "labeldbexpl";
            this.labeldbexpl.Size = new System.Drawing.Size(351, 28);
            this.labeldbexpl.TabIndex = 0;
            this.labeldbexpl.Text = "Choose existing database or create new by typing desired name in the \r\ndropdown above";
            // 
            // labelDbUser
            // 
            this.labelDbUser.AutoSize = true;
            this.labelDbUser.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDbUser.Location = new System.Drawing.Point(6, 59);
            this.labelDbUser.Name = "labelDbUser";
            this.labelDbUser.Size = new System.Drawing.Size(79, 14);
            this.labelDbUser.TabIndex = 0;
            this.labelDbUser.Text = "Database User";
            // 
            // textBoxDbUser
            // 
            this.textBoxDbUser.Font = new System.Drawing.Font("Arial", 8.25F);
            this.textBoxDbUser.Location = new System.Drawing.Point(9, 76);
            this.textBoxDbUser.Name = "textBoxDbUser";
            this.textBoxDbUser.Size = new System.Drawing.Size(191, 20);
            this.textBoxDbUser.TabIndex = 7;
            this.textBoxDbUser.Text = "root";
            // 
            // textBoxDbPass
            // 
            this.textBoxDbPass.Font = new System.Drawing.Font("Arial", 8.25F);
            this.textBoxDbPass.Location = new System.Drawing.Point(206, 76);
            this.textBoxDbPass.Name = "textBoxDbPass";
            this.textBoxDbPass.Size = new System.Drawing.Size(148, 20);
            this.textBoxDbPass.TabIndex = 8;
            this.textBoxDbPass.UseSystemPasswordChar = true;
            // 
            // labelDbPass
            // 
            this.labelDbPass.AutoSize = true;
            this.labelDbPass.Font = new System.Drawing.Font("Arial", 8.25F);
            this.labelDbPass.Location = new System.Drawing.Point(203, 59);
            this.labelDbPass.Name = "labelDbPass";
            this.labelDbPass.Size = new System.Drawing.Size(106, 14);
            this.labelDbPass.TabIndex = 0;
            this.labelDbPass.Text = "Database Password";
            // 
            // comboBoxDatabases
            // 
            this.comboBoxDatabases.Font = new System.Drawing.Font("Arial", 8.25F);
            this.comboBoxDatabases.FormattingEnabled = true;
            this.comboBoxDatabases.Items.AddRange(new object[] {
            "WelmeRelServer"});
            this.comboBoxDatabases.Location = new System.Drawing.Point(9, 121);
            this.comboBoxDatabases.Name = "comboBoxDatabases";
            this.comboBoxDatabases.Size = new System.Drawing.Size(191, 22);
            this.comboBoxDatabases.TabIndex = 9;
            this.comboBoxDatabases.Text = "WelmeRelServer";
            // 
            // labelDatabase
            // 
            this.labelDatabase.AutoSize = true;
            this.labelDatabase.Font = new System.Drawing.Font("Arial", 8.25F);
            this.labelDatabase.Location = new System.Drawing.Point(6, 104);
            this.labelDatabase.Name = "labelDatabase";
            this.labelDatabase.Size = new System.Drawing.Size(53, 14);
            this.labelDatabase.TabIndex = 0;
            this.labelDatabase.Text = "Database";
            // 
            // labelPort
            // 
            this.labelPort.AutoSize = true;
            this.labelPort.Font = new System.Drawing.Font("Arial", 8.25F);
            this.labelPort.Location = new System.Drawing.Point(294, 18);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size(26, 14);
            this.labelPort.TabIndex = 0;
            this.labelPort.Text = "Port";
            // 
            // labelHostname
            // 
            this.labelHostname.AutoSize = true;
            this.labelHostname.Font = new System.Drawing.Font("Arial", 8.25F);
            this.labelHostname.Location = new System.Drawing.Point(6, 16);
            this.labelHostname.Name = "labelHostname";
            this.labelHostname.Size = new System.Drawing.Size(89, 14);
            this.labelHostname.TabIndex = 0;
            this.labelHostname.Text = "Database Server";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Font = new System.Drawing.Font("Arial", 8.25F);
            this.textBoxPort.Location = new System.Drawing.Point(294, 36);
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new System.Drawing.Size(60, 20);
            this.textBoxPort.TabIndex = 4;
            this.textBoxPort.Text = "3306";
            this.toolTip1.SetToolTip(this.textBoxPort, "default 3306");
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(111)))), ((int)(((byte)(147)))));
            this.labelTitle.Location = new System.Drawing.Point(55, 8);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(187, 19);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Setup MySQL database";
            // 
            // MySQLDatabaseSetupPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.panelContent);
            this.Controls.Add(this.labelTitle);
            this.Name = "MySQLDatabaseSetupPage";
            this.Size = new System.Drawing.Size(518, 381);
            this.panelContent.ResumeLayout(false);
            this.panelContent.PerformLayout();
            this.groupBoxSystemDSN.ResumeLayout(false);
            this.groupBoxSystemDSN.PerformLayout();
            this.groupBoxDSN.ResumeLayout(false);
            this.groupBoxDSN.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
