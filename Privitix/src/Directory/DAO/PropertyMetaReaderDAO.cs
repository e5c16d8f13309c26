using System;
using System.Collections.Generic;
using System.IO;
using Privitix.DAO;
using System.Data;
namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Empty dialect subclasses exist so a concrete type can be created per database; the SQL in
    /// the base class is shared.
    /// </summary>
    public class PropertyMetaReaderDAOMSSQL : PropertyMetaReaderDAO
    { 
    }

    public class PropertyMetaReaderDAOMySQL : PropertyMetaReaderDAO
    {
        
    }

    /// <summary>
    /// PropertyMetaReaderDAO class that retrieves PropertyMeta objects.
    /// </summary>
    public abstract class PropertyMetaReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// String representing the query to execute against the database.
        /// </summary>
        private string m_strSQL;
        /// <summary>
        /// Overrides the DAOReaderBase::GetSqlCommand() function to provide
        /// database query strings to the superclasses.
        /// </summary>
        /// <returns>String containing the query that should be run against
        /// the database.</returns>
        protected override string GetSqlCommand() {
            // Execute reads the query through this override, so m_strSQL must be set before
            // Execute is called, and each call overwrites it.
            return this.m_strSQL;
        }
        /// <summary>
        /// Retrieves the PropertyMeta objects associated with a given namespace.
        /// </summary>
        /// <param name="strNamespace">String containing the namespace qualifier
        /// to filter the PropertyMeta by.</param>
        /// <exception cref="System.InvalidOperationException">In case of reader
        /// execution errors.</exception>
        public List<PropertyMeta> GetPropertyMetas(string strNamespace) {
            // Verify argument strNamespace
            if (strNamespace == null || strNamespace.Length == 0) {
                throw new ArgumentException("Namespace cannot be null or empty");
            }

            this.m_strSQL = "SELECT * FROM property_meta WHERE namespace='" + DAOBase.EscapeString(strNamespace) + "'";
            return this.ExecuteToPropertyMetas();
        }

        /// <summary>
        /// Retrieves the PropertyMeta object associated with a given name and namespace.
        /// </summary>
        /// <param name="strName">String containing the name qualifier
        /// to filter the PropertyMeta by.</param>
        /// <param name="strNamespace">String containing the namespace qualifier
        /// to filter the PropertyMeta by.</param>
        /// <exception cref="System.InvalidOperationException">In case of reader
        /// execution errors.</exception>
        public PropertyMeta GetPropertyMeta(string strName, string strNamespace) {
            // Verify argument strName
            if (strName == null || strName.Length == 0) {
                throw new ArgumentException("Name cannot be null or empty");
            }

            // Verify argument strNamespace
            if (strNamespace == null || strNamespace.Length == 0) {
                throw new ArgumentException("Namespace cannot be null or empty");
            }

            this.m_strSQL = "SELECT * FROM property_meta WHERE namespace='" + DAOBase.EscapeString(strNamespace) + "' AND name='"+DAOBase.EscapeString(strName)+"'";
            return this.ExecuteToPropertyMeta();
        }

        /// <summary>
        /// Helper function to do the job of retrieving the query results and
        /// turning the results into a collection of PropertyMeta objects.
        /// </summary>
        /// <returns>List of PropertyMeta objects, otherwise an empty list if
        /// no rows were returned with a given query.</returns>
        private List<PropertyMeta> ExecuteToPropertyMetas() {
            List<PropertyMeta> retVal = new List<PropertyMeta>();
            // The type column is read before default_value because GetValueData uses it to turn
            // the stored text back into a typed value.
            foreach (IDataReader record in this.Execute()) {
                string strName = GetString(record, "name");
                string strNamespace = GetString(record, "namespace");
                Type type = GetSystemType(record, "type");
                object oDefaultValue = null;
                // A NULL default stays null instead of being converted, matching how the writer
                // stores metas without a default.
                if (!record.IsDBNull(record.GetOrdinal("default_value"))) {
                    oDefaultValue = GetValueData(record, "default_value", "type");
                }
                PropertyMeta propMeta = new PropertyMeta(strName, strNamespace, oDefaultValue, type);
                retVal.Add(propMeta);
            }
            return retVal;
        }


        /// <summary>
        /// Helper function to do the job of retrieving the query (assumed to only
        /// return one row) result and turning the results into a PropertyMeta object.
        /// </summary>
        /// <returns>PropertyMeta object if the query returned a result (row), otherwise null.</returns>
        private PropertyMeta ExecuteToPropertyMeta() {
            PropertyMeta retVal = null;
            // Only the first row is used; more than one row for a name and namespace is ignored
            // here, not reported.
            foreach (IDataReader record in this.Execute()) {
                string strName = GetString(record, "name");
                string strNamespace = GetString(record, "namespace");
                Type type = GetSystemType(record, "type");
                object oDefaultValue = null;
                if (!record.IsDBNull(record.GetOrdinal("default_value"))) {
                    oDefaultValue = GetValueData(record, "default_value", "type");
                }
                retVal = new PropertyMeta(strName, strNamespace, oDefaultValue, type);
                break;
            }
            return retVal;
        }
        /// <summary>
        /// Protected default constructor for the PropertyMetaReaderDAO class.
        /// </summary>
        protected PropertyMetaReaderDAO() {
        }
    }
}
