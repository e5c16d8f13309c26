using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;

namespace Privitix.Directory.DAO {
	/// <summary>
	/// DAO Class for setting values. This is a basic class only
	/// allowing you do load values using exact ValueName, that
	/// inherited classes can use.
	/// </summary>
	public abstract class SettingsDAOSQL : DAOList {
		private const string m_strTableName = "settings";

		protected override bool DisablePoolingOnDataSetAccess {
			get { return true; }
		}

		/// <summary>
		/// Namespace for this SettingsDAO
		/// If collection has been loaded, calling SetSettingsItem with another namespace will throw exception
		/// </summary>
		public virtual string Namespace {
			get { return m_strNamespace; }
			set { m_strNamespace = value; }
		}
		private string m_strNamespace = null;

		private int m_iTmpID = -1;

		/// <summary>
		/// Constructor
		/// </summary>
		public SettingsDAOSQL() : base(m_strTableName, true) {

		}

		/// <summary>
		/// Sets the settings value
		/// </summary>
		/// <param name="strValueName">ValueName</param>
		/// <param name="oValue">The value to be set</param>
		/// <param name="strDescription">Description of the value</param>
		public virtual void SetValue(string strValueName, object oValue, string strDescription) {
			SetValue(strValueName, oValue, strDescription, false);
		}

		/// <summary>
		/// Sets the settings value
		/// </summary>
		/// <param name="strValueName">ValueName</param>
		/// <param name="oValue">The value to be set</param>
		/// <param name="strDescription">Description of the value</param>
		/// <param name="bVisible"></param>
		public virtual void SetValue(string strValueName, object oValue, string strDescription, bool bVisible) {
			if (Namespace == null)
				throw new InvalidOperationException("No namespace loaded");

			DataRow dr = FindRow(strValueName, null);
			if (dr == null) {
				dr = BaseTable.NewRow();
				// Temporary ids count down from -2, so a new row never takes the id of a stored
				// setting. The same id is passed to NewValue to link the specialised row.
				SetInteger(dr, "setting_id", --m_iTmpID);
				SetString(dr, "bo_type", BOTypeObject.ToString());
				SetString(dr, "namespace", Namespace);
				SetString(dr, "value_name", strValueName);
				SetBool(dr, "visible", bVisible);
				SetValueDataAndType(dr, oValue, "value_data", "value_type");
				SetString(dr, "description", strDescription);
				BaseTable.Rows.Add(dr);
				// NewValue runs after the settings row has been added, so the subclass row refers
				// to a parent that is already in the table.
				NewValue(m_iTmpID);
			}
			else {
				SetValueDataAndType(dr, oValue, "value_data", "value_type");
				// A null description leaves the stored description as it is, so an update with no
				// description keeps the old text.
				if (strDescription != null)
					SetString(dr, "description", strDescription);
			}
			// Marks the cached item list as stale. Count, the indexer and GetValue rebuild it on
			// the next read when pooling is off.
			m_bValuesDirty = true;
		}

		/// <summary>
		/// Sets the settings value
		/// </summary>
		/// <param name="settingsItem">Item to be set</param>
		public virtual void SetSettingsItem(SettingsItem settingsItem) {
			//-- SettingsItem has no BOType, but if the SettingsItem came from PBResult.GetSettings() BOType has been set. --
			//-- If not set search is done for settings with BOType=''. --
			if (settingsItem.BOType.ToLower() != this.BOTypeObject.ToString().ToLower()) {
				throw new ArgumentException("SettingsItem BOType can not differ from the DAOList BOTypeObject");
			}

			// The namespace is compared with case, so it must match exactly, unlike FindRow, which
			// ignores case.
			if (Namespace != settingsItem.Namespace)
				throw new InvalidOperationException(String.Format("Cannot set value for Namespace {0} when collection is loaded for Namespace {1}", settingsItem.Namespace, Namespace));

			SetValue(settingsItem.key, settingsItem.value, settingsItem.Description, settingsItem.Visible);
		}

		/// <summary>
		/// When the base table has an item inserted.
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e) {
			// Only rows of the settings table go to the base handler. Rows of the linked
			// specialised tables are left out.
			if (e.Row.Table.TableName == m_strTableName) {
				base.OnRowInserted(e);
			}
		}

		/// <summary>
		/// Supplies IEnumerable
		/// </summary>
		/// <param name="iIndex"></param>
		/// <returns>object</returns>
		public override object this[int iIndex] {
			get {
				// When pooling is on, the list is not rebuilt here and may be stale until OnLoaded
				// runs.
				if (m_bValuesDirty && !PoolingEnabled) 
					m_RebuildValueList();
				return m_lstSettings[iIndex];
			}
			set { throw new Exception("The method or operation is not implemented."); }
		}

