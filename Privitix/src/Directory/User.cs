using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.ObjectEvent;
using Privitix.Serialization;

namespace Privitix.Directory
{
  /// <summary>
  /// Every account-changing setter marks the user modified, and Update publishes an update event
  /// only when that flag is set.
  /// </summary>
  [XmlRoot("User", IsNullable = false)]
  [Serialize]
  public class User : BOItem, IPublisher
  {
    /// <summary>
    /// The reserved system account names start with '_', which ordinary usernames may not use, so
    /// they cannot clash with user-chosen names.
    /// </summary>
    public static string SYSTEM_USERNAME { get { return "_SYSTEM"; } }
    public static string SYSTEM_PWD { get { return "SYSTEM"; } }

    public static string SMSTEST_USERNAME { get { return "_SMSTEST"; } }
    public static string SMSTEST_PWD { get { return "SMSTEST"; } }

    public static string DEPLOYPACKAGEINSTALLER_USERNAME { get { return "_DEPLOYINST"; } }
    public static string DEPLOYPACKAGEINSTALLER_PWD { get { return "DEPLOYINST"; } }

    public static string CMD_USERNAME { get { return "_CMDUSER"; } }
    public static string CMD_PWD { get { return "CMDPWD"; } }

    public static string BATCHCMD_USERNAME { get { return "_BATCHCMDUSER"; } }
    public static string BATCHCMD_PWD { get { return "BATCHCMDPWD"; } }

    public static string EXTERNALUSER_USERNAME { get { return "_EXTERNALUSER"; } }
    public static string EXTERNALUSER_PWD { get { return "EXTERNALUSERPWD"; } }

    /// <summary>
    /// Any username starting with this prefix passes validation even though it begins with '_'; the
    /// comparison is culture-invariant and case-sensitive.
    /// </summary>
    public static string ANONYMOUS_PREFIX { get { return "_ANON"; } }
    /// <summary>
    /// Unlike the anonymous prefix, this prefix is matched ignoring case.
    /// </summary>
    public static string SCRIPTAPP_PREFIX { get { return "_SCRIPTAPP"; } }
    private UserDAOSQL _userDaoObject { get { return DaoBaseObject as UserDAOSQL; } }
    private Credentials _creCredentials = null;
    private bool _bIsModified = false;
    private Guid _guid = Guid.Empty;
    private string _strOriginalUsername = null;
    /// <summary>
    /// If set this for has higher priority than the IsDriver property in the DB
    /// </summary>
    private Boolean? _bIsDriverUser = null;

    /// <summary>
    /// A user created this way starts activated; the other constructors leave IsActivated to the
    /// DAO.
    /// </summary>
    public User()
    {
      DirDAOFactory daoFactory = DirDAOFactory.GetDAOFactory();
      this.SetDaoObject(daoFactory.GetUserDAO());
      this.IsActivated = true;
    }

    public User(UserDAOSQL userDAO) 
    {
      this.SetDaoObject(userDAO);
    }

    /// <summary>
    /// With bUseDB false no DAO is set, so any property that reads _userDaoObject will fail until
    /// one is attached.
    /// </summary>
    protected User(bool bUseDB) {
      if (bUseDB) 
      {
        DirDAOFactory daoFactory = DirDAOFactory.GetDAOFactory();
        this.SetDaoObject(daoFactory.GetUserDAO());
      }
    }

