/*
 * Installs one database module described by an XML file. The Install element gives the module's
 * name, version and one SQL script per database type, and the Dependency element lists the modules
 * that must already be present. Install checks whether this version is already recorded and
 * verifies dependencies. It then runs the script statement by statement inside one AutoTransaction
 * and records the module version before committing. The XML document and the version are loaded
 * lazily and cached, and the installed flag is cached once it is true.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Privitix.DAO;
using Privitix.Install.DB.DAO;
using NLog;

namespace Privitix.Install.DB
{
	public class Module
	{
        /// <summary>
        /// DAO from the install factory; it runs the script statements and records and queries
        /// installed versions.
        /// </summary>
        private ModuleDAOSQL m_DBModuleDAO;

		private string m_strModuleFilename;
        /// <summary>
        /// When true, Install runs even if this version is already recorded.
        /// </summary>
        private bool   m_bForce              = false;

        /// <summary>
        /// Database type name, such as "MySQL" or "MSSQL"; it picks the script file and also
        /// decides which error codes are ignored.
        /// </summary>
        private string m_strTargetDB         = null;

        /// <summary>
        /// Directory of the module file with a trailing backslash, put in front of the script name;
        /// it stays empty when the file name has no separator.
        /// </summary>
        private string m_strPath             = "";
        /// <summary>
        /// Cached installed state; once it is true, the database is not asked again.
        /// </summary>
        private bool   m_bIsInstalled        = false;
        private ModuleVersion m_modVersion   = null;

        private XmlDataDocument m_xmlDoc = null;



		/// <summary>
		/// Validates the file name and derives its directory without opening the file; the XML is
		/// read on first use of Version or of a dependency check.
		/// </summary>
		public Module( string strModuleFileName, bool bForce, string strTargetDB )
		{
            m_bIsInstalled = false;

            if ( strModuleFileName.Length == 0 )
            {
                ArgumentException ex = new ArgumentException( "Argument strModuleFileName cannot be empty." );
                m_nlog.ErrorException( ex.Message, ex );
                throw ex;
            }

            // The extension check is case-sensitive, so "module.XML" is rejected.
            if ( ! strModuleFileName.EndsWith( ".xml" ) )
            {
                ModuleNotFoundException ex = new ModuleNotFoundException( string.Format( "Unable to read module file {0}. Modules must have extension .xml", strModuleFileName ) );
                m_nlog.ErrorException( ex.Message, ex );
                throw ex;
            }

            m_strModuleFilename = strModuleFileName;

            // Backslash and slash separators are recognised; a name without one resolves the scripts
            // against the current directory.
            int i = m_strModuleFilename.LastIndexOfAny( new char[] { '\\', '/' } );
            if ( i >= 0 )
            {
                // For "modules/core.xml", i is 7 and m_strPath becomes "modules\"; a backslash is
                // appended whichever separator was found.
                m_strPath = m_strModuleFilename.Substring( 0, i ) + "\\";
            }

            InstallDBDAOFactory factory = InstallDBDAOFactory.GetDAOFactory();
            m_DBModuleDAO  = factory.GetModuleDAO();
            m_bForce = bForce;
            m_strTargetDB = strTargetDB;
		}


		/// <summary>
		/// Installs with every statement run.
		/// </summary>
		public void Install()
		{
            Install(false);
		}

        /// <summary>
        /// With bDoNotCreate, statements that begin with alter or create are skipped and the rest
        /// run. The method returns early when the version is installed and Force is off, or when
        /// the module has no script for the target database.
        /// </summary>
        public void Install(bool bDoNotCreate)
        {
            if (IsInstalled && !m_bForce)
            {
                return; // Jump out! Nothing to do here
            }

            // The parameterless check compares only against versions already recorded in the
            // database.
            if (!CheckDependencies())
            {
                MissingDependentModuleException missingDepEx = new MissingDependentModuleException("Not all dependent modules are installed.");
                m_nlog.ErrorException(missingDepEx.Message, missingDepEx);
                throw missingDepEx;
            }

            string strSQLFile = null;
            try
            {
                // SQLFileName throws KeyNotFoundException when the module lists no script for this
                // database type; that case is treated as nothing to install, and the module is not
                // recorded.
                strSQLFile = m_strPath + Version.SQLFileName(m_strTargetDB);
            }
            catch (KeyNotFoundException)
            {
                m_nlog.Info("No SQL file for {0} database type {1}", m_strModuleFilename, m_strTargetDB);
                return;
            }
            using (TextReader tr = new StreamReader(strSQLFile))
            {
                string strSQL = "";
                string line = null;
                m_nlog.Info("Starts installing {0}, bDoNotCreate = {1}", Version, bDoNotCreate);
                try
                {
                    // All statements and the version record share one AutoTransaction; Commit is
                    // reached only when every one of them succeeds.
                    using (AutoTransaction tr2 = new AutoTransaction())
                    {
                        
                        while ((line = tr.ReadLine()) != null)
                        {
                            // Everything from "--" onward is dropped, including inside a quoted
                            // literal.
                            int iIndexComment = line.IndexOf("--");
                            if (iIndexComment != -1)
                            {
                                line = line.Substring(0, iIndexComment);
                            }
                            // A line containing ';' ends a statement: the buffered text plus this
                            // whole line is sent as one command, so two statements on one line are
                            // sent together.
                            if (line.Contains(";"))
                            {
                                strSQL = strSQL + " " + line;
                                strSQL = strSQL.Trim();
                                bool bExecute = false;
                                if (bDoNotCreate)
                                {
                                    bExecute = true;
                                    // IndexOf returning 0 means the trimmed statement starts with
                                    // the word, ignoring case; "CREATE TABLE t (...);" is skipped,
                                    // while an INSERT whose text later holds "create" still runs.
                                    bExecute = bExecute && strSQL.IndexOf("alter", StringComparison.OrdinalIgnoreCase) != 0;
                                    bExecute = bExecute && strSQL.IndexOf("create", StringComparison.OrdinalIgnoreCase) != 0;
                                }
                                else
                                {
                                    bExecute = true;
                                }
                                if (bExecute)
                                {
                                    try
                                    {
                                        m_DBModuleDAO.ExecuteNonQuery(strSQL);
                                    }
                                    catch (Exception e)
                                    {
                                        // The error code comes from the inner exception through
                                        // DAOFactory.GetErrorCode; with no inner exception, the
                                        // code is 0 and the message stays empty.
                                        int iErrorNumber = e.InnerException != null ? DAOFactory.GetErrorCode(e.InnerException) : 0;
                                        string strErrorMessage = e.InnerException != null ? e.Message : string.Empty;
                                        int[] errorsToIgnore = null;
                                        // The comparison is exact and case-sensitive, so only
                                        // "MySQL" and "MSSQL" have codes to ignore; under any
                                        // other name, every error is rethrown.
                                        if (m_strTargetDB == "MySQL")
                                        {
                                            errorsToIgnore = new int[] { 1025, 1050, 1060, 1061, 1091, 1146 };
                                        }
                                        else if (m_strTargetDB == "MSSQL")
                                        {
                                            errorsToIgnore = new int[] { 2705, 2714, 3701 };
                                        }
                                        // An error whose code is in the list is swallowed and the
                                        // loop moves on to the next statement; for example, MySQL
                                        // code 1050 passes, while code 1064 is logged and
                                        // rethrown.
                                        if (errorsToIgnore == null || !Array.Exists(errorsToIgnore, (e2) => e2 == iErrorNumber))
                                        {
                                            m_nlog.Error("Error executing query. Error {0}: {1}", iErrorNumber, strErrorMessage);
                                            throw;
                                        }
                                    }
                                }
                                // The buffer is cleared even when the statement was skipped.
                                strSQL = "";
                            }
                            else
                            {
                                // Lines without ';' are buffered with a space between them; any
                                // text after the file's last ';' is never executed.
                                strSQL = strSQL + " " + line;
                            }
                        }
                        // Reads the Install element again from the cached XML and records its
                        // first module as installed, inside the same transaction.
                        ModuleVersion[] versions = m_readModuleVersionFromElement("Install");
                        ModuleVersion modVersion = versions[0];
                        m_DBModuleDAO.AddModuleToDatabase(modVersion);
                        m_DBModuleDAO.Update();
                        tr2.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // Every failure inside the transaction, including rethrown SQL errors and a
                    // failed version record, is wrapped together with the script path.
                    throw new ModuleExecutionException("Error executing '" + strSQLFile + "'", ex);
                }
            }
            // Reached only on success, so later reads of IsInstalled skip the database.
            m_bIsInstalled = true;
        }

        /// <summary>
        /// Asks the database only while the module is not yet known to be installed; a false answer
        /// is not cached and is asked again on the next read.
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                if (!m_bIsInstalled)
                {
                    m_bIsInstalled = m_DBModuleDAO.IsInstalled(Version);
                }

                return m_bIsInstalled;
            }
        }

        /// <summary>
        /// First module child of the Install element, read once and cached.
        /// </summary>
        public ModuleVersion Version
        {
            get
            {
                if (m_modVersion == null)
                {
                    ModuleVersion[] versions = m_readModuleVersionFromElement("Install");
                    m_modVersion = versions[0];
                }
                return m_modVersion;
            }
        }


        /// <summary>
        /// Checks dependencies against the versions recorded in the database together with
        /// packageModules, combined into one array; packageModules may be null.
        /// </summary>
        public bool CheckDependencies( ModuleVersion[] packageModules )
        {
            bool bRetVal = false;

            ModuleVersion[] dependentModuleArr = m_readModuleVersionFromElement( "Dependency" );

            if ( dependentModuleArr == null )
            {
                bRetVal = true;
            }
            else
            {
                ModuleVersionCollection dbModuleVersions = new ModuleVersionCollection();
                dbModuleVersions.LoadAllVersion();

                int length = 0;
                if ( dbModuleVersions != null ) { length = dbModuleVersions.Count; }
                if ( packageModules != null ) { length += packageModules.Length; }
                // availableModules holds the database versions first and then the package modules;
                // for example, 3 recorded and 2 in the package give length 5, with the package
                // modules at indexes 3 and 4.
                ModuleVersion[] availableModules = new ModuleVersion[ length ];

                int index = 0;
                if ( dbModuleVersions != null )
                {
                    dbModuleVersions.CopyTo( availableModules, 0 );
                    index = dbModuleVersions.Count;
                }

                if ( packageModules != null )
                {
                    packageModules.CopyTo( availableModules, index );
                }



                bRetVal = m_checkDependencies( availableModules, dependentModuleArr );
            }

            return bRetVal;
        }




        /// <summary>
        /// Same check, against the database versions only.
        /// </summary>
        public bool CheckDependencies()
        {
            bool bRetVal = false;

            ModuleVersion[] dependentModuleArr = m_readModuleVersionFromElement( "Dependency" );

            if ( dependentModuleArr == null )
            {
                bRetVal = true;
            }
            else
            {
                ModuleVersionCollection dbModuleVersions = new ModuleVersionCollection();
                dbModuleVersions.LoadAllVersion();

                ModuleVersion[] availableModules = new ModuleVersion[ dbModuleVersions.Count ];
                dbModuleVersions.CopyTo( availableModules, 0 );

                bRetVal = m_checkDependencies( availableModules, dependentModuleArr );
            }

            return bRetVal;
        }



        /// <summary>
        /// Loads the module XML on the first call and caches it for later calls. Returns null when
        /// the element is absent, and throws when the element appears more than once or has no
        /// children.
        /// </summary>
        private ModuleVersion[] m_readModuleVersionFromElement( string strElement )
        {
            if ( m_xmlDoc == null )
            {
                m_xmlDoc = new XmlDataDocument();
                // With no resolver, external resources referenced by the document are not fetched.
                m_xmlDoc.XmlResolver = null;
                string strModuleFile = m_strModuleFilename;
                // The existence check runs only on the first load; later calls use the cached
                // document.
                if ( ! File.Exists( strModuleFile ) )
                {
                    ModuleNotFoundException ex = new ModuleNotFoundException( string.Format( "Unable to find .xml-file: {0}.", strModuleFile ) );
                    m_nlog.ErrorException( ex.Message, ex );
                    throw ex;
                }
                m_xmlDoc.Load( strModuleFile );
            }

            XmlNodeList elemList = null;
            // GetElementsByTagName searches the whole document, so a nested element with the same
            // name also counts toward the more-than-one check.
            elemList = m_xmlDoc.GetElementsByTagName( strElement );

            ModuleVersion[] versionArr = null;

            if ( elemList.Count != 0 )
            {
                if ( elemList.Count > 1 )
                {
                    ModuleParseErrorException ex = new ModuleParseErrorException( string.Format( "More then one {0} element in .xml-file.", strElement ) );
                    m_nlog.ErrorException( ex.Message, ex );
                    throw ex;
                }

                XmlNode node = elemList[0];

                if ( node.ChildNodes.Count == 0 )
                {
                    ModuleParseErrorException ex = new ModuleParseErrorException( string.Format( "{0} element does not contain any children.", strElement ) );
                    m_nlog.ErrorException( ex.Message, ex );
                    throw ex;
                }

                // Only module children are collected; comments and whitespace are skipped.
                List<ModuleVersion> versionList = new List<ModuleVersion>();

                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    // The name match ignores case, so "Module" and "MODULE" both count.
                    if ( node.ChildNodes[i].Name.ToLower() != "module" )
                    {
                        // Non-module children, such as an XML comment, are skipped.
                        continue;
                    }

                    ModuleVersion modVer = new ModuleVersion();
                    modVer.LoadFromXmlNode( node.ChildNodes[i] );

                    versionList.Add( modVer );
                }
                // An element with only non-module children gives an empty array, not null.
                versionArr = versionList.ToArray();
            }
            return versionArr;
        }


        private bool m_checkDependencies( ModuleVersion[] moduleArrAvailable, ModuleVersion[] moduleArrDependency )
        {
            bool bRetValue = true;

            if ( moduleArrAvailable == null && moduleArrDependency != null )
            {
                // no available modules, but required modules
                bRetValue = false;
            }
            else if ( moduleArrDependency == null )
            {
                // no required modules
                bRetValue = true;
            }
            else if ( moduleArrDependency.Length <= moduleArrAvailable.Length )
            {
                // pessimistic search. Just to avoid accidents.
                // we must find all required modules.

                for (int i = 0; i < moduleArrDependency.Length; i++)
                {
                    // Becomes true if any available entry with the same name is new enough; every
                    // available entry is scanned, duplicates included.
                    bool bFoundVersion = false;

                    for (int j = 0; j < moduleArrAvailable.Length; j++)
                    {
                        if ( moduleArrDependency[i].ModuleName == moduleArrAvailable[j].ModuleName )
                        {
                            if ( moduleArrDependency[i].Version.CompareTo( moduleArrAvailable[j].Version ) <= 0)
                            {
                                bFoundVersion = true;
                            }
                        }
                    }

                    // The first unmet dependency ends the search with false.
                    if ( ! bFoundVersion )
                    {
                        bRetValue = false;
                        break;
                    }
                }
            }
            else
            {
                // we have more requered modules then available modules
                bRetValue = false;
            }

            return bRetValue;
        }

        /// <summary>
        /// Shared class logger for the errors logged before each throw.
        /// </summary>
        static Logger m_nlog = LogManager.GetCurrentClassLogger();

	}
}
