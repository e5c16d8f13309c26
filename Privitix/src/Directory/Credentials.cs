using System;
using System.Security.Cryptography;
using NLog;

namespace Privitix.Directory
{
	using System.Text;
	using DAO;

    /// <summary>
    /// Holds the username and the salted password hash of
    /// a <see cref="Privitix.Directory.User"/>.
    /// </summary>
    public class Credentials
	{
		UserDAOSQL m_userDao=null;
		string m_strUsername=null;
		string m_strPasswordHash=null;
		string m_strPasswordSalt=null;
		/// <summary>
		/// Both hash and salt are 20 bytes. Base64 turns 20 bytes into 28 characters (7 groups of
		/// 4), which is the length of the stored strings.
		/// </summary>
		readonly int HASH_BYTES=20;
		readonly int SALT_BYTES=20;

		#region Public Methods

		/// <summary>
		/// Construct a Credentials object that can be used to verify and update passwords
        /// with the database.
		/// </summary>
		/// <param name="strUsername"></param>
        /// <param name="strPassword">Password in clear-text form.</param>
		public Credentials(string strUsername,string strPassword)
		{
			m_strUsername=strUsername;
            // A null password leaves hash and salt null, so CheckPassword returns false until
            // SetPassword is called with a value.
            SetPassword(strPassword);
		}

		/// <summary>
		/// Initialize the Credentials object with UserDAOSQL, to be used when updating password/salt in the database.
		/// </summary>
		/// <param name="userDao"></param>
        public Credentials(UserDAOSQL userDao)
        {
            this.m_userDao = userDao;
        }

		/// <summary>
		/// Get/set the username
		/// </summary>
		/// <exception cref="InvalidUsernameException">When the username does not
		/// contain a valid username.</exception>
		public string Username
		{
			get
			{
                // When a DAO was supplied, every read and write goes to the DAO and the local
                // fields are never touched.
                return m_userDao != null ? m_userDao.Username : m_strUsername;
			}
			set
			{
				// Validation runs only for DAO-backed objects; the local field takes the value as
				// given.
				if (m_userDao == null)
				{
					m_strUsername=value;
				}
				else 
				{
					if (User.IsValidUsername(value))
					{
						m_userDao.Username = value;
					}
					else
						throw new InvalidUsernameException("Username must be 3 to 15 charachters long, and only contain a-z, 0-9, _,. and @");
				}
			}
		}

        /// <summary>
        /// Warning: We do not allow to fetch a user's password, since we do not store the users password in clear-text.
        /// </summary>
		[Obsolete("The passwords has been migrated to not be stored in clear-text format, since it is not possible to get user's password")]
		public string Password
		{
			get
			{
				return null;
			}
		}

		public string PasswordHash
		{
			get { return m_userDao != null ? m_userDao.PasswordHash : m_strPasswordHash; }
		}

		public string PasswordSalt
		{
            get { return m_userDao != null ? m_userDao.PasswordSalt : m_strPasswordSalt; }
		}

        /// <summary>
        /// Every call draws a new random salt, so the same password hashes differently each time.
        /// Hash and salt must always be stored together.
        /// </summary>
        public void SetPassword(string strPassword)
        {
            if (strPassword != null)
            {
                var salt = new byte[SALT_BYTES];
                var rng = new RNGCryptoServiceProvider();
                rng.GetBytes(salt);
                string strPasswordBase64 = m_CreateHash(strPassword, salt);

                if (m_userDao != null)
                {
                    m_userDao.PasswordHash = strPasswordBase64;
                    m_userDao.PasswordSalt = Convert.ToBase64String(salt);
                }
                else
                {
                    m_strPasswordHash = strPasswordBase64;
                    m_strPasswordSalt = Convert.ToBase64String(salt);
                }
            }
        }

	    /// <summary>
	    /// Save hash and salt.
	    /// </summary>
	    /// <param name="strHash"></param>
	    /// <param name="strSalt"></param>
	    /// <remarks>Should be called when migrated to use PBKDF2</remarks>
	    public void Set(string strHash, string strSalt)
	    {
            // Requires the UserDAOSQL constructor, since it writes straight to the DAO. Values are
            // stored as given, without hashing.
            m_userDao.PasswordHash = strHash;
            m_userDao.PasswordSalt = strSalt;
        }

	    public bool CheckPassword(string strPassword)
        {
            // A null or empty stored hash, stored salt or candidate password always fails. A salt
            // that is not valid base64 makes FromBase64String throw.
            if(( !String.IsNullOrEmpty(PasswordHash) &&
                !String.IsNullOrEmpty(PasswordSalt)) &&
                !String.IsNullOrEmpty(strPassword))
            {
                string strCompHash = m_CreateHash( strPassword, Convert.FromBase64String(PasswordSalt));

                if( strCompHash == PasswordHash )
                {
                    return true;
                }
            }
            return false;
        }

		#endregion

		#region Private functions
        private string m_CreateHash(string strPassword, byte[] salt)
        {
            // PBKDF2 with 128 iterations. Changing the iteration count or HASH_BYTES makes every
            // stored hash fail CheckPassword, because verification recomputes with these same
            // values.
            var pbkdf2 = new Rfc2898DeriveBytes(strPassword, salt, 128);   
            return Convert.ToBase64String(pbkdf2.GetBytes(HASH_BYTES));
        }
		#endregion
	}
}
