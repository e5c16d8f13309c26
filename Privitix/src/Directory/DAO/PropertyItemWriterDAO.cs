using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data;
using NLog;

namespace Privitix.Directory.DAO {
	/// <summary>
	/// Class handling DAO requests for writing PropertyItem objects.
	/// </summary>
	public abstract class PropertyItemWriterDAO : DAOBase {
		/// <summary>
		/// Logger object for logging.
		/// </summary>
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Constructor for the PropertyItemWriterDAO class. Initializes the
		/// PropertyItemWriterDAO class, makes sure that the DataSet are
		/// appropriately setup as the DataReaderDAO class is expecting.
		/// </summary>
		public PropertyItemWriterDAO()
			: base("property_item") {
			// Rows added here get temporary ids counting down from -1, so they cannot collide with
			// the positive ids the database assigns when the rows are saved.
			DataSet.Tables["property_item"].Columns["property_item_id"].AutoIncrement = true;
			DataSet.Tables["property_item"].Columns["property_item_id"].AutoIncrementSeed = -1;
			DataSet.Tables["property_item"].Columns["property_item_id"].AutoIncrementStep = -1;
		}
		/// <summary>
		/// Helper function that does the task of saving property items based
		/// on the namespace, instance id with a dictionary of property items
		/// where the key in the dictionary is the name of the prop item.
		/// </summary>
		/// <param name="strNamespace">
		/// String containing the namespace that the property items are
		/// related to.
		/// </param>
		/// <param name="iInstanceID">
		/// Integer representing the instance ID that the property items
		/// are associated with.
		/// </param>
		/// <param name="dictPropertyItems">
		/// Dictionary of PropertyItem objects keyed by the name of the
		/// property item. Meaning, the key in the dictionary and the
		/// PropertyMeta related to the PropertyItem held in the value
		/// must match up.
		/// </param>
		private void SavePropertyItems(string strNamespace, int iInstanceID, Dictionary<string, PropertyItem> dictPropertyItems) {
			// Verify strNamespace
			if (string.IsNullOrEmpty(strNamespace)) {
				throw new ArgumentException("Namespace cannot be null or empty");
			}

			// Verify dictPropertyItems
			if ((dictPropertyItems == null) ||
				((dictPropertyItems != null) && (dictPropertyItems.Count == 0))) {
				throw new ArgumentException("The parameter dictPropertyItems cannot be null or empty");
			}

			// Hold DataRows to be inserted into the property_item table
			List<DataRow> lstDataRowToBeInserted = new List<DataRow>();
			// Hold property items to be updated along with the new property item data.
			// Keyed by property_item_id.
			Dictionary<int, PropertyItem> dictPropertyItemsToBeUpdated = new Dictionary<int, PropertyItem>();
			// Hold PropertyMeta instances that need to be added for the Property Items that
			// are New (not already in the database).
			List<PropertyMeta> lstPropertyMetaToBeAdded = new List<PropertyMeta>();
			// Hold DataRows to be inserted into the property_meta table. Keyed by name of
			// the property meta for easy association for these rows once the rows are finally
			// entered in the table.
			Dictionary<string, DataRow> dictDataRowsToBeInsertedIntoPropertyMeta = new Dictionary<string, DataRow>();
			// Hold Property Item IDs that match default values and need to be deleted
			// from the database.
			List<int> lstDataRowsToBeDeleted = new List<int>();

			// Create temporary table holding the information from the database deemed necessary
			string strTempTableName = "property_item_meta_join_table";
			// The join results go into a separate table in the same DataSet so that BaseTable
			// holds only property_item rows; the table is removed again below, so the name is free
			// for the next call.
			DataSet.Tables.Add(strTempTableName);

			// Populate the table.
			LoadTempTableByNamespaceNameInstanceIDPropertyItems(strTempTableName, strNamespace, iInstanceID, dictPropertyItems);

			// Iterate through the dictionary of properties
			foreach (KeyValuePair<string, PropertyItem> pair in dictPropertyItems) {
				// Locate a row that contains the current property item by iterating
				// through the temp table.
				DataRow matchedRow = null;
				// Linear scan per item: for n items and m joined rows this costs n*m comparisons,
				// which is fine for the small per-namespace sets passed here.
				foreach (DataRow propertyItemRow in DataSet.Tables[strTempTableName].Rows) {
					string strName = GetString("name", propertyItemRow);

					// If the names match, we have found our matching row.
					if (!string.IsNullOrEmpty(strName) && strName.Equals(pair.Key)) {
						matchedRow = propertyItemRow;
						break;
					}
				}

				// If no matching rows are found for the property item, this is a
				// new property item being set so it needs to be added to the
				// property_item table.
				// (Ready to be inserted into the database but first some verification
				// needs to occur before we verify that the property meta is in
				// the database. If it is not, it needs to be added.)
				if (matchedRow == null) {
					// Check for existence of PropertyMeta
					PropertyMeta propMeta = pair.Value.PropertyMeta;
					// Only a new item needs its meta, since the meta may have to be created before
					// the item row can reference it.
					if (propMeta == null) {
						throw new ArgumentException("Can not add property item without property meta");
					}
					// Add property meta if it has not been marked as a property meta that needs
					// to be added already.
					if (lstPropertyMetaToBeAdded.Contains(propMeta) == false) {
						// Check properties on PropertyMeta (Should match the provided
						// 'strNamespace' but we need to check for extra certainty)
						if (propMeta.Namespace != strNamespace) {
							throw new ArgumentException("The provided namespace and the new PropertyMeta namespace differs.");
						}

						// Contains uses PropertyMeta equality, so two items sharing one meta
						// object queue it only once.
						lstPropertyMetaToBeAdded.Add(propMeta);
					}

					// Add new row. If the property meta is already present in the database,
					// its database id will be established later, but the detail is postponed
					// until after PropertyMeta has been 'checked'.
					object oPropertyItemValue = pair.Value.Value;
					// property_meta_id is left unset here because a meta added in this call has no
					// database id until SavePropertyMetas runs inside the transaction.
					DataRow newDatarow = BaseTable.NewRow();
					SetInteger(newDatarow, "instance_id", iInstanceID);
					SetString(newDatarow, "value", ConvertToSQLString(oPropertyItemValue));
					// Keyed by meta name; the caller's dictionary is keyed by the same name, so
					// Add cannot see a duplicate within one namespace.
					dictDataRowsToBeInsertedIntoPropertyMeta.Add(propMeta.Name, newDatarow);
				} else {
					// A row matching the property item was found.

					// Check value
					object pair_Value = pair.Value.Value;

					// A null default means any value is stored, because nothing can equal a
					// missing default.
					object oDefaultValue = null;
					if (!matchedRow.IsNull("default_value")) {
						oDefaultValue = GetValueData(matchedRow, null, "default_value", "type");
					}


					// Check to see if the property item is locked to its instance id by
					// checking the instance_id of the row.
					// A rule: If the instance_id is null and the default value equals the
					// new value, we fail to set the value.

					if (matchedRow.IsNull("instance_id")) {
						// Do a save on the new value, only if the new value IS different from
						// the default. Meaning:
						//		If DEFAULT value is NULL OR IS NOT equal to the NEW value, DO SET.
						if ((oDefaultValue == null || !oDefaultValue.Equals(pair_Value)) || oDefaultValue == null) {
							DataRow newDatarow = BaseTable.NewRow();
							SetInteger(newDatarow, "instance_id", iInstanceID);
							SetString(newDatarow, "value", ConvertToSQLString(pair_Value));
							int iMetaID = GetInteger("property_meta_id", matchedRow);
							SetInteger(newDatarow, "property_meta_id", iMetaID);
							lstDataRowToBeInserted.Add(newDatarow);
						}
					} else {
						// The instance already has a row: it is deleted if the new value equals
						// the default, updated if it differs from the stored value, and otherwise
						// left alone.
						int iPropertyItemID = this.GetInteger("property_item_id", matchedRow);

						// Check to see if the property item is now considered a default value
						// for this property item. First the property item id has to be 
						// established, then the value is checked in the temp table, before
						// the property item is marked as on the list of property items to be
						// deleted.
						if ((oDefaultValue != null) && (oDefaultValue.Equals(pair_Value))) {
							// The property item now matches the default so it should be deleted.
							lstDataRowsToBeDeleted.Add(iPropertyItemID);
						} else {
							object oValue = GetValueData(matchedRow, null, "value", "type");
							// A stored value that reads back as null triggers an update only
							// when the new value is not null.
							if (oValue == null ? pair_Value != null : !oValue.Equals(pair_Value)) {
								if (dictPropertyItemsToBeUpdated.ContainsKey(iPropertyItemID) == false) {
									dictPropertyItemsToBeUpdated.Add(iPropertyItemID, pair.Value);
								}
							}
						}
					}
				}
			}

			// The temp table is no longer needed.
			DataSet.Tables.Remove(strTempTableName);

			// All logic based on checking the temp table and all actions done while
			// iterating in relation to these precalculated variables are now handled.
			// Preparing for saving the new property items.

			using (AutoTransaction at = new AutoTransaction()) {
				// Save PropertyMeta if needed. Saving it before the other actions are performed
				// because we need the instance id generated.
				if (lstPropertyMetaToBeAdded.Count > 0) {
					// Metas must be saved first, because the new item rows look up their
					// property_meta_id by namespace and name below.
					PropertyMetaWriter pmw = new PropertyMetaWriter();
					pmw.SavePropertyMetas(lstPropertyMetaToBeAdded);
				}
				// Handle new property items
				if (dictDataRowsToBeInsertedIntoPropertyMeta.Count > 0) {
					foreach (KeyValuePair<string, DataRow> pair in dictDataRowsToBeInsertedIntoPropertyMeta) {
						// Throws DatabaseException if the meta is still missing, which rolls back
						// the whole transaction.
						int iPropertyMetaID = GetPropertyMetaIDByNamespaceName(strNamespace, pair.Key);
						SetInteger(pair.Value, "property_meta_id", iPropertyMetaID);
						BaseTable.Rows.Add(pair.Value);
					}
					// Save all proposed changes so far.
					this.Update();
				}
				// Handle updated property items
				if (dictPropertyItemsToBeUpdated.Count > 0) {
					// Load the data table with the matched property items
					this.LoadByPropertyItemIDs(new List<int>(dictPropertyItemsToBeUpdated.Keys));
					// Only rows whose ids were queued are changed, even if BaseTable still holds
					// earlier rows.
					foreach (DataRow rowToBeUpdated in BaseTable.Rows) {
						int iPropertyItemID = GetInteger("property_item_id", rowToBeUpdated);
						if (dictPropertyItemsToBeUpdated.ContainsKey(iPropertyItemID) == true) {
							object oValue = dictPropertyItemsToBeUpdated[iPropertyItemID].Value;
							SetString(rowToBeUpdated, "value", ConvertToSQLString(oValue));
						}
					}
					// Save proposed changes.
					this.Update();
				}
				// Handle deleted property items
				if (lstDataRowsToBeDeleted.Count > 0) {
					this.LoadByPropertyItemIDs(lstDataRowsToBeDeleted);
					// Every row in BaseTable is deleted, so this relies on BaseTable holding only
					// the rows loaded for lstDataRowsToBeDeleted at this point.
					foreach (DataRow rowToBeDeleted in BaseTable.Rows) {
						rowToBeDeleted.Delete();
					}
					// Save proposed changes.
					this.Update();
				}
				// Handle new property items
				if (lstDataRowToBeInserted.Count > 0) {
					foreach (DataRow rowToBeInserted in lstDataRowToBeInserted) {
						// These rows already carry property_meta_id from the existing meta, so no
						// lookup is needed.
						BaseTable.Rows.Add(rowToBeInserted);
					}
					// Save changes
					this.Update();
				}
				// Without Commit, disposing the AutoTransaction leaves the earlier Update calls
				// uncommitted.
				at.Commit();
			}
		}
		/// <summary>
		/// Given a collection of PropertyItem objects that are associated with
		/// a given instance, this function will save the propertyItems to the database.
		/// </summary>
		/// <remarks>The property items are grouped by the namespace of their
		/// property meta and each group is saved separately.</remarks>
		/// <param name="iInstanceID">The instance of the given instance that
		/// we're going to be setting property items for.</param>
		/// <param name="propertyItems">Property items to set for the given instance.</param>
		public void SavePropertyItems(int iInstanceID, IEnumerable<PropertyItem> propertyItems) {
			// An empty sequence passes this check and saves nothing, since no namespace group is
			// built.
			if (propertyItems == null) {
				throw new ArgumentException("The parameter propertyItems cannot be null");
			}

			// Dictionary holding the 'namespaces' which should relate to the nearest
			// level beneath devices.
			Dictionary<string, Dictionary<string, PropertyItem>> dictNamespaceToPropertyItem =
				new Dictionary<string, Dictionary<string, PropertyItem>>();

			// Iterate through the list gathering information regarding
			// each property item in the list
			foreach (PropertyItem propItem in propertyItems) {
				if (propItem.PropertyMeta == null) {
					throw new ArgumentException("Can not add property item without property meta");
				}

				// Check if the namespace property on the target PropertyMeta is not empty
				if (string.IsNullOrEmpty(propItem.PropertyMeta.Namespace) == true) {
					throw new ArgumentException("Property item's property meta Namespace is null or empty.");
				}

				// Check if the name property on the target PropertyMeta is not empty
				if (string.IsNullOrEmpty(propItem.PropertyMeta.Name) == true) {
					throw new ArgumentException("Property item's property meta Name is null or empty.");
				}

				// Add (or update) PropertyItem structure
				if (dictNamespaceToPropertyItem.ContainsKey(propItem.PropertyMeta.Namespace) == false) {
					// Add new namespace
					Dictionary<string, PropertyItem> dictTempKeyToPropItem =
						new Dictionary<string, PropertyItem>();
					// Indexer assignment means a later item with the same namespace and name
					// replaces an earlier one: the last item wins.
					dictTempKeyToPropItem[propItem.PropertyMeta.Name] = propItem;
					dictNamespaceToPropertyItem[propItem.PropertyMeta.Namespace] =
						dictTempKeyToPropItem;
				} else {
					// Add/Update new value to namespace
					dictNamespaceToPropertyItem[propItem.PropertyMeta.Namespace]
						[propItem.PropertyMeta.Name] = propItem;
				}
			}


			// Step through namespace keys looking to get the propItems dictionary
			// and then pass along to the helper function SavePropertyItems.
			foreach (KeyValuePair<string, Dictionary<string, PropertyItem>> pair in dictNamespaceToPropertyItem) {
				// Each namespace is saved in its own call and its own transaction, so a failure in
				// one namespace does not undo namespaces already saved.
				SavePropertyItems(pair.Key, iInstanceID, pair.Value);
			}
		}

