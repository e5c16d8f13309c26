using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;
using NLog;

namespace Privitix.Directory.DAO {
    /// <summary>
    /// Empty dialect subclasses; all behaviour is in PropertyMetaWriterDAO.
    /// </summary>
    public class PropertyMetaWriterDAOMSSQL : PropertyMetaWriterDAO
    {
        
    }

    public class PropertyMetaWriterDAOMySQL : PropertyMetaWriterDAO
    {
        
    }

	/// <summary>
	/// Handles the database interaction required to save property metas. Its a
	/// subclass of the DAOBase class which facilitates batch saving operations.
	/// </summary>
	public abstract class PropertyMetaWriterDAO : DAOBase {
		/// <summary>
		/// Logger object for logging.
		/// </summary>
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
	
		public PropertyMetaWriterDAO()
			: base("property_meta") {
			// New meta rows get temporary ids -1, -2, ... so they never clash with database ids
			// before Update.
			DataSet.Tables["property_meta"].Columns["property_meta_id"].AutoIncrement = true;
			DataSet.Tables["property_meta"].Columns["property_meta_id"].AutoIncrementSeed = -1;
			DataSet.Tables["property_meta"].Columns["property_meta_id"].AutoIncrementStep = -1;
		}

		/// <summary>
		/// Function that takes a list of property metas and saves them. As the SQL
		/// insert stmt required for saving PropertyMeta requires a namespace, this
		/// function groups the PropertyMeta by namespace, sorting the metas into different
		/// lists, thus each list has a distinct namespace, which is filtered out when
		/// iterating through the list.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown in case of the namespace
		/// being null or empty.</exception>
		/// <param name="lstPropertyMetas">The list of propertymeta objects to save.</param>
		/// <remarks>This function handles the instantiation of transactions with
		/// the database; the changes are committed when all namespaces have been
		/// saved without exceptions.</remarks>
		public void SavePropertyMetas(List<PropertyMeta> lstPropertyMetas) {
			// Create hashtable of namespace->list of property metas
			Dictionary<string, List<PropertyMeta>> hashPropertyMetaByNamespace =
				new Dictionary<string, List<PropertyMeta>>();
			
			// Grouping PropertyMetas by namespace.
			foreach (PropertyMeta propMeta in lstPropertyMetas) {
				// A null Namespace throws ArgumentNullException from the dictionary key check,
				// before the empty check in AddPropertyMetasByNamespace.
				if (!hashPropertyMetaByNamespace.ContainsKey(propMeta.Namespace)) {
					hashPropertyMetaByNamespace[propMeta.Namespace] = new List<PropertyMeta>();
				}
				hashPropertyMetaByNamespace[propMeta.Namespace].Add(propMeta);
			}

			// All namespaces are saved in one transaction: a failure in any group rolls back every
			// group.
			using (AutoTransaction transaction = new AutoTransaction()) {

				foreach (KeyValuePair<string, List<PropertyMeta>> pair in hashPropertyMetaByNamespace) {
					this.AddPropertyMetasByNamespace(pair.Key, pair.Value);
					// Update runs per namespace because the next LoadByNamespace fills the same
					// table.
					Update();
				}

				// All went well, lets commit the changes.
				transaction.Commit();
			}
		}

		/// <summary>
		/// Handles the saving of PropertyMetas, meaning the property metas of one
		/// namespace are added to or updated in the property_meta table.
		/// </summary>
		/// <exception cref="ArgumentException">Thrown in case of the namespace being
		/// null or empty, the list of propertymeta being null or empty, or if a
		/// PropertyMeta passed has a namespace that differs from the namespace parameter.</exception>
		/// <param name="strNamespace">The namespace for the inserted property_meta.</param>
		/// <param name="lstPropertyMeta">List of PropertyMeta objects to be saved to the database.</param>
		private void AddPropertyMetasByNamespace(string strNamespace, List<PropertyMeta> lstPropertyMeta) {
			// Verification strNamespace
			if ((strNamespace == null) || ((strNamespace != null) && (strNamespace.Length == 0))) {
				throw new ArgumentException("Namespace cannot be null or empty");
			}

			// Verify list of property meta
			if ((lstPropertyMeta == null) || ((lstPropertyMeta != null) && (lstPropertyMeta.Count == 0))) {
				throw new ArgumentException("List of PropertyMeta cannot be null or empty");
			}

			// Load the existing property metas of the namespace
			LoadByNamespace(strNamespace);

			// Iterate through PropertyMetas provided by the function caller.
			foreach (PropertyMeta propMeta in lstPropertyMeta) {
				// Check provided namespace against propertymeta's namespace, they should match
				if (propMeta.Namespace != strNamespace) {
					throw new ArgumentException("The provided property meta namespaces did not match.");
				}

				// Find matching PropertyMeta to the PropertyMeta being iterated. This is done via
				// the anonymous function checking against ALL 3 criteria necessary.

				DataRow row = FindRow("property_meta",
									delegate(DataRow foundRow) {
										// propMeta is the loop variable; the delegate runs inside
										// FindRow during this iteration, so it sees the current
										// item.
										string foundName = GetString("name", foundRow);
									    return (!string.IsNullOrEmpty(foundName)) && (propMeta.Name == foundName) &&
											   (propMeta.Namespace == strNamespace);
									});

				// No existing row means a new meta; an existing row is updated in place, so saving
				// twice does not duplicate.
				if (row == null) {
					// The table returned nothing! It is a new Property Meta!
					row = DataSet.Tables["property_meta"].NewRow();
				}

				// Set the values on both new and existing rows.

				SetString(row, "name", propMeta.Name);
				SetString(row, "namespace", propMeta.Namespace);

				// Without a default, only the type is written and default_value keeps whatever it
				// had; an existing row keeps its old default.
				if (propMeta.DefaultValue != null) {
					SetValueDataAndType(row, propMeta.DefaultValue, "default_value", "type");
				} else {
					SetString(row, "type", propMeta.PropertyType.ToString());
				}

				// If it is a new property meta, add it to the table.

				if (row.RowState == DataRowState.Detached) {
					// Only detached rows are added, because adding a row already in the table
					// throws.
					DataSet.Tables["property_meta"].Rows.Add(row);
				}
			}
		}

