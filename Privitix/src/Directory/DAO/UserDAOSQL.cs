using System;
using System.Data;
using System.Linq;

using Privitix.DAO;
using Privitix.License;

namespace Privitix.Directory.DAO
{
	/// <summary>
	/// This is a single user row. Changing Username or DriverID marks that value dirty, and Update
	/// then rejects a duplicate before saving.
	/// </summary>
	public class UserDAOSQL : DAOItem
	{

        private const string m_strTableName = "users";
        private bool m_bIsUsernameDirty = false;
        private bool m_bIsDriverIDDirty = false;

        /// <summary>
        /// This is created lazily and not under a lock, so two threads can each make an instance on
        /// first use.
        /// </summary>
        static private LicenseManager m_license = null;
        public static LicenseManager LicenseManager
        {
            get
            {
                if (m_license == null)
                {
                    m_license = new LicenseManager();
                }
                return m_license;
            }
        }

		/// <summary>
		/// Constructor
		/// </summary>
        public UserDAOSQL() : base(m_strTableName, true) { }
        public UserDAOSQL(Privitix.DAO.DAOBase.PoolingMode mode) : base(m_strTableName, mode) { }
				
		/// <summary>
		/// Load user by ID
		/// </summary>
		/// <param name="iUserID"></param>
		public override void LoadByID(int iUserID)
		{
			string strSQL = "SELECT * FROM " + m_strTableName + " WHERE user_id = " + iUserID;
			
			Fill(strSQL);
			// A missing user is reported by throwing UserNotFoundException;
			// LoadByUsernameNoException is the form that does not throw.
			if (IsBaseEmpty)
			{
				throw new UserNotFoundException("The user was not found. UserID=" + iUserID);
			}
		}

        /// <summary>
        /// Load user by username without exceptions when user is not found
        /// </summary>
        /// <param name="strUsername"></param>
        internal virtual void LoadByUsernameNoException(string strUsername)
        {
            string strSQL = "SELECT * FROM " + m_strTableName + " WHERE username = '" + EscapeString(strUsername) + "'";
            Fill(strSQL);
        }

		/// <summary>
		/// Load user by email
		/// </summary>
		/// <param name="strEmail"></param>
		public virtual void LoadByEmail(string strEmail)
		{
			string strSQL = "SELECT * FROM " + m_strTableName + " WHERE email = '" + EscapeString(strEmail) + "'";
			
			Fill(strSQL);
            if (IsBaseEmpty)
            {
                throw new UserNotFoundException("The user was not found. Email=" + strEmail);
            }
		}

		/// <summary>
		/// Load user by surname
		/// </summary>
		/// <param name="strSurname"></param>
		public virtual void LoadBySurname(string strSurname)
		{
			string strSQL = "SELECT * FROM " + m_strTableName + " WHERE surname = '" + EscapeString(strSurname) + "'";
			
			Fill(strSQL);
            if (IsBaseEmpty)
            {
                throw new UserNotFoundException("The user was not found. Surname=" + strSurname);
            }
		}

        /// <summary>
        /// Load user by name
        /// </summary>
        /// <param name="strName"></param>
        public virtual void LoadByName(string strName)
        {
            string strSQL = "SELECT * FROM " + m_strTableName + " WHERE name = '" + EscapeString(strName) + "'";

            Fill(strSQL);
            if (IsBaseEmpty)
            {
                throw new UserNotFoundException("The user was not found. Name=" + strName);
            }
        }
		
		/// <summary>
		/// Load user by username
		/// </summary>
		/// <param name="username"></param>
		public virtual void LoadByUsername(string username)
		{
            LoadByUsernameNoException(username);
			if (IsBaseEmpty)
			{
				throw new UserNotFoundException(String.Format("The username '{0}' was not found.", username));
			}
		}

        /// <summary>
        /// Load user by username and password
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        public virtual void LoadByUsernameAndPassword(string username, string password)
        {
            // The login name is matched against either username or email. If several rows match,
            // the first loaded row is the one whose password is checked.
            string strSQL = "SELECT * FROM " + m_strTableName + " WHERE username = '" + DAOBase.EscapeString(username) + "' OR email = '" + DAOBase.EscapeString(username) + "'";

            Fill(strSQL);
            if (IsBaseEmpty)
            {
                throw new UserNotFoundException("The user was not found.");
            }

            Credentials credential = new Credentials(this);
            if (!credential.CheckPassword(password))
            {
                // The loaded row is cleared before throwing, so a failed login leaves no user data
                // behind. A wrong password gives the same message as an unknown user.
                Reset();
                throw new UserNotFoundException("The user was not found.");
            }
        }