		///<summary>
		///Save one property item.
		///</summary>
		public void SavePropertyItem(int iInstanceID, PropertyItem propertyItem) {
			if (propertyItem == null) {
				throw new ArgumentException("The parameter propertyItem cannot be null");
			}
			List<PropertyItem> ppis = new List<PropertyItem>();
			ppis.Add(propertyItem);
			SavePropertyItems(iInstanceID, ppis);
		}

		/// <summary>
		/// Given an instance id and a PropertyItem data structure describing a
		/// property item, removes the property item from the database.
		/// </summary>
		/// <param name="iInstanceID">int containing the instance id of the property
		/// item to be removed.</param>
		/// <param name="propItem">PropertyItem containing property meta information
		/// for the PropertyItem to be requested removed from the database.</param>
		public void RemovePropertyItem(int iInstanceID, PropertyItem propItem) {
			// Verify propItem
			if (propItem == null) {
				throw new ArgumentException("The parameter propItem cannot be null");
			}

			// Verify propItem.PropertyMeta
			if (propItem.PropertyMeta == null) {
				throw new ArgumentException("The parameter propItem.PropertyMeta cannot be null");
			}

			// Create temporary table holding the information from the database deemed necessary
			string strTempTableName = "property_item_meta_join_table";
			// Adding a table with a name already in the DataSet throws, so the temp table must be
			// removed before the method returns normally.
			DataSet.Tables.Add(strTempTableName);

			// Populate the table.
			LoadTempTableByInstanceIDNameNamespace(strTempTableName, iInstanceID, propItem.PropertyMeta.Name, propItem.PropertyMeta.Namespace);

			// Analyze the contents in the temp table.
			if (DataSet.Tables[strTempTableName].Rows.Count != 0) {
				// The join filters on one instance, name and namespace, so more than one row means
				// duplicate item rows for the same meta.
				if (DataSet.Tables[strTempTableName].Rows.Count > 1) {
					// Can't be more than one entry, something is wrong here.
					throw new DatabaseException("More than one property item matched the instance ID, name and namespace");
				}

				// Get property item ID from the table and load it into the property item table.
				int iPropItemID = this.GetInteger("property_item_id", DataSet.Tables[strTempTableName].Rows[0]);

				// A meta with no item for this instance yields a null property_item_id from the
				// outer join; the positive check skips the delete in that case.
				if (iPropItemID > 0) {
					// Load the property item into the table...
					this.LoadByPropertyItemID(iPropItemID);

					// Check that only one item was pulled.
					if (this.BaseTable.Rows.Count == 1) {
						// Delete the only row, leaving none in the database.
						this.BaseTable.Rows[0].Delete();
					}
				}
			}

			// Temp table no longer needed.
			DataSet.Tables.Remove(strTempTableName);

			// try to save to datasource.
			try {
				this.Update();
			} catch (Exception e) {
				m_nlog.ErrorException(e.GetType().ToString(), e);
				m_nlog.Error("Error adding property items.");
				// `throw e` resets the stack trace to this line; the logged exception still holds
				// the original trace.
				throw e;
			}
		}