		/// <summary>
		/// Given a propertyMeta data structure containing both a name and
		/// namespace value, this function removes a PropertyMeta from the
		/// database.
		/// </summary>
		/// <param name="propMeta">PropertyMeta data structure containing
		/// valid information for both the 'Name' and 'Namespace'.</param>
		public void RemovePropertyMeta(PropertyMeta propMeta) {
			// Load the specific row.
			this.LoadByNameNamespace(propMeta.Name, propMeta.Namespace);

			// Check that something was pulled
			if (this.BaseTable.Rows.Count != 0) {
				// Name plus namespace should identify one meta; several matches throw before
				// anything is deleted.
				if (this.BaseTable.Rows.Count > 1) {
					// Something is very wrong here as names + namespaces shouldn't allow
					// multiple data sets inside the same namespace.
					throw new DatabaseException("More than one property meta instance matched the name and namespace");
				}

				// delete row
				this.BaseTable.Rows[0].Delete();
			}

			// try to save to datasource.
			try {
				this.Update();
			} catch (Exception e) {
				m_nlog.ErrorException(e.GetType().ToString(), e);
				m_nlog.Error("Error removing property meta.");
				throw e;
			}
		}

		/// <summary>
		/// Function to remove a property meta from the database, by providing the
		/// name and namespace.
		/// </summary>
		/// <param name="strName">String containing a string name describing the property meta.</param>
		/// <param name="strNamespace">String containing a strNamespace containing the
		/// namespace-wise level the property meta exists.</param>
		public void RemovePropertyMeta(string strName, string strNamespace) {
			// Load the specific row.
			this.LoadByNameNamespace(strName, strNamespace);

			// Check that something was pulled
			if (this.BaseTable.Rows.Count != 0) {
				if (this.BaseTable.Rows.Count > 1) {
					// Something is very wrong here as names + namespaces shouldn't allow
					// multiple data sets inside the same namespace.
					throw new DatabaseException("More than one property meta instance matched the name and namespace");
				}

				// delete row
				this.BaseTable.Rows[0].Delete();
			}

			// try to save to datasource.
			try {
				this.Update();
			} catch (Exception e) {
				m_nlog.ErrorException(e.GetType().ToString(), e);
				m_nlog.Error("Error removing property meta.");
				throw e;
			}
		}

		/// <summary>
		/// Helper function that does part of all of the database query work involved
		/// when handling loads from the database (into the class data structures).
		/// </summary>
		/// <param name="strNamespace">String containing the namespace that should
		/// be loaded into the class data structures. (Things like property meta)</param>
		private void LoadByNamespace(string strNamespace) {
			// Verify strNamespace
			if (strNamespace == null || (strNamespace != null && strNamespace.Length == 0)) {
				throw new ArgumentException("Parameter strNamespace cannot be null or empty");
			}

			string strSQL = "SELECT pm.property_meta_id, pm.name, pm.namespace, pm.default_value, pm.type FROM property_meta pm WHERE pm.namespace='" + DAOBase.EscapeString(strNamespace) + "'";

			this.Fill(strSQL);
		}

		/// <summary>
		/// Helper function that does part of all of the database query work involved
		/// when handling loads from the database (into the class data structures).
		/// </summary>
		/// <param name="strName">String containing the name that should
		/// be loaded into the class data structures. (Things like property meta)</param>
		/// <param name="strNamespace">String containing the namespace that should
		/// be loaded into the class data structures. (Things like property meta)</param>
		private void LoadByNameNamespace(string strName, string strNamespace) {
			// Verify strName
			if (strName == null || (strName != null && strName.Length == 0)) {
				throw new ArgumentException("Parameter strName cannot be null or empty");
			}

			// Verify strNamespace
			if (strNamespace == null || (strNamespace != null && strNamespace.Length == 0)) {
				throw new ArgumentException("Parameter strNamespace cannot be null or empty");
			}

			string strSQL = "SELECT pm.property_meta_id, pm.name, pm.namespace, pm.default_value, pm.type FROM property_meta pm WHERE pm.namespace='" + DAOBase.EscapeString(strNamespace) + "' AND pm.name='" +
										DAOBase.EscapeString(strName) + "'";

			this.Fill(strSQL);
		}
	}
}
