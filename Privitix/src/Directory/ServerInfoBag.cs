/*
 * Read-only serializable value that holds an application base path, a version string and a root
 * path. All three are set once through the constructor.
 */
#region

using System;
using Privitix.Directory.DAO;
using Privitix.Serialization;

#endregion

namespace Privitix.Directory
{
    [Serialize]
    public struct ServerInfoBag
    {
        ///<summary>
        ///Creates a new ServerInfoBag
        ///</summary>    
        public ServerInfoBag(string strApplicationBasePath, string strVersion, string strRootPath)
        {
            m_strApplicationBasePath = strApplicationBasePath;
            m_strVersion = strVersion;
            m_strRootPath = strRootPath;
        }

        #region Public Members

        [Serialize("ApplicationBasePath")] public string ApplicationBasePath { get { return m_strApplicationBasePath; } }

        [Serialize("Version")] public string Version { get { return m_strVersion; } }

        [Serialize("RootPath")] public string RootPath { get { return m_strRootPath; } }

        #endregion

        #region private vars

        /// <summary>
        /// None of the fields has a setter. A default-constructed struct leaves all three null.
        /// </summary>
        private string m_strApplicationBasePath;
        private string m_strVersion;
        private string m_strRootPath;

        #endregion
    }
}