		/// <summary>
		/// Given instance id and a property meta, removes a property item
		/// from the database.
		/// </summary>
		/// <param name="iInstanceID">int containing the instance id of the
		/// property item to be removed.</param>
		/// <param name="strName">The name of the PropertyMeta being requested removed.</param>
		/// <param name="strNamespace">The namespace of the PropertyMeta being reqeusted removed.</param>
		public void RemovePropertyItem(int iInstanceID, string strName, string strNamespace) {
			// Verify strName
			if (string.IsNullOrEmpty(strName) == true) {
				throw new ArgumentException("Parameter strName cannot be null or empty");
			}

			// Verify strNamespace
			if (string.IsNullOrEmpty(strNamespace) == true) {
				throw new ArgumentException("Parameter strNamespace cannot be null or empty");
			}

			// Create temporary table holding the information from the database deemed necessary
			string strTempTableName = "property_item_meta_join_table";
			DataSet.Tables.Add(strTempTableName);

			// Populate the table.
			LoadTempTableByInstanceIDNameNamespace(strTempTableName, iInstanceID, strName, strNamespace);

			// Analyze the contents in the temp table.
			if (DataSet.Tables[strTempTableName].Rows.Count != 0) {
				// Same rule as the overload that takes a PropertyItem: at most one item per
				// instance, name and namespace.
				if (DataSet.Tables[strTempTableName].Rows.Count > 1) {
					// Can't be more than one entry, something is wrong here.
					throw new DatabaseException("More than one property item matched the instance ID, name and namespace");
				}

				// Get property item ID from the table and load it into the property item table.
				int iPropItemID = this.GetInteger("property_item_id", DataSet.Tables[strTempTableName].Rows[0]);

				if (iPropItemID > 0) {
					// Load the property item into the table...
					this.LoadByPropertyItemID(iPropItemID);

					// Check that only one item was pulled.
					if (this.BaseTable.Rows.Count == 1) {
						// Delete the only row, leaving none in the database.
						this.BaseTable.Rows[0].Delete();
					}
				}
			}

			// Temp table no longer needed.
			DataSet.Tables.Remove(strTempTableName);

			// try to save to datasource.
			try {
				this.Update();
			} catch (Exception e) {
				m_nlog.ErrorException(e.GetType().ToString(), e);
				m_nlog.Error("Error adding property items.");
				throw e;
			}
		}