		/// <summary>
		/// Counts the unique values
		/// </summary>
		public override int Count {
			get {
				if (m_bValuesDirty && !PoolingEnabled) 
					m_RebuildValueList();
				return m_lstSettings.Count;
			}
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <param name="strValueName">Name of the value.</param>
		/// <param name="strBOType">Name of the Bo type.</param>
		/// <param name="typeCast">Type of the cast if needed to convert/parse value to another type then the one saved in DB.</param>
		/// <param name="oDefault">The default value to be used, incase we do not find anything in the dataset.</param>
		/// <returns>The value found, or the default value.</returns>
		public virtual object GetValue(string strValueName, string strBOType, Type typeCast, object oDefault) {
			object oValue = null;
			//--	Rebuild value list, if dirty	--
			if (m_bValuesDirty && !PoolingEnabled) 
				m_RebuildValueList();

			SettingsItem itm;
			// A stored null (a cleared value) reads as not set.
			if (m_TryFindItem(strValueName, Namespace, strBOType, typeCast, out itm) && itm.value != null) {
				// A stored value of another type is converted through its string form, for example
				// a stored "5" read as Int32.
				if (typeCast != null && typeCast != itm.value.GetType())
					oValue = GetTypedValue(itm.value.ToString(), typeCast.ToString());
				else {
					oValue = itm.value;
				}
			}
			else {
				// If no item is found, a non-null default is converted to typeCast. A null default
				// is returned as null.
				if (typeCast != null && oDefault != null) {
					oValue = Convert.ChangeType(oDefault, typeCast);
				}
				else {
					oValue = oDefault;
				}
			}

			return oValue;
		}

		/// <summary>
		/// Tries the find an item.
		/// </summary>
		/// <param name="strValueName">Name of the string value.</param>
		/// <param name="strNamespace"></param>
		/// <param name="strBOType">Type of the string B O.</param>
		/// <param name="typeCast">Type of the cast.</param>
		/// <param name="itemFound">The item found.</param>
		/// <returns>True if we find SettingsItem identified through strValueName and strBoTyoe</returns>
		private bool m_TryFindItem(string strValueName, string strNamespace, string strBOType, Type typeCast, out SettingsItem itemFound) {
			foreach (SettingsItem itm in m_lstSettings) {
				// Names, namespaces and BO types are compared without case. A null strBOType
				// matches any BO type.
				if (String.Compare(itm.key, strValueName, true) == 0 &&
					String.Compare(itm.Namespace, strNamespace, true) == 0 &&
					(strBOType==null || String.Compare(itm.BOType, strBOType, true) == 0)) {
						if (typeCast != null && itm.value != null && typeCast != itm.value.GetType()) {
							itemFound = itm;
							return true;
						}
						else {
							itemFound = itm;
							return true;
						}
				}
			}
			// On a miss, itemFound is set to a new empty item, so callers must check the return
			// value before using it.
			itemFound = new SettingsItem();
			return false;
		}

		/// <summary>
		/// Removes the value.
		/// </summary>
		/// <param name="strValueName">Name of the value.</param>
		public virtual void RemoveValue(string strValueName) {
			// Only the first matching row in the current namespace is deleted, and only within the
			// DataSet until it is saved.
			DataRow dr = FindRow(strValueName, null);
			if (dr != null) {
				dr.Delete();
			}
			m_bValuesDirty = true;
		}

		/// <summary>
		/// Removes all values with the supplied strValueName for all relevant Namespaces.
		/// </summary>
		/// <param name="strValueName">Name of the value.</param>
		public virtual void RemoveValues(string strValueName) {
			DataRow dr;
			// Each deleted row is skipped by FindRow, so the loop ends once every match in the
			// current namespace is marked deleted.
			while ((dr = FindRow(strValueName, null)) != null) {
				dr.Delete();
			}
			m_bValuesDirty = true;
		}

		/// <summary>
		/// Determines whether the value name is in the collection.
		/// </summary>
		/// <returns>True if value name is present in namespace</returns>
		public virtual bool ContainsValueName(string strValueName) {
			SettingsItem itm;
			return m_TryFindItem(strValueName, Namespace, null, null, out itm);
		}

		/// <summary>
		/// Finds the current value by name and settings type and namespace, defaults to Namespace.
		/// </summary>
		/// <param name="strValueName">Name of the value.</param>
		/// <param name="strBoType">Type of the string B O.</param>
		/// <returns>Row if found</returns>
		protected virtual DataRow FindRow(string strValueName, string strBoType) {
			return FindRow(strValueName, strBoType, Namespace);
		}

		/// <summary>
		/// Finds the current value by name and settings type and namespace.
		/// </summary>
		/// <param name="strNamespace"></param>
		/// <param name="strValueName">Name of the value.</param>
		/// <param name="strBoType">Type of the string B O.</param>
		/// <returns>Row if found</returns>
		protected virtual DataRow FindRow(string strValueName, string strBoType, string strNamespace) {
			DataRow row = null;

			foreach (DataRow tmpRow in BaseTable.Rows) {
				//-- Don't look in deleted rows. --
				if (tmpRow.RowState == DataRowState.Deleted) continue;

				if (String.Compare(GetString("namespace", tmpRow), strNamespace, true) == 0 &&
					String.Compare(GetString("value_name", tmpRow), strValueName, true) == 0 &&
					(strBoType==null || String.Compare(GetString("bo_type", tmpRow), strBoType, true) == 0)) {
						row = tmpRow;
						break;
				}
			}

			return row;
		}

		/// <summary>
		/// Abstract method that should be implemented to take care of the transportation of
		/// temporary SettingsIDs down to the server.
		/// </summary>
		protected abstract void NewValue(int iTmpID);

		/// <summary>
		/// Loads the setting by value name and namespace.
		/// </summary>
		/// <param name="strValueName">Name of the value.</param>
		/// <param name="strNamespace">Namespace</param>
		public virtual void LoadByValueNameAndNamespace(string strValueName, string strNamespace) {
			// Reset comes first, so a null name or namespace leaves an empty collection but still
			// sets Namespace.
			Reset();
			if (strValueName != null && strNamespace != null) {
				string strSQL =
					"SELECT s.* " +
					"FROM settings s " +
					"WHERE " +
					"s.bo_type='" + EscapeString(BOTypeObject.ToString()) + "' " +
					"AND s.namespace = '" + EscapeString(strNamespace) + "' " +
					"AND s.value_name = '" + EscapeString(strValueName) + "' ";
				Fill(strSQL, m_strTableName);
			}
			// Namespace is set even when nothing was loaded, so later SetValue calls work on the
			// new namespace.
			Namespace = strNamespace;
		}

		/// <summary>
		/// Loads all setting specified by namespace.
		/// </summary>
		/// <param name="strNamespace">Namespace</param>
		public virtual void LoadByNamespace(string strNamespace) {
			Reset();
			if (strNamespace != null) {
				string strSQL =
					"SELECT s.* " +
					"FROM settings s " +
					"WHERE " +
					"s.bo_type='" + EscapeString(BOTypeObject.ToString()) + "' " +
					"AND s.namespace = '" + EscapeString(strNamespace) + "' " +
					"ORDER BY s.namespace ASC";
				Fill(strSQL, m_strTableName);
			}
			Namespace = strNamespace;
		}

		/// <summary>
		/// List of all the settings
		/// </summary>
		private List<SettingsItem> m_lstSettings = new List<SettingsItem>();

		private bool m_bValuesDirty = false;

		/// <summary>
		/// Private method to walk the current table, and build a easily accessible
		/// value collection for use in GetValue related methods.
		/// </summary>
		private void m_RebuildValueList() {
			List<SettingsItem> tmpList = new List<SettingsItem>();
			foreach (DataRow tmp in DataSet.Tables[m_strTableName].Rows) {
				//-- Not interested in deleted rows --
				if (tmp.RowState == DataRowState.Deleted) continue;

				string strValueName = GetString("value_name", tmp);
				string strValueType = GetString("value_type", tmp);
				string strValueData = GetString("value_data", tmp);
				// A null value_data gives a null value, and the stored value_type string is kept
				// as the item type.
				object oValueData = (strValueData != null ? GetTypedValue(strValueData, strValueType) : null);
				int iSettingID = GetInteger("setting_id", tmp);
				string strBOType = GetString("bo_type", tmp);
				string strNamespace = GetString("namespace", tmp);
				string strDescription = GetString("description", tmp);
				bool bVisible = GetBool("visible", tmp);
				tmpList.Add(new SettingsItem(
					iSettingID,
					strValueName,
					(oValueData == null ? strValueType : oValueData.GetType().ToString()),
					oValueData,
					strDescription,
					strNamespace,
					new string[]{},
					strBOType,
					bVisible));
			}
			// The list is replaced as a whole, so a reader holding the old list never sees a
			// half-built one.
			m_lstSettings = new List<SettingsItem>(tmpList);
			m_bValuesDirty = false;
		}



		protected override Type GetItemType() {
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// This is called after each Fill. Only a load of the settings table rebuilds the list.
		/// </summary>
		protected override void OnLoaded(string strTableName) {
			if (strTableName == m_strTableName) {
				//-- When we have loaded values, rebuild value list --
				m_RebuildValueList();
			}
		}
	}
}