        public virtual void LoadByUsernameAndPasswordHash(string username, string passwordHash)
        {
            string sql = "SELECT * FROM " + m_strTableName + " WHERE username = '" + DAOBase.EscapeString(username) + "' OR email = '" + DAOBase.EscapeString(username) + "'";

            Fill(sql);
            if (IsBaseEmpty)
            {
                throw new UserNotFoundException("The user was not found.");
            }

            Credentials credential = new Credentials(this);
            // The stored hash is compared with the given one as an exact, case-sensitive string.
            if (credential.PasswordHash != passwordHash)
            {
                Reset();
                throw new UserNotFoundException("The user was not found.");
            }
        }

		/// <summary>
		///  Load user by DriverId
		/// </summary>
		/// <param name="strDriverID"></param>
		public virtual void LoadByDriverID(string strDriverID)
		{
            LoadByDriverID(strDriverID, 0);
        }

        /// <summary>
        /// Tries to load user by DriverId. If no user is found base will be empty.
        /// </summary>
        /// <param name="strDriverID"></param>
        public virtual void TryLoadByDriverID(string strDriverID)
        {
            try
            {
                LoadByDriverID(strDriverID);
            }
            catch (UserNotFoundException) { }
        }

        /// <summary>
        /// Load user by DriverId.
        /// Note: this method loads only the first instance of user object.
        /// If multiple users are found with the same driver ID, 
        /// then one user will be chosen randomly.
        /// </summary>
        /// <param name="strDriverID"></param>
        public virtual void LoadByDriverID(string strDriverID, int iApplicationID)
        {
            // With iApplicationID of 0 or less, the group joins are left out and every user is
            // searched. When more than one row matches, which one becomes the current row is not
            // fixed.
            Fill("SELECT DISTINCT u.* FROM " + m_strTableName + " u " + (iApplicationID > 0 ? "JOIN user_groups ug ON ug.user_id = u.user_id " : "") + (iApplicationID > 0 ? "JOIN groups g ON g.group_id = ug.group_id " : "") + "WHERE u.driver_id = '" + DAOBase.EscapeString(strDriverID) + "'" + (iApplicationID > 0 ? " AND g.application_id = " + iApplicationID : ""));
            if (IsBaseEmpty)
            {
                throw new UserNotFoundException("A user with the Driver ID '" + strDriverID + "' was not found. (ApplicationID=" + iApplicationID + ")");
            }
        }

        /// <summary>
        /// This leaves the base empty when nothing matches and does not throw.
        /// </summary>
        public virtual void LoadByDefaultDriverID(int iDefaultDriverUserID)
        {
        	string sql = String.Format("SELECT * FROM {0} u WHERE u.default_driver_user_id = {1}", m_strTableName, iDefaultDriverUserID);
        	Fill(sql);
        }

		/// <summary>
		/// The Username property by which the system will look for the user.
		/// </summary>
        public virtual String Username
        {
            get { return GetString("username"); }
            set
            {
                // This is compared before writing, so setting the same value does not mark the
                // username dirty.
                if (this.Username != value)
                    m_bIsUsernameDirty = true;
                SetString("username", value);
            }
        }

        public virtual int OriginalApplicationID
        {
            get { return this.GetInteger("original_application_id"); }
            set { SetInteger("original_application_id", value); }
        }

		/// <summary>
		/// The Password of the User.
		/// </summary>
        [Obsolete("Do not use clear text format")]
        public virtual String Password
        {
            get { return this.GetString("password"); }
            set { SetString("password", value); }
        }
		
		/// <summary>
		/// The Hash of the Password (SHA512).
		/// </summary>
        public virtual String PasswordHash
        {
            get { return this.GetString("password_hash"); }
            set { SetString("password_hash", value); }
        }
		
		/// <summary>
		/// The Password Salt (Random Hash) for use with some hashing methods.
		/// </summary>
		public virtual String PasswordSalt
        {
            get { return this.GetString("password_salt"); }
            set { SetString("password_salt", value); }
        }
		
		/// <summary>
		/// The Surname of the User.
		/// </summary>
        public virtual String Surname
        {
            get { return this.GetString("surname"); }
            set { SetString("surname", value); }
        }
		
		/// <summary>
		/// The Email of the User.
		/// </summary>
        public virtual String Email
        {
            get { return this.GetString("email"); }
            set { SetString("email", value); }
        }
		
		/// <summary>
		/// The Name of the User.
		/// </summary>
        public virtual String Name
        {
            get { return this.GetString("name"); }
            set { SetString("name", value); }
        }
		