    public static bool IsValidEmail(string strEmailAddress)
    {
      bool bValid = false;

      if (strEmailAddress != null) {
        // The pattern is not anchored, so any string that only contains an address-like part is
        // accepted.
        bValid = Regex.IsMatch(strEmailAddress, @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*");
      }
      
      return bValid;
    }

    /// <summary>
    /// A valid name is 3 to 15 characters of letters, digits, '_', '.' or '@'. A name starting with
    /// '_' must also be a reserved system name or start with one of the two reserved prefixes.
    /// </summary>
    public static bool IsValidUsername(string strUsername)
    {
      bool bValid = true;

      if (strUsername == null)
      {
        bValid = false;
      }
      else if (strUsername.Length < 3 || strUsername.Length > 15)
      {
        bValid = false;
      } 
 
      //Usernames starting with _ are reserved for system stuff
      else if (strUsername[0] == '_' && strUsername != SYSTEM_USERNAME && 
            strUsername != SMSTEST_USERNAME && strUsername != CMD_USERNAME && 
            strUsername != DEPLOYPACKAGEINSTALLER_USERNAME && 
            strUsername != BATCHCMD_USERNAME && strUsername != EXTERNALUSER_USERNAME &&
            !strUsername.StartsWith(ANONYMOUS_PREFIX, StringComparison.InvariantCulture) &&
            !strUsername.StartsWith(SCRIPTAPP_PREFIX, StringComparison.OrdinalIgnoreCase))
      {
        bValid = false;
      } 
      else
      {
        int iPos = 0;
        while (iPos < strUsername.Length && bValid == true)
        {
          char charTest = strUsername[iPos];
          if (!_TestChar(charTest))
          {
            bValid = false;
            break;
          }
          iPos++;
        }
      }

      return bValid;
    }

    /// <summary>
    /// Replaces each disallowed character with '_' but does not check length. A name that ends up
    /// starting with '_' may still fail IsValidUsername.
    /// </summary>
    public static string WashUsername(string strUsername)
    {
      char[] charArr = strUsername.ToCharArray();
      string strDest = String.Empty;

      foreach (char test in charArr)
      {
        char addChar = test;
        if (!_TestChar(test))
        {
          addChar = '_';
        }
        strDest += addChar.ToString();
      }
      
      return strDest;
    }

    private static bool _TestChar(char charTest)
    {
      return charTest <= 'z' && charTest >= 'a' || // Small caps
             charTest <= 'Z' && charTest >= 'A' || // Large caps
             charTest <= '9' && charTest >= '0' || // Numbers
             charTest == '_' || // Underscore
             charTest == '.' || // Period
             charTest == '@'; // At-sign
    }

    public static bool IsValidPassword(string strPassword)
    {
      bool bValid = true;

      if (strPassword == null)
      {
        bValid = false;
      }
      else if (strPassword.Length < 3)
      {
        bValid = false;
      } 
      else
      {
        int iPos = 0;
        while (iPos < strPassword.Length && bValid == true)
        {
          char charTest = strPassword[iPos];

          if (charTest <= 'z' && charTest >= 'a') { // Small caps
          }
          else if (charTest <= 'Z' && charTest >= 'A') { // Large caps
          }
          else if (charTest <= '9' && charTest >= '0') { // Numbers
          }
          else {
            bValid = false;
          }
          iPos++;
        }
      }

      return bValid;
    }

    /// <summary>
    /// Appends a six-digit counter, cutting the base to 9 characters so the result fits in 15.
    /// Example: "driver" becomes "driver000000" if no match exists, or "driver000006" if the newest
    /// match ends in 000005.
    /// </summary>
    public static string CreateUniqueUsername(string strUsername)
    {
      // Don't exceed max length here
      if (strUsername.Length + 6 > 15)
      {
        strUsername = strUsername.Substring(0, 9);
      }

      UserDAOSQL daoObject = DirDAOFactory.GetDAOFactory().GetUserDAO();
      // The WHERE clause drops the last six characters of stored names and compares the rest with
      // the base. The counter is taken from the newest user_id, not the highest number.
      string strNumber = (string)daoObject.ExecuteScalar("SELECT SUBSTRING(username, " + (strUsername.Length + 1) + ", 6) FROM users WHERE REVERSE(SUBSTRING(REVERSE(username), 7, 64)) = '" + DAOBase.EscapeString(strUsername) + "' ORDER BY user_id DESC");
      // strUsername+000006 look for the highest, e.g. 000005.
      int iNewNumber = strNumber != null ? Int32.Parse(strNumber) + 1 : 0;
      strUsername += String.Format("{0:000000}", iNewNumber);
      return strUsername;
    }

    public static bool Exists(int iUserID)
    {
      UserDAOSQL daoObject = DirDAOFactory.GetDAOFactory().GetUserDAO();
      // A missing user gives a null scalar, which Convert.ToInt32 turns into 0, so the result is
      // false.
      int iID = Convert.ToInt32(daoObject.ExecuteScalar("SELECT 1 FROM users WHERE user_id = " + iUserID));
      return iID == 1;
    }

    [Serialize]
    public virtual string Username
    {
      get 
      {
        return Credentials.Username;
      }

      set 
      {
        // Only a real change marks the user modified; assigning the same name triggers no update
        // event.
        if (Credentials.Username != value)
        {
          _bIsModified = true;
        }
        Credentials.Username = value;
      }
    }

    /// <summary>
    /// This field is used to store which application the user originally belonged to.
    /// A user can change their NextGEN application if they get a new employer or similar
    /// causing them to change to a new application.  To prevent problems with tags and
    /// similar depending upon the user, we must store something that doesn't change.
    /// </summary>
    [Serialize]
    public virtual int OriginalApplicationID
    {
      get
      {
        return _userDaoObject.OriginalApplicationID;
      }
      set
      {
        if (_userDaoObject.OriginalApplicationID != value)
        {
          _bIsModified = true;
        }
        _userDaoObject.OriginalApplicationID = value;
      }
    }

    /// <summary>
    /// Calculates the original application from the oldest application the user belongs to.
    /// </summary>
    /// <returns>Returns the ID to use.  If the ID is not valid, 0 is returned.</returns>
    public virtual int ResolveOriginalApplicationID()
    {
      ApplicationReader reader = new ApplicationReader();

      List<ApplicationBag> lstApp = new List<ApplicationBag>(reader.GetApplicationsByUser(this.ID));
      if (lstApp.Count == 0)
        return 0;

      //iterate the values for the oldest one.
      lstApp.Sort(delegate(ApplicationBag left, ApplicationBag right) {
        return left.Created.CompareTo(right.Created);
      });

      return lstApp[0].ID;
    }

    /// <summary>
    /// Returns the <see cref="User.Username"/>  
    /// </summary>
    public string OriginalUsername
    {
      get
      {
        // Falls back to the current Username when no original name was stored. FreeUser stores the
        // name here before overwriting it.
        return string.IsNullOrEmpty(_strOriginalUsername) ? this.Username : _strOriginalUsername;
      }
      set
      {
        _strOriginalUsername = value;
      }
    }

    public virtual string Password
    {
      // Setting a password always marks the user modified, even if the value is unchanged, and
      // stamps the change time in UTC.
      set
      {
        _bIsModified = true;
        Credentials.SetPassword(value);
        PasswordSetDate = DateTime.UtcNow;
      }
    }

    public virtual bool IsActivated
    {
      // Changes to IsActivated do not set the modified flag by themselves.
      get { return _userDaoObject.IsActivated; }
      set
      {
        _userDaoObject.IsActivated = value;
      }
    }

    public virtual DateTime PasswordSetDate
    {
      get { return _userDaoObject.PasswordSetDate; }
      set
      {
        _userDaoObject.PasswordSetDate = value;
      }
    }    
   
    /// <summary>
    /// max 50 chars..
    /// </summary>
    [Serialize]
    public virtual string Name
    {
      get { return _userDaoObject.Name; }
      set 
      {
        if (_userDaoObject.Name != value) _bIsModified = true;
        _userDaoObject.Name = value;
      }
    }

    [Serialize]
    public virtual string Email
    {
      get { return _userDaoObject.Email; }
      set
      {
        if (_userDaoObject.Email != value) _bIsModified = true;
        _userDaoObject.Email = value;
      }
    }

    [Serialize]
    public virtual string Surname
    {
      get { return _userDaoObject.Surname; }
      set
      {
        if (_userDaoObject.Surname != value) _bIsModified = true;
        _userDaoObject.Surname = value;
      }
    }

    public new virtual Credentials Credentials
    {
      get
      {
        // Created lazily on first use and cached, so every caller shares one Credentials instance
        // over the same DAO.
        if (_creCredentials == null)
        {
          _creCredentials = new Credentials(_userDaoObject);
        }
        return _creCredentials;
      }
    }

    public virtual string Description
    {
      get { return _userDaoObject.Description; }
      set
      {
        if (_userDaoObject.Description != value) _bIsModified = true;
        _userDaoObject.Description = value;
      }
    }

    public virtual string SourceAddress
    {
      get { return _userDaoObject.SourceAddress; }
      set
      {
        if (_userDaoObject.SourceAddress != value) _bIsModified = true;
        _userDaoObject.SourceAddress = value;
      }
    }

    public virtual DateTime Created
    {
      get { return _userDaoObject.Created; }
      set
      {
        if (_userDaoObject.Created != value) _bIsModified = true;
        _userDaoObject.Created = value;
      }
    }

    /// <summary>
    /// Driver logins in the format DID:password.
    /// Do NOT use when adding new users, use the UserReader with a registration key instead.
    /// </summary>
    [Serialize]
    public virtual string DriverID
    {
      get { return _userDaoObject.DriverID; }
      set
      {
        if (_userDaoObject.DriverID != value) _bIsModified = true;
        _userDaoObject.DriverID = value;
      }
    }

    /// <summary>
    /// Sets the id of the "default" driver account. That is the account to which trips will be posted.
    /// Valid for driver users only.
    /// </summary>
    public virtual int DefaultDriverUserID
    {
      get { return _userDaoObject.DefaultDriverUserID; }
      set { _userDaoObject.DefaultDriverUserID = value; }
    }

    /// <summary>
    /// A user during its active session switches or logs in to the account of
    /// of a driver it will be marked as IsDriver for the remainder
    /// of the session.
    /// </summary>
    public virtual bool IsDriver
    {
      // An explicit session override wins; otherwise the user counts as a driver whenever DriverID
      // is non-empty.
      get { return !_bIsDriverUser.HasValue ? !String.IsNullOrEmpty(DriverID) : _bIsDriverUser.Value; }
      set
      {
        _bIsDriverUser = value;
      }
    }
    [Serialize]
    public virtual int UserTemplateID
    {
      get { return _userDaoObject.UserTemplateID; }
      set
      {
        if (_userDaoObject.UserTemplateID != value) _bIsModified = true;
        _userDaoObject.UserTemplateID = value;
      }
    }

    /// <summary>
    /// Loads a User.
    /// </summary>
    /// <param name="strUsername">Username</param>
    /// <param name="strPassword">Password</param>
    public virtual void LoadByUsernameAndPassword(string strUsername, string strPassword)
    {
      _userDaoObject.LoadByUsernameAndPassword(strUsername, strPassword);
    }

    public virtual void LoadByUsernameAndPasswordHash(string strUsername, string strPasswordHash)
    {
      _userDaoObject.LoadByUsernameAndPasswordHash(strUsername, strPasswordHash);
    }

    /// <summary>
    /// Primary method for loading users
    /// </summary>
    /// <param name="strUsername">Username</param>
    public virtual void LoadByUsername(string strUsername)
    {
      _userDaoObject.LoadByUsername(strUsername);
    }

    /// <summary>
    /// Loads a user by email. It REQUIRES the email to be unique
    /// </summary>
    /// <param name="strEmail">The email to use to search</param>
    public virtual void LoadByEmail(string strEmail)
    {
      _userDaoObject.LoadByEmail(strEmail);
    }
    public virtual void LoadBySurname(string strSurname)
    {
      _userDaoObject.LoadBySurname(strSurname);
    }
    public virtual void LoadByName(string strName)
    {
      _userDaoObject.LoadByName(strName);
    }


    /// <summary>
    /// Loads a User using a DriverID.
    /// </summary>
    /// <param name="strDriverID">DriverID</param>
    public virtual void LoadByDriverID(string strDriverID)
    {
      LoadByDriverID(strDriverID, 0);
    }

    public virtual void LoadByDriverID(string strDriverID, int iApplicationID)
    {
      _userDaoObject.LoadByDriverID(strDriverID, iApplicationID);
    }

    public virtual void LoadByDefaultDriverID(int iDefaultDriverUserID)
    {
      _userDaoObject.LoadByDefaultDriverID(iDefaultDriverUserID);
    }


    public override string ToString()
    {
      return Username;
    }

    /// <summary>
    /// A removing event is sent only for activated users. Its guid also lets Update publish the
    /// final update.
    /// </summary>
    public override void Remove()
    {
      _bIsModified = true;
      if (IsActivated)
      {
        // Save this guid for our serious Updates
        _guid = Guid.NewGuid();
        var man = new ObjectEventManager();
        man.Signal(this, OBJECT_EVENT_OPERATION_REMOVING, _guid);
      }
      
      base.Remove();
    }

    /// <summary>
    /// Set the user's email to null
    /// Clear its original username by setting it to its current username.
    /// Set the username to a temporary value.
    /// Flag it as deactivated
    /// </summary>
    public virtual void FreeUser() {

      // The removing event is signalled before any field changes, so listeners still see the old
      // username and e-mail.
      _guid = Guid.NewGuid();
      var man = new ObjectEventManager();
      man.Signal(this, OBJECT_EVENT_OPERATION_REMOVING, _guid);

      this.OriginalUsername = Username;
      // Replaces the name with the first 15 characters of a new GUID, dots for dashes. This frees
      // the old name while staying within the 15-character limit.
      this.Username = Guid.NewGuid().ToString().Substring(0, 15).Replace('-', '.');
      this.Email = null;
      IsActivated = false;

      // Clears every link that names this user as a default driver, so no other account keeps
      // pointing at the freed user.
      DaoBaseObject.ExecuteNonQuery("UPDATE users SET default_driver_user_id = null WHERE default_driver_user_id = " + ID);

      Update();
    }


    public override void Update()
    {
      // Settings, attributes and group membership are cleaned up before base.Update runs the
      // removal.
      if (IsRemoved)
      {
        var settings = SettingsManager.GetUserSettings(ID);
        settings.LoadByNamespaceAndUserID(Settings.WelmeRelServerNamespace, ID);
        foreach (SettingsItem item in settings)
        {
          settings.RemoveValue(item.key);
        }
        settings.Update();
        SettingsManager.ResetUserSettingsCache(ID);

        var writer = new UserAttributeWriter();
        writer.LoadByID(ID);
        writer.RemoveAll();
        writer.Update();

        var groups = new GroupCollection();
        groups.LoadByUser(this);
        foreach (Group group in groups)
        {
          var groupObj = (Group) group.CreateObjectAsBOType();
          groupObj.RemoveUserFromGroup(this, this);
          groupObj.Update();
        }
      }
      // IsNew is captured before base.Update, which may change it, so the event still reports
      // whether the user was just created.
      bool newUser = IsNew;

      base.Update();

      // A deactivated user still sends the event if a removing guid is pending. The flag and guid
      // are reset only after signalling.
      if (_bIsModified && (_guid != Guid.Empty || IsActivated)) 
      {
        var man = new ObjectEventManager();
        man.Signal(this, OBJECT_EVENT_OPERATION_UPDATE, new object[] { _guid, newUser });
        _bIsModified = false;
        _guid = Guid.Empty;
      }
    }
  }
}
