/*
 * Collects MS SQL Server connection settings for a setup wizard: the server host, the
 * authentication mode, the credentials and the database name. Each time the page becomes active,
 * it resets to basic mode, locks its inputs and starts a server scan through DatabaseSetupStep.
 * The scan's completion callback stores the result in m_servers and fills the host list, and its
 * tick callback animates loading text. The host list combines scanned servers, filtered by
 * authentication mode, with local instances. The database list is queried whenever its dropdown
 * opens, and the overridden properties read the controls back for the base wizard page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Privitix.Diagnostics;

namespace WelmeRel.ServerInstall
{
    public class MSSQLDatabaseSetupPage : ADatabaseSetupWizardPage
    {
        private static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        private System.Windows.Forms.RadioButton radioButtonAuthSqlServer;
        private System.Windows.Forms.RadioButton radioButtonAuthWindows;
        private System.Windows.Forms.GroupBox groupBoxDSN;
        private System.Windows.Forms.CheckBox checkBoxAdvancedMode;
        private System.Windows.Forms.ComboBox comboBoxHostname;
        private System.Windows.Forms.Label labeldbexpl;
        private System.Windows.Forms.Label labelDbUser;
        private System.Windows.Forms.TextBox textBoxDbUser;
        private System.Windows.Forms.TextBox textBoxDbPass;
        private System.Windows.Forms.Label labelDbPass;
        private System.Windows.Forms.ComboBox comboBoxDatabases;
        private System.Windows.Forms.Label labelDatabase;
        private System.Windows.Forms.Label labelHostname;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Panel panelContent;
        private System.Windows.Forms.GroupBox groupBoxAuth;

        /// <summary>
        /// Servers from the last scan. It stays null until the scan's completion callback assigns
        /// it, and BindComboBoxHostnames loops over it, so binding hosts depends on that callback
        /// having run.
        /// </summary>
        private IList<Privitix.Diagnostics.DatabaseInfo.MsSqlVersionInfo> m_servers = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// All page behaviour is wired through event handlers here. InitializeComponent must run
        /// first because every handler refers to controls it creates.
        /// </summary>
        public MSSQLDatabaseSetupPage()
        {
            InitializeComponent();
            base.StepName = "MS SQL database setup";

            // Registered on the base page's SetActive event, so the reset and rescan below repeat
            // each time the wizard shows this page.
            base.SetActive += delegate(object sender, CancelEventArgs e)
            {
                /// Runs at SetActive
                m_logger.Info("Database Setup step Activated: MS SQL");

                // Every activation goes back to Windows auth, clears the user and password, and
                // resets the database name to the default.
                SetAdvancedMode(false);
                // Turned on before the scan and turned off only at the end of the completion
                // callback. Next and the database list therefore stay disabled while m_servers is
                // still unset.
                SetLoadingMode(true);


                // Takes two callbacks: the first receives the found servers, and the second
                // receives an increasing tick count for the progress text.
                DatabaseSetupStep.ScanMSSQLServers(delegate(IList<DatabaseInfo.MsSqlVersionInfo> servers)
                {//Completed Event
                    m_servers = servers;
                    BindComboBoxHostnames();
                    // Attached only after the first binding, so filling and selecting hosts above
                    // does not reset the database list. After that, any host change empties the
                    // list, which also puts back the default name.
                    comboBoxHostname.TextChanged += delegate(object src, EventArgs arg)
                    {
                        BindComboBoxDatabases(new List<String>());
                    };
                    SetLoadingMode(false);
                }, delegate(int tick)
                {
                    // Cycles one to three dots. Tick 0 gives "Loading.", tick 1 gives "Loading..",
                    // tick 2 gives "Loading...", and tick 3 starts over at one dot.
                    int dotCount = "Loading".Length + tick % 3 + 1;
                    string strTemp = "Loading".PadRight(dotCount, '.');
                    // The animation is written straight into the host box's text, which is why
                    // BindComboBoxHostnames clears any text starting with "Loading".
                    comboBoxHostname.Text = strTemp;
                }

                );

            };

            /// -------------------------------------
            /// Get list of databases
            /// -------------------------------------
            this.comboBoxDatabases.DropDown += delegate(object sender, EventArgs e)
            {
                IList<string> dbs = null;
                try
                {
                    // The server is queried each time the list opens, using the current host and
                    // credentials. A null result means no connection and is reported to the user.
                    dbs = DatabaseSetupStep.GetMSSQLDatabases(Username, Password, Hostname, Port, OdbcDriver, Authentication);
                    if (dbs != null)
                    {
                        BindComboBoxDatabases(dbs);
                    }
                    else
                    {
                        ShowErrorDialog("No connection could be made to database server");
                    }
                }
                catch (Exception ex)
                {
                    // The query is logged and shown to the user, and BindComboBoxDatabases is not
                    // called. The database list keeps its previous contents.
                    m_logger.ErrorException(ex.Message, ex);
                    ShowErrorDialog(ex.Message);
                }
            };

            /// -------------------------------------
            /// Switch auth mode: Windows or SQL Server
            /// -------------------------------------
            radioButtonAuthWindows.CheckedChanged += delegate(object sender, EventArgs e)
            {
                // This fires when the Windows button is checked and also when it is unchecked, so
                // it handles both directions of the switch.
                if (radioButtonAuthWindows.Checked)
                {
                    // The text is cleared as well as disabled, so Username and Password return
                    // empty strings while Windows auth is selected.
                    textBoxDbUser.Enabled = false;
                    textBoxDbUser.Text = string.Empty;
                    textBoxDbPass.Enabled = false;
                    textBoxDbPass.Text = string.Empty;
                    // Windows auth gets an editable box so a new database name can be typed. SQL
                    // Server auth only allows picking an existing database, as the help label
                    // says.
                    comboBoxDatabases.DropDownStyle = ComboBoxStyle.DropDown;
                }
                else
                {
                    // The fields are also cleared when switching to SQL Server auth, so
                    // credentials have to be typed again after every toggle.
                    textBoxDbUser.Enabled = true;
                    textBoxDbUser.Text = string.Empty;
                    textBoxDbPass.Enabled = true;
                    textBoxDbPass.Text = string.Empty;
                    comboBoxDatabases.DropDownStyle = ComboBoxStyle.DropDownList;
                }

                comboBoxDatabases.DropDownStyle = Authentication == (int)Privitix.Diagnostics.eMSSQLServerAuth.eWindowsAuth ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;

                // The host list depends on the auth mode, so it is rebuilt after every switch.
                BindComboBoxHostnames();

            };

            checkBoxAdvancedMode.CheckedChanged += delegate(object sender, EventArgs e)
            {
                // This is the only way to unlock the authentication group. Unchecking forces
                // Windows auth again through SetAdvancedMode.
                SetAdvancedMode(checkBoxAdvancedMode.Checked);
            };
        }

        /// <summary>
        /// UI: The loading animations/overlay and the button management is done here
        /// </summary>
        /// <param name="bLoading"></param>
        private void SetLoadingMode(bool bLoading)
        {
            // Shows the wait cursor over the whole content panel while the scan runs.
            panelContent.UseWaitCursor = bLoading;
            // The auth switch stays locked during the scan. Its handler rebinds hosts from
            // m_servers, which is set only when the scan completes.
            comboBoxDatabases.Enabled = !bLoading;
            checkBoxAdvancedMode.Enabled = !bLoading;

            //Enable / Disable buttons while loading is active
            GetWizard().EnableButton(WizardButtons.Next, !bLoading);
        }

        /// <summary>
        /// Populates hostname combobox
        /// </summary>
        public void BindComboBoxHostnames()
        {
            m_logger.Trace("Enter");
            // Saved before Items.Clear so the same host can be selected again after the rebuild.
            // It is null when the user typed a host instead of picking one.
            string strTemp = (string)comboBoxHostname.SelectedItem;

            // Rebuilds the list from scratch each call, so repeated calls do not accumulate
            // entries.
            comboBoxHostname.Items.Clear();
            // The tick callback may have left the "Loading..." animation text in the box, so it is
            // cleared rather than kept as a host name.
            if (comboBoxHostname.Text.StartsWith("Loading"))
            {
                comboBoxHostname.Text = string.Empty;
            }

            IList<string> localInstances;
            // With Windows auth, only servers whose name starts with this machine's name are
            // offered.
            if (Authentication == (int)Privitix.Diagnostics.eMSSQLServerAuth.eWindowsAuth)
            {
                foreach (Privitix.Diagnostics.DatabaseInfo.MsSqlVersionInfo mi in m_servers)
                {
                    // Entry format is "Server\Instance", or just "Server" when the instance name
                    // is empty. For example, "HOST" with instance "SQLEXPRESS" gives
                    // "HOST\SQLEXPRESS".
                    string strItem = mi.ServerName + (!string.IsNullOrEmpty(mi.InstanceName) ? "\\" + mi.InstanceName : string.Empty);
                    // This is a case-insensitive prefix test against the machine name. For
                    // example, on machine "HOST" both "HOST" and "HOST\SQLEXPRESS" pass.
                    if (strItem.StartsWith(System.Environment.MachineName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        comboBoxHostname.Items.Add(strItem);
                    }
                }
            }
            else //SQL Server auth. mode can connect on any machine
            {
                // Under SQL Server auth, every scanned server is listed without filtering.
                foreach (Privitix.Diagnostics.DatabaseInfo.MsSqlVersionInfo mi in m_servers)
                {
                    string strItem = mi.ServerName + (!string.IsNullOrEmpty(mi.InstanceName) ? "\\" + mi.InstanceName : string.Empty);
                    comboBoxHostname.Items.Add(strItem);
                }
            }

            // Local instances are merged in under both auth modes, so they appear even if the scan
            // missed them.
            localInstances = new List<string>();
            foreach (string strItem in Privitix.Diagnostics.DatabaseInfo.GetLocalMSSQLInstances())
            {
                bool bAdd = false;
                // bAdd is true when the instance is already listed, case-insensitively. Only
                // unlisted local instances are appended, so no host appears twice.
                foreach (string strOldItem in comboBoxHostname.Items)
                {
                    if (strOldItem.Equals(strItem, StringComparison.InvariantCultureIgnoreCase))
                    {
                        bAdd = true;// Do not add to union
                        break;
                    }
                }
                if (!bAdd)
                {
                    //Add to union
                    localInstances.Add(strItem);
                }
            }

            // The new entries are kept in a separate list until the check loop ends. Local
            // instances are compared only with the entries already in the box, not with one
            // another.
            foreach (string strItem in localInstances)
            {
                comboBoxHostname.Items.Add(strItem);
            }

            /// autoselect instance MSSQLSERVER or <hostname>
            string strItemFavorite = null;

            if (strTemp == null)
            {
                // With no earlier selection, pick the last item starting with the machine name.
                // The list is sorted, so for "HOST" and "HOST\SQLEXPRESS" the named instance
                // "HOST\SQLEXPRESS" wins because it sorts later.
                for (int it = comboBoxHostname.Items.Count - 1; it >= 0; --it)
                {
                    string item = (string)comboBoxHostname.Items[it];
                    if (item.StartsWith(System.Environment.MachineName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strItemFavorite = item;
                        break;
                    }
                }
            }
            else
            {
                // Restore the earlier host only if it is still in the rebuilt list. After
                // switching to Windows auth, a remote host drops out and nothing is selected.
                foreach (string item in comboBoxHostname.Items)
                {
                    if (item.Equals(strTemp, StringComparison.InvariantCultureIgnoreCase))
                    {
                        strItemFavorite = item;
                        break;
                    }
                }
            }

            if (strItemFavorite != null)
            {
                // Changing the selection changes the box text. Once the completion callback has
                // attached its TextChanged handler, that empties the database list and restores
                // the default name.
                comboBoxHostname.SelectedItem = strItemFavorite;
            }

            m_logger.Trace("Exit");
        }

        // ------ INTERFACE

        public override string Username
        {
            get
            {
                // Returns the box text as typed. It is empty under Windows auth, because both
                // switch paths clear it.
                return textBoxDbUser.Text;
            }
        }

        public override string Password
        {
            get
            {
                return textBoxDbPass.Text;
            }
        }

        public override string Hostname
        {
            get
            {
                // Reads Text rather than SelectedItem, so a host typed by hand that is not in the
                // list is returned too.
                return comboBoxHostname.Text;
            }
        }

        public override int Port
        {
            get
            {
                m_logger.Warn("MS SQL setup wizard doesn't expose Port setting => -1 (default 1433)");
                // The port cannot be set on this page, so -1 is returned.
                return -1;
            }
        }

        public override string OdbcDriver
        {
            get
            {
                m_logger.Warn("MS SQL setup wizard step doesn't use ODBC => null");
                // The dropdown handler passes this null along to GetMSSQLDatabases together with
                // the other settings.
                return null;
            }
        }

        public override string Database
        {
            get
            {
                // Returns Text rather than the selected item, so a new name typed in DropDown
                // style is returned as is.
                return comboBoxDatabases.Text;
            }
            set
            {
                this.comboBoxDatabases.Text = value;
            }
        }

        public override string DSNName
        {
            get
            {
                m_logger.Warn("MS SQL Doesn't support DSN => NOP");
                return null;
            }
            set { m_logger.Warn("MS SQL Doesn't support DSN => NOP"); }
        }

        public override int Authentication
        {
            get
            {
                // The Windows button is checked first. If both buttons were checked, Windows auth
                // would be reported.
                if (this.radioButtonAuthWindows.Checked)
                {
                    return (int)Privitix.Diagnostics.eMSSQLServerAuth.eWindowsAuth;
                }
                else if (this.radioButtonAuthSqlServer.Checked)
                {
                    return (int)Privitix.Diagnostics.eMSSQLServerAuth.eSQLServerAuth;
                }
                // Returns 0 when neither button is checked. The setter ignores any value other
                // than the two known modes.
                return 0;
            }
            set
            {
                // Changing the Windows button's state fires its CheckedChanged handler, which
                // clears the credentials and rebinds the host list. If the value already matches,
                // the handler does not run.
                if (value == (int)Privitix.Diagnostics.eMSSQLServerAuth.eWindowsAuth)
                {
                    this.radioButtonAuthWindows.Checked = true;
                    this.radioButtonAuthSqlServer.Checked = false;

                }
                else if (value == (int)Privitix.Diagnostics.eMSSQLServerAuth.eSQLServerAuth)
                {
                    this.radioButtonAuthWindows.Checked = false;
                    this.radioButtonAuthSqlServer.Checked = true;
                }
            }
        }

        /// <summary>
        /// The name rules are not applied here; the check is passed to DatabaseSetupStep.
        /// </summary>
        public override bool ValidateDatabaseName(String strDbName)
        {
            return DatabaseSetupStep.ValidateMSSQLDatabaseName(strDbName);
        }
        // ------| INTERFACE/

        private void BindComboBoxDatabases(IList<string> databases)
        {
            // Replacing the DataSource discards the previous entries. An empty list, as passed by
            // the host TextChanged handler, leaves the box with no entries before the default name
            // is filled in.
            this.comboBoxDatabases.DataSource = databases;

            string strDefaultItem = null;
            // Selects an existing database matching the default name in any letter case. If none
            // exists, the default name is typed in instead.
            foreach (string item in databases)
            {
                // For example, a server that has "WELMERELSERVER" gets that entry selected with
                // the server's own casing, instead of the default text being typed in.
                if (item.Equals("welmerelserver", StringComparison.InvariantCultureIgnoreCase))
                {
                    strDefaultItem = item;
                    break;
                }
            }

            if (strDefaultItem != null)
            {
                this.comboBoxDatabases.SelectedItem = strDefaultItem;
            }
            else
            {
                // There is no match, so the default name goes into the text and is offered as a
                // new database.
                this.comboBoxDatabases.Text = "WelmeRelServer";
            }
        }

        /// <summary>
        /// Hide unused UI component in default mode
        /// </summary>
        /// <param name="bUseAdvancedMode"></param>
        private void SetAdvancedMode(bool bUseAdvancedMode)
        {
            // Advanced mode only unlocks the choice of authentication; the current mode is kept.
            if (bUseAdvancedMode)
            {

                // Under Windows auth, the credential fields stay disabled and empty even in
                // advanced mode.
                if (this.Authentication == (int)Privitix.Diagnostics.eMSSQLServerAuth.eWindowsAuth)
                {
                    textBoxDbUser.Enabled = false;
                    textBoxDbUser.Text = string.Empty;
                    textBoxDbPass.Enabled = false;
                    textBoxDbPass.Text = string.Empty;
                }
                else
                {
                    // Re-entering advanced mode with SQL Server auth keeps the user and password
                    // already entered.
                    textBoxDbUser.Enabled = true;
                    textBoxDbPass.Enabled = true;
                }

                /// advanced
                groupBoxAuth.Enabled = true;
                /// advanced END
            }
            else
            {
                // Basic mode always forces Windows auth. If the button was unchecked, this fires
                // its CheckedChanged handler, which also rebinds the host list from m_servers.
                radioButtonAuthWindows.Checked = true;
                radioButtonAuthSqlServer.Checked = false;

                groupBoxAuth.Enabled = false;
                textBoxDbUser.Enabled = false;
                textBoxDbUser.Text = string.Empty;
                textBoxDbPass.Enabled = false;
                textBoxDbPass.Text = string.Empty;

                // Resets the database name to the default on every entry into basic mode. This
                // includes each page activation.
                comboBoxDatabases.Text = "WelmeRelServer";
            }

            // Matches the style to the final auth mode. Only Windows auth leaves the box editable
            // for typing a new database name.
            comboBoxDatabases.DropDownStyle = Authentication == (int)Privitix.Diagnostics.eMSSQLServerAuth.eWindowsAuth ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
        }

        protected override void Dispose(bool disposing)
        {
            // components is only disposed when it was created and only on an explicit Dispose.
            // Disposal of the child controls is left to base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.radioButtonAuthSqlServer = new System.Windows.Forms.RadioButton();
            this.radioButtonAuthWindows = new System.Windows.Forms.RadioButton();
            this.groupBoxDSN = new System.Windows.Forms.GroupBox();
            this.comboBoxHostname = new System.Windows.Forms.ComboBox();
            this.labeldbexpl = new System.Windows.Forms.Label();
            this.labelDbUser = new System.Windows.Forms.Label();
            this.textBoxDbUser = new System.Windows.Forms.TextBox();
            this.textBoxDbPass = new System.Windows.Forms.TextBox();
            this.labelDbPass = new System.Windows.Forms.Label();
            this.comboBoxDatabases = new System.Windows.Forms.ComboBox();
            this.labelDatabase = new System.Windows.Forms.Label();
            this.labelHostname = new System.Windows.Forms.Label();
            this.checkBoxAdvancedMode = new System.Windows.Forms.CheckBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.panelContent = new System.Windows.Forms.Panel();
            this.groupBoxAuth = new System.Windows.Forms.GroupBox();
            this.groupBoxDSN.SuspendLayout();
            this.panelContent.SuspendLayout();
            this.groupBoxAuth.SuspendLayout();
            this.SuspendLayout();
            // 
            // radioButtonAuthSqlServer
            // 
            this.radioButtonAuthSqlServer.AutoSize = true;
            this.radioButtonAuthSqlServer.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonAuthSqlServer.Location = new System.Drawing.Point(83, 19);
            this.radioButtonAuthSqlServer.Name = "radioButtonAuthSqlServer";
            this.radioButtonAuthSqlServer.Size = new System.Drawing.Size(82, 18);
            this.radioButtonAuthSqlServer.TabIndex = 9;
            this.radioButtonAuthSqlServer.Text = "SQL Server";
            this.radioButtonAuthSqlServer.UseVisualStyleBackColor = true;
            // 
            // radioButtonAuthWindows
            // 
            this.radioButtonAuthWindows.AutoSize = true;
            this.radioButtonAuthWindows.Checked = true;
            this.radioButtonAuthWindows.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.radioButtonAuthWindows.Location = new System.Drawing.Point(6, 19);
            this.radioButtonAuthWindows.Name = "radioButtonAuthWindows";
            this.radioButtonAuthWindows.Size = new System.Drawing.Size(71, 18);
            this.radioButtonAuthWindows.TabIndex = 8;
            this.radioButtonAuthWindows.TabStop = true;
            this.radioButtonAuthWindows.Text = "Windows";
            this.radioButtonAuthWindows.UseVisualStyleBackColor = true;
            // 
            // groupBoxDSN
            // 
            this.groupBoxDSN.Controls.Add(this.comboBoxHostname);
            this.groupBoxDSN.Controls.Add(this.labeldbexpl);
            this.groupBoxDSN.Controls.Add(this.labelDbUser);
            this.groupBoxDSN.Controls.Add(this.textBoxDbUser);
            this.groupBoxDSN.Controls.Add(this.textBoxDbPass);
            this.groupBoxDSN.Controls.Add(this.labelDbPass);
            this.groupBoxDSN.Controls.Add(this.comboBoxDatabases);
            this.groupBoxDSN.Controls.Add(this.labelDatabase);
            this.groupBoxDSN.Controls.Add(this.labelHostname);
            this.groupBoxDSN.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxDSN.ForeColor = System.Drawing.Color.Black;
            this.groupBoxDSN.Location = new System.Drawing.Point(6, 55);
            this.groupBoxDSN.Name = "groupBoxDSN";
            this.groupBoxDSN.Size = new System.Drawing.Size(410, 184);
            this.groupBoxDSN.TabIndex = 10;
            this.groupBoxDSN.TabStop = false;
            this.groupBoxDSN.Text = "Database Settings";
            // 
            // comboBoxHostname
            // 
            this.comboBoxHostname.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxHostname.FormattingEnabled = true;
            this.comboBoxHostname.Location = new System.Drawing.Point(6, 35);
            this.comboBoxHostname.Name = "comboBoxHostname";
            this.comboBoxHostname.Size = new System.Drawing.Size(326, 22);
            this.comboBoxHostname.Sorted = true;
            this.comboBoxHostname.TabIndex = 3;
            // 
            // labeldbexpl
            // 
            this.labeldbexpl.AutoSize = true;
            this.labeldbexpl.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labeldbexpl.Location = new System.Drawing.Point(3, 146);
            this.labeldbexpl.Name = "labeldbexpl";
            this.labeldbexpl.Size = new System.Drawing.Size(351, 28);
            this.labeldbexpl.TabIndex = 0;
            this.labeldbexpl.Text = "Choose existing database or create new by typing desired name in the \r\ndropdown" +
                " above. (Only Windows auth. can create a database)";
            // 
            // labelDbUser
            // 
            this.labelDbUser.AutoSize = true;
            this.labelDbUser.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDbUser.Location = new System.Drawing.Point(3, 59);
            this.labelDbUser.Name = "labelDbUser";
            this.labelDbUser.Size = new System.Drawing.Size(79, 14);
            this.labelDbUser.TabIndex = 0;
            this.labelDbUser.Text = "Database User";
            // 
            // textBoxDbUser
            // 
            this.textBoxDbUser.Font = new System.Drawing.Font("Arial", 8.25F);
            this.textBoxDbUser.Location = new System.Drawing.Point(6, 76);
            this.textBoxDbUser.Name = "textBoxDbUser";
            this.textBoxDbUser.Size = new System.Drawing.Size(164, 20);
            this.textBoxDbUser.TabIndex = 7;
            this.textBoxDbUser.Text = "root";
            // 
            // textBoxDbPass
            // 
            this.textBoxDbPass.Font = new System.Drawing.Font("Arial", 8.25F);
            this.textBoxDbPass.Location = new System.Drawing.Point(182, 76);
            this.textBoxDbPass.Name = "textBoxDbPass";
            this.textBoxDbPass.Size = new System.Drawing.Size(150, 20);
            this.textBoxDbPass.TabIndex = 8;
            this.textBoxDbPass.UseSystemPasswordChar = true;
            // 
            // labelDbPass
            // 
            this.labelDbPass.AutoSize = true;
            this.labelDbPass.Font = new System.Drawing.Font("Arial", 8.25F);
            this.labelDbPass.Location = new System.Drawing.Point(179, 59);
            this.labelDbPass.Name = "labelDbPass";
            this.labelDbPass.Size = new System.Drawing.Size(106, 14);
            this.labelDbPass.TabIndex = 0;
            this.labelDbPass.Text = "Database Password";
            // 
            // comboBoxDatabases
            // 
            this.comboBoxDatabases.Font = new System.Drawing.Font("Arial", 8.25F);
            this.comboBoxDatabases.FormattingEnabled = true;
            this.comboBoxDatabases.Location = new System.Drawing.Point(6, 116);
            this.comboBoxDatabases.Name = "comboBoxDatabases";
            this.comboBoxDatabases.Size = new System.Drawing.Size(164, 22);
            this.comboBoxDatabases.TabIndex = 9;
            this.comboBoxDatabases.Text = "WelmeRelServer";
            // 
            // labelDatabase
            // 
            this.labelDatabase.AutoSize = true;
            this.labelDatabase.Font = new System.Drawing.Font("Arial", 8.25F);
            this.labelDatabase.Location = new System.Drawing.Point(6, 99);
            this.labelDatabase.Name = "labelDatabase";
            this.labelDatabase.Size = new System.Drawing.Size(53, 14);
            this.labelDatabase.TabIndex = 0;
            this.labelDatabase.Text = "Database";
            // 
            // labelHostname
            // 
            this.labelHostname.AutoSize = true;
            this.labelHostname.Font = new System.Drawing.Font("Arial", 8.25F);
            this.labelHostname.Location = new System.Drawing.Point(3, 16);
            this.labelHostname.Name = "labelHostname";
            this.labelHostname.Size = new System.Drawing.Size(89, 14);
            this.labelHostname.TabIndex = 0;
            this.labelHostname.Text = "Database Server";
            // 
            // checkBoxAdvancedMode
            // 
            this.checkBoxAdvancedMode.AutoSize = true;
            this.checkBoxAdvancedMode.Location = new System.Drawing.Point(6, 245);
            this.checkBoxAdvancedMode.Name = "checkBoxAdvancedMode";
            this.checkBoxAdvancedMode.Size = new System.Drawing.Size(104, 17);
            this.checkBoxAdvancedMode.TabIndex = 10;
            this.checkBoxAdvancedMode.Text = "Advanced mode";
            this.checkBoxAdvancedMode.UseVisualStyleBackColor = true;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(68)))), ((int)(((byte)(111)))), ((int)(((byte)(147)))));
            this.labelTitle.Location = new System.Drawing.Point(48, 8);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(247, 19);
            this.labelTitle.TabIndex = 11;
            this.labelTitle.Text = "Setup MS SQL Server database";
            // 
            // panelContent
            // 
            this.panelContent.Controls.Add(this.groupBoxAuth);
            this.panelContent.Controls.Add(this.checkBoxAdvancedMode);
            this.panelContent.Controls.Add(this.groupBoxDSN);
            this.panelContent.Location = new System.Drawing.Point(52, 26);
            this.panelContent.Name = "panelContent";
            this.panelContent.Size = new System.Drawing.Size(432, 387);
            this.panelContent.TabIndex = 12;
            // 
            // groupBoxAuth
            // 
            this.groupBoxAuth.Controls.Add(this.radioButtonAuthWindows);
            this.groupBoxAuth.Controls.Add(this.radioButtonAuthSqlServer);
            this.groupBoxAuth.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxAuth.Location = new System.Drawing.Point(6, 4);
            this.groupBoxAuth.Name = "groupBoxAuth";
            this.groupBoxAuth.Size = new System.Drawing.Size(170, 45);
            this.groupBoxAuth.TabIndex = 11;
            this.groupBoxAuth.TabStop = false;
            this.groupBoxAuth.Text = "Authentication";
            // 
            // MSSQLDatabaseSetupPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.panelContent);
            this.Controls.Add(this.labelTitle);
            this.Name = "MSSQLDatabaseSetupPage";
            this.Size = new System.Drawing.Size(501, 416);
            this.groupBoxDSN.ResumeLayout(false);
            this.groupBoxDSN.PerformLayout();
            this.panelContent.ResumeLayout(false);
            this.panelContent.PerformLayout();
            this.groupBoxAuth.ResumeLayout(false);
            this.groupBoxAuth.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