		/// <summary>
		/// The Description of the User.
		/// </summary>
        public virtual String Description
        {
            get { return this.GetString("description"); }
            set { SetString("description", value); }
        }
		
		/// <summary>
		/// The source address (IP) from where the user was created.
		/// </summary>
        public virtual String SourceAddress
        {
            get { return this.GetString("source_address"); }
            set { SetString("source_address", value); }
        }
		
		/// <summary>
		/// The Created date (stored in UTC, but presented as DateTime.)
		/// </summary>
        public virtual DateTime Created
        {
            get { return GetUtcDateTime("created"); }
            set { SetUtcDateTime("created", value); }
        }

        /// <summary>
        /// Returns wether the user is active or not.
        /// </summary>
        public virtual bool IsActivated
        {
            get { return GetBool("active"); }
            set { SetBool("active", value); }
        }

        /// <summary>
        /// The date the password was set.
        /// </summary>
        public virtual DateTime PasswordSetDate
        {
            get { return GetUtcDateTime("password_set_date"); }
            set { SetUtcDateTime("password_set_date", value); }
        }

        /// <summary>
        /// Id (account id) from an external vendor. Must be unique in its context (type).
        /// </summary>
        public virtual string DriverID
        {
            get { return GetString("driver_id"); }
            set
            {
                // An empty or null value is stored as null and never sets the dirty flag, so
                // clearing the driver id skips the duplicate check.
                string s = null;
                if (!string.IsNullOrEmpty(value))
                {
                    if (this.DriverID != value)
                    {
                        m_bIsDriverIDDirty = true;
                    }
                    s = value;
                }
                SetString("driver_id", s);
            }
        }

        /// <summary>
        /// The user template used to add this user. Might be null.
        /// </summary>
        public virtual int UserTemplateID
        {
            get { return GetInteger("user_template_id"); }
            set { SetInteger("user_template_id", value); }
        }

        /// <summary>
        /// Id of a User which template will be used while create creating this user.
        /// </summary>
        public virtual int DefaultDriverUserID
        {
            get { return GetInteger("default_driver_user_id"); }
            // SetIntegerNull is used on write, while the getter reads with GetInteger.
            set { SetIntegerNull("default_driver_user_id", value); }
        }

        /// <summary>
        /// Updates User to database
        /// </summary>
        public override void Update()
        {
        	// This check runs only when the username changed since loading. The lookup does not
        	// exclude this user's own row.
        	if (m_bIsUsernameDirty)
        	{
        		if (ExistsInDatabase())
        		{
	        		throw new UserAlreadyExistsException("A User with the same Username - " + this.Username + " - already exists in the database.",
	        		                                     UserAlreadyExistsException.PredefinedLangKeys.EX_USERALREADYEXIST);
        		}
        	}

            if (m_bIsDriverIDDirty)
            {
                // This lookup goes through LoadByDriverID without an application id, so it checks
                // every user.
                if (DriverIDExistsInDatabase())
                {
                    throw new UserAlreadyExistsException(string.Format("A user with the same Driver ID - {0} - already exist.", DriverID),
                                                         UserAlreadyExistsException.PredefinedLangKeys.EX_DRIVERIDALREADYEXIST);
                }
            }

            // For a new row, this writes 0 back when the value is already 0, so the column is set
            // explicitly rather than left unset.
            if (this.IsBaseNew)
                if (GetInteger("original_application_id") == 0)
                    SetInteger("original_application_id", 0);

            base.Update();
            // The flags are cleared only after a successful save, so if base.Update throws they
            // stay set and the check runs again on retry.
            m_bIsUsernameDirty = false;
            m_bIsDriverIDDirty = false;
        }

        /// <summary>
        /// The flags are cleared before base.OnLoaded, so values set while loading are not treated
        /// as user edits.
        /// </summary>
        protected override void OnLoaded(string strTableName)
        {
            m_bIsUsernameDirty = false;
            m_bIsDriverIDDirty = false;
            base.OnLoaded(strTableName);
        }

        private bool ExistsInDatabase()
        {
        	bool exists = true;
        	
        	UserDAOSQL dao = new UserDAOSQL();
        	dao.LoadByUsernameNoException(this.Username);
        	
        	if (dao.IsBaseEmpty)
        	{
        		exists = false;
        	}
        	
        	return exists;
        }

        private bool DriverIDExistsInDatabase()
        {
            bool exists = true;

            UserDAOSQL dao = new UserDAOSQL();
            dao.TryLoadByDriverID(this.DriverID);

            if (dao.IsBaseEmpty)
            {
                exists = false;
            }

            return exists;
        }

	}
}