		/// <summary>
		/// Load function used by other functions to pull a row in the property item
		/// table by property item ID.
		/// </summary>
		/// <param name="iPropertyItemID">Integer holding the property item ID that
		/// should be loaded into the property item DataTable.</param>
		private void LoadByPropertyItemID(int iPropertyItemID) {
			// The id is an int, so concatenating it adds only digits to the SQL text.
			string strSQL = "SELECT * FROM property_item WHERE property_item_id=" + iPropertyItemID;
			this.Fill(strSQL);
		}

		/// <summary>
		/// Load function used by other functions to pull rows in the property item
		/// table by property item IDs.
		/// </summary>
		/// <param name="lstPropertyItemIDs">Integer holding the list of property item IDs
		/// that should be loaded into the property item DataTable.</param>
		private void LoadByPropertyItemIDs(List<int> lstPropertyItemIDs) {
			if ((lstPropertyItemIDs == null) ||
				((lstPropertyItemIDs != null) && (lstPropertyItemIDs.Count == 0))) {
				throw new ArgumentException("The parameter lstPropertyItemIDs cannot be null or empty");
			}

			// Throws on an empty list because "IN ()" is not valid SQL.
			string strInSQL = DAOBase.BuildWhereInSQLString<int>(lstPropertyItemIDs);
			string strSQL = "SELECT * FROM property_item WHERE property_item_id IN " + strInSQL;
			this.Fill(strSQL);
		}

