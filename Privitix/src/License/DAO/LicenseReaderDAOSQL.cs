using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;
using NLog;

namespace Privitix.License.DAO
{
    /// <summary>
    /// Reads licences from the license table. Each row is built as the licence class named in
    /// its bo_type column.
    /// </summary>
    public abstract class LicenseReaderDAOSQL : DAOReaderBase
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private const string TABLE_NAME = "license";

        private string m_strSQL = null;

        protected LicenseReaderDAOSQL()
        {
        }

        public IEnumerable<WelmeRelLicense> LoadAll()
        {
            m_strSQL = "SELECT * FROM " + TABLE_NAME + " ORDER BY id";
            return m_ExecuteLicenseReader();
        }

        /// <summary>
        /// Licences stored as exactly the class bo_type.
        /// </summary>
        public IEnumerable<WelmeRelLicense> LoadAll(Type bo_type)
        {
            m_strSQL = "SELECT * FROM " + TABLE_NAME + " WHERE bo_type = '" + EscapeString(bo_type.FullName) + "' ORDER BY id";
            return m_ExecuteLicenseReader();
        }

        public IEnumerable<T> LoadAll<T>()
            where T : WelmeRelLicense
        {
            foreach (WelmeRelLicense license in LoadAll(typeof(T)))
            {
                yield return (T)license;
            }
        }

        /// <summary>
        /// The licence with this id, or null.
        /// </summary>
        public WelmeRelLicense LoadById(int id)
        {
            m_strSQL = "SELECT * FROM " + TABLE_NAME + " WHERE id = " + id;

            WelmeRelLicense result = null;
            foreach (WelmeRelLicense license in m_ExecuteLicenseReader())
            {
                result = license; // break closes the reader
                break;
            }
            return result;
        }

        /// <summary>
        /// A row without bo_type cannot be built and is skipped with a warning.
        /// </summary>
        private IEnumerable<WelmeRelLicense> m_ExecuteLicenseReader()
        {
            foreach (IDataReader reader in Execute())
            {
                string strBOType = GetString("bo_type");
                if (string.IsNullOrEmpty(strBOType))
                {
                    m_nlog.Warn("License row id {0} has no bo_type (skipped)", GetInteger("id"));
                    continue;
                }
                WelmeRelLicense license = LicenseFactory.FromBoType(strBOType);
                license.FromDataReader(reader);
                yield return license;
            }
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
