/*
 * Loads and edits one gate_command row through TypeInstanceDAOSQL. LoadByName and LoadByID fill
 * the row and throw NotFoundException when nothing matches. The properties then read and write
 * that row's columns through the base Get and Set helpers. The MSSQL and MySQL subclasses shown
 * here add only constructors.
 */
using Privitix;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Command.DAO
{
	public abstract class GateCmdDAOSQL : TypeInstanceDAOSQL
	{
		const string m_strTableName = "gate_command";

		public GateCmdDAOSQL() : base()
        {
            AddTable(m_strTableName);
        }

        #region Methods

		/// <summary>
		/// Uses the default "WelmeRel" namespace.
		/// </summary>
		public void LoadByName(string strName)
		{
			LoadByName("WelmeRel", strName);
		}
		
		/// <summary>
		/// A null namespace falls back to "WelmeRel". Both values are escaped before being placed
		/// in the quoted SQL literals.
		/// </summary>
		public void LoadByName(string strNamespace, string strName)
		{
			if (strNamespace == null)
			{
				strNamespace = "WelmeRel";
			}

			string strSQL = string.Format("SELECT * FROM gate_command WHERE name = '{0}' AND namespace = '{1}'", 
											EscapeString(strName),
											EscapeString(strNamespace));
					
			Fill(strSQL);
			// IsBaseEmpty after Fill is the signal that no row matched the name and namespace.
			if (IsBaseEmpty)
			{
				throw new NotFoundException(strName + " GateCmd not found");
			}

		}

		public override void LoadByID(int iID)
		{
			// The ID is an int, so it is concatenated without escaping. Unlike LoadByName, this
			// fill names the table explicitly.
			string strSQL = "SELECT * FROM gate_command WHERE gate_command_id = " + iID;
			Fill(strSQL, m_strTableName);
			
			if (IsBaseEmpty)
			{
				throw new NotFoundException(iID + " GateCmd not found");
			}
		}

        #endregion

        #region Properties

		public string Name
		{
			get
			{
                return GetString("name");
			}
			set
			{
                SetString("name", value);
			}
        }

        public string Namespace
        {
            get
            {
                return GetString("namespace");
            }
            set
            {
                SetString("namespace", value);
            }
        }
		
		public string Description
		{
			get
			{
                return GetString("description");
			}
		
			set
			{
                SetString("description", value);
			}
		}
		
		/// <summary>
		/// GateCmdReaderDAOSQL lists only rows with enabled = 1.
		/// </summary>
		public bool Enabled
		{
			get
			{
                return GetBool("enabled");
			}

			set
			{
				SetBool("enabled", value);
			}
        }

        /// <summary>
        /// Every GateCmdBagReaderDAO query returns only rows with outgoing = 1.
        /// </summary>
        public bool Outgoing
        {
            get
            {
                return GetBool("outgoing");
            }

            set
            {
                SetBool("outgoing", value);
            }
        }

        /// <summary>
        /// GateCmdBagReaderDAO.GetByDevice can drop rows with special = 1 and keep those where
        /// special is 0 or NULL.
        /// </summary>
        public bool Special
        {
            get
            {
                return GetBool("special");
            }

            set
            {
                SetBool("special", value);
            }
        }

        public bool IsFailureNotificationEnabled {
            get {
                return GetBool("failure_notification_enabled");
            }
            set {
                SetBool("failure_notification_enabled", value);
            }
        }
        #endregion

    } // End of class.
} // End of namespace.