		/// <summary>
		/// Helper function to load an temporary table with information 
		/// about the property meta and how they relate to the specific instance,
		/// in instanced id, given the namespace that we're looking for and the 
		/// collection of property items.
		/// </summary>
		/// <param name="strTempTableName">Name of the temporary table we are going
		/// to be populating with the requested data.</param>
		/// <param name="strNamespace">The string describing the namespace we are 
		/// inquiring about.</param>
		/// <param name="iInstanceID">The iInstanceID of the inquiry.</param>
		/// <param name="dictPropertyItems">Dictionary of property items contains
		/// PropertyItem objects which in turn contains PropertyMeta objects. The
		/// names of the property meta within these property items are used as 
		/// the basis for the set we need to inquire about, in namespace with
		/// the PropertyMeta instances.</param>
		private void LoadTempTableByNamespaceNameInstanceIDPropertyItems(string strTempTableName, string strNamespace, int iInstanceID, Dictionary<string, PropertyItem> dictPropertyItems) {
			// Verify strTempTableName
			if (string.IsNullOrEmpty(strTempTableName)) {
				throw new ArgumentException("The parameter strTempTableName cannot be null or empty");
			}

			// Verify strNamespace
			if (string.IsNullOrEmpty(strNamespace)) {
				throw new ArgumentException("The parameter strNamespace cannot be null or empty");
			}

			// Verify dictPropertyItems
			if ((dictPropertyItems == null) ||
				((dictPropertyItems != null) && (dictPropertyItems.Count == 0))) {
				throw new ArgumentException("The parameter dictPropertyItems cannot be null or empty");
			}

			string strInSQL = DAOBase.BuildWhereInSQLString<string>(dictPropertyItems.Keys);
			// The instance filter sits inside the derived table, not in the WHERE clause, so metas
			// with no item for this instance still come back with null item columns instead of
			// being dropped.
			string strSQL = "SELECT pm.property_meta_id, pm.name, pm.namespace, pm.default_value, pm.type, pi.property_item_id, pi.instance_id, pi.value FROM property_meta pm LEFT OUTER JOIN (SELECT property_item_id, instance_id, value, property_meta_id FROM property_item WHERE instance_id=" + iInstanceID +
					") pi ON pi.property_meta_id=pm.property_meta_id WHERE pm.namespace='" + DAOBase.EscapeString(strNamespace) + "' AND pm.name IN " + strInSQL;
			this.Fill(strSQL, strTempTableName);
		}

