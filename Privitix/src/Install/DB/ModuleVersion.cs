/*
 * Describes one module entry of a module XML file: its name, version, description and a map from
 * lower-cased database type to script file name. LoadFromXmlNode fills these from a module
 * element. Module uses SQLFileName to find the script, and uses Version and ModuleName to compare
 * installed modules with required ones. Equality and the hash code are built from name and
 * version, and CompareTo orders versions only between entries with the same name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using NLog;

namespace Privitix.Install.DB
{
	public class ModuleVersion : IComparable<ModuleVersion>
	{
        /// <summary>
        /// Keys are lower-cased both when stored and when looked up, so "MySQL" and "mysql" find
        /// the same script.
        /// </summary>
        private Dictionary<string, string> m_dicSqlFileName = new Dictionary<string, string>();
        private System.Version m_version;
        private string m_strModuleName;
        private string m_strDescription;


        /* BEGIN Native SQL methods */
        public string SQLFileName(string strTargetDB)
        {
            // The indexer throws KeyNotFoundException for an unknown database type; Module catches
            // it to skip modules that have no script.
            return m_dicSqlFileName[strTargetDB.ToLower()];
        }

        /// <summary>
        /// The same lookup as SQLFileName, without throwing.
        /// </summary>
        public bool SupportsTargetDB(string strTargetDB)
        {
            bool bRetVal = false;
            if (m_dicSqlFileName != null && m_dicSqlFileName.ContainsKey(strTargetDB.ToLower()))
            {
                bRetVal = true;
            }
            return bRetVal;
        }
        /* END */




        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = value; }
        }


        public string ModuleName
        {
            get { return m_strModuleName; }
            set { m_strModuleName = value; }
        }

        public System.Version Version
        {
            get { return m_version; }
            set { m_version = value; }
        }


        /// <summary>
        /// Returns 0 for equal entries, the version comparison for the same name, and -1 otherwise,
        /// including for null or a different name; for example, Core 1.0 against Core 2.0 gives -1,
        /// and Core against Web gives -1 in both directions.
        /// </summary>
        public int CompareTo(ModuleVersion obj)
        {
            int result = -1;

            ModuleVersion mVer = obj;
            if (mVer != null)
            {
                if (this.Equals(obj))
                {
                    result = 0;
                }
                else
                {
                    if (this.ModuleName == mVer.ModuleName)
                    {
                        result = this.Version.CompareTo(mVer.Version);
                    }
                }
            }

            return result;
        }

		public override string ToString()
		{
			return String.Format("{0} {1}", ModuleName, Version);
		}   

		/// <summary>
		/// Two entries are equal when their hash codes match, that is, when their name-plus-version
		/// hash sums are the same.
		/// </summary>
		public override bool Equals(object obj)
		{
            bool bRetValue = false;

            ModuleVersion modVer = obj as ModuleVersion;
            if ( modVer != null )
            {
                if ( modVer.GetHashCode() == this.GetHashCode() )
                {
                    bRetValue = true;
                }
            }

            return bRetValue;
		}

        public override int GetHashCode()
        {
            // Sums the hash codes of the name and the version, so both must be set, by
            // LoadFromXmlNode or through the properties, before this is called.
            return m_strModuleName.GetHashCode() + m_version.GetHashCode();
        }


        /// <summary>
        /// Reads the Name attribute and the script, description and version children. A node not
        /// named module is logged and left unread without throwing; a module with no children, or
        /// with no version child, throws.
        /// </summary>
        public void LoadFromXmlNode( XmlNode node )
        {
            if ( node.Name.ToLower() != "module" )
            {
                ModuleException ex = new ModuleException( "No module element found. InnerXml: " + node.InnerXml );
                m_nlog.ErrorException( ex.Message, ex );
                return;
            }

            // The Name attribute is looked up by its exact, case-sensitive name.
            ModuleName = node.Attributes.GetNamedItem("Name").Value;

            if ( node.ChildNodes.Count == 0 )
            {
                ModuleException ex = new ModuleException( "No version element found." );
                m_nlog.ErrorException( ex.Message, ex );
                throw ex;
            }

            XmlNodeList list = node.ChildNodes;

            foreach (XmlNode n in list)
            {
                if (n.Name.ToLower() == "script")
                {
                    XmlAttributeCollection attrColl = n.Attributes;
                    if (attrColl.Count > 0)
                    {
                        // Only the first attribute is examined, and only when it is named targetdb
                        // in any letter case; the script file name is the trimmed inner text.
                        if (attrColl[0].Name.ToLower() == "targetdb")
                        {
                            // A later script element for the same database type replaces an
                            // earlier one.
                            m_dicSqlFileName[attrColl[0].Value.ToLower()] = n.InnerText.Trim();
                        }
                    }
                }

                if (n.Name.ToLower() == "description")
                {
                    m_strDescription = n.InnerText;

                    m_strDescription = m_trimString(m_strDescription);
                }
                if ( n.Name.ToLower() == "version" )
                {
                    int iMajor =0;
                    int iMinor =0;
                    int iBuild =0;
                    int iRevision = 0;

                    foreach ( XmlNode child in n.ChildNodes )
                    {
                        if ( child.Name.ToLower() == "major" )
                        {
                            try
                            {
                                iMajor = int.Parse( child.InnerText );
                            }
                            catch ( Exception )
                            {
                                ModuleParseErrorException ex = new ModuleParseErrorException( string.Format( "Unable to parse Major '{0}' to int", child.Value ) );
                                m_nlog.ErrorException( ex.Message, ex );
                                throw ex;
                            }
                        }
                        if ( child.Name.ToLower() == "minor" )
                        {
                            try
                            {
                                iMinor = int.Parse( child.InnerText );
                            }
                            catch ( Exception )
                            {
                                ModuleParseErrorException ex = new ModuleParseErrorException( string.Format( "Unable to parse Minor '{0}' to int", child.Value ) );
                                m_nlog.ErrorException( ex.Message, ex );
                                throw ex;
                            }
                        }
                        if ( child.Name.ToLower() == "revision" )
                        {
                            try
                            {
                                iRevision = int.Parse( child.InnerText );
                            }
                            catch ( Exception )
                            {
                                ModuleParseErrorException ex = new ModuleParseErrorException( string.Format( "Unable to parse Revision '{0}' to int", child.Value ) );
                                m_nlog.ErrorException( ex.Message, ex );
                                throw ex;
                            }
                        }
                        if ( child.Name.ToLower() == "build" )
                        {
                            try
                            {
                                iBuild = int.Parse( child.InnerText );
                            }
                            catch ( Exception )
                            {
                                ModuleParseErrorException ex = new ModuleParseErrorException( string.Format( "Unable to parse Build '{0}' to int", child.Value ) );
                                m_nlog.ErrorException( ex.Message, ex );
                                throw ex;
                            }
                        }
                    }

                    // Build comes before revision, matching System.Version's constructor order; a
                    // negative part makes that constructor throw ArgumentOutOfRangeException.
                    Version = new Version( iMajor, iMinor, iBuild, iRevision );
                }
            }

            // m_version stays null when no version child was seen, and that case is reported here.
            if ( m_version == null )
            {
                ModuleParseErrorException ex = new ModuleParseErrorException( string.Format( "No Version element found." ) );
                m_nlog.ErrorException( ex.Message, ex );
                throw ex;
            }
        }

        /// <summary>
        /// Removes every CR and LF, then trims leading and trailing spaces only, leaving tabs; for
        /// example, "\r\n  Core module \r\n" becomes "Core module".
        /// </summary>
        private string m_trimString(string str)
        {
            string strTemp = "";
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] != '\r' && str[i] != '\n')
                {
                    strTemp += str[i].ToString();
                }
            }

            string strReturn = "";
            int iBeginIndex = 0;
            while (iBeginIndex < strTemp.Length && strTemp[iBeginIndex] == ' ')
            {
                iBeginIndex++;
            }
            int iEndIndex = strTemp.Length - 1;
            while (iEndIndex >= 0 && strTemp[iEndIndex] == ' ')
            {
                iEndIndex--;
            }
            // For an all-space string, iBeginIndex moves past the end and iEndIndex becomes -1, so
            // the else branch returns strTemp unchanged.
            if (iBeginIndex >= 0 && iEndIndex >= 0)
            {
                strReturn = strTemp.Substring(iBeginIndex, iEndIndex - iBeginIndex + 1);
            }
            else
            {
                strReturn = strTemp;
            }
            return strReturn;
        }

        /// <summary>
        /// Class logger used before each throw in LoadFromXmlNode.
        /// </summary>
        static Logger m_nlog = LogManager.GetCurrentClassLogger();
    }
}
