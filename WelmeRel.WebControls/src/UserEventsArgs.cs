using System;
using System.Web;
using Privitix.Directory;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Tells which kind of account a creation event refers to.
    /// </summary>
    public enum UserType { GateUser, User };
    
#if CREATEUSEREVENTARGS_IDS
    // Left out of the build: CreateUserEventArgs stands twice; every caller builds and reads the one in
    // AddUserControl.cs (constructed from a User, with User and Cancel).
    /// <summary>
    /// Carries the new account's ID, name and type, and a password only when the four-argument
    /// constructor is used.
    /// </summary>
    public class CreateUserEventArgs : EventArgs
    {
        int         m_userid;
        string      m_name;
        UserType    m_type;
        string      m_password;

        public int UserId { get { return m_userid; } }
        public string Name { get { return m_name; } }
        public UserType Type { get { return m_type; } }
        public string Password { get { return m_password; } }


        public CreateUserEventArgs(int UserId, string Name, UserType Type)
        {
            m_userid    = UserId;
            m_name      = Name;
            m_type      = Type;
        }

        public CreateUserEventArgs(int UserId, string Name, UserType Type, string Password)
        {
            m_userid    = UserId;
            m_name      = Name;
            m_type      = Type;
            m_password  = Password;
        }
    }
#endif

    public delegate void UserCreatedEventHandler(object sender, CreateUserEventArgs e);
}