		/// <summary>
		/// Helper function to load an temporary table with information 
		/// about the property meta and how they relate to the specific instance,
		/// in instanced id, given the namespace and the name that we're looking for.
		/// </summary>
		/// <param name="strTempTableName">Name of the temporary table we are going
		/// to be populating with the requested data.</param>
		/// <param name="iInstanceID">The iInstanceID of the inquiry.</param>
		/// <param name="strName">String which represents the name of the PropertyMeta
		/// that we're trying to inquire about.</param>
		/// <param name="strNamespace">The string describing the namespace we are 
		/// inquiring about.</param>
		private void LoadTempTableByInstanceIDNameNamespace(string strTempTableName, int iInstanceID, string strName, string strNamespace) {
			// Verify strTempTableName
			if (string.IsNullOrEmpty(strTempTableName) == true) {
				throw new ArgumentException("The parameter strTempTableName cannot be null or empty");
			}

			// Verify strName
			if (string.IsNullOrEmpty(strName)) {
				throw new ArgumentException("The name cannot be null or empty");
			}
			// Verify strNamespace
			if (string.IsNullOrEmpty(strNamespace)) {
				throw new ArgumentException("The namespace cannot be null or empty");
			}

			// Same outer-join shape as the namespace query, so a missing item shows up as null
			// property_item_id instead of no row.
			string strSQL = "SELECT pm.property_meta_id, pm.name, pm.namespace, pm.default_value, pm.type, pi.property_item_id, pi.instance_id, pi.value FROM property_meta pm LEFT OUTER JOIN (SELECT property_item_id, instance_id, value, property_meta_id FROM property_item WHERE instance_id=" + iInstanceID +
					") pi ON pi.property_meta_id=pm.property_meta_id WHERE pm.namespace='" + DAOBase.EscapeString(strNamespace) + "' AND pm.name='" +
							DAOBase.EscapeString(strName) + "'";
			this.Fill(strSQL, strTempTableName);
		}

		/// <summary>
		/// Utility function to pull only the needed information (the property meta ID)
		/// about a namespace and name for a property meta.
		/// </summary>
		/// <param name="strNamespace">String containing the namespace to be filtered.</param>
		/// <param name="strName">String containing an exact name of a property meta.</param>
		/// <returns>The id property of the associated property meta.</returns>
		private int GetPropertyMetaIDByNamespaceName(string strNamespace, string strName) {
			// Verify strNamespace
			if (string.IsNullOrEmpty(strNamespace)) {
				throw new ArgumentException("The parameter strNamespace cannot be null or empty");
			}

			// Verify strName
			if (string.IsNullOrEmpty(strName)) {
				throw new ArgumentException("The parameter strName cannot be null or empty");
			}

			// -1 is never returned; a missing meta throws below.
			int iPropertyMetaID = -1; // The (to be determined) return value.

			string strSQL = "SELECT property_meta_id FROM property_meta WHERE namespace='" + DAOBase.EscapeString(strNamespace) + "' AND name='" + DAOBase.EscapeString(strName) + "'";

			object oPropertyMetaIDResult = this.ExecuteScalar(strSQL);

			if (oPropertyMetaIDResult != null) {
				// Extract property meta id.
				iPropertyMetaID = (int)oPropertyMetaIDResult;
			} else {
				// Can't fail to find a property meta id, something is very wrong.
				throw new DatabaseException("Property meta ID was not found for namespace '" + strNamespace + "' and name '" + strName + "'");
			}

			return iPropertyMetaID;
		}
	}
}
