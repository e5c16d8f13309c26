/*
 * Wraps one msg_field row for editing, with each property reading or writing a column of
 * BaseDataRow. The two load methods fill that row from either the live rows or the soft-deleted
 * ones. Update writes the row back inside a transaction.
 */
using System;
using System.Data;

using Privitix.DAO;


namespace Privitix.Message.DAO
{
	public abstract class MessageFieldWrapperWriterDAOSQL : DAOItem
	{						
		public MessageFieldWrapperWriterDAOSQL() : base("msg_field") {}

		public string Name 
		{
			set { SetString(BaseDataRow, "name", value); }
			get { return GetString("name", BaseDataRow); }
		}

		public string Description 
		{
			set { SetString(BaseDataRow, "description", value); }
			get { return GetString("description", BaseDataRow); }
		}

		public int NamespaceId 
		{
			set { SetInteger(BaseDataRow, "msg_ns_id", value); }
			get { return GetInteger("msg_ns_id", BaseDataRow); }
		}

		public Type FieldType 
		{
			// The type is stored as its ToString text and read back with Type.GetType.
			// Type.GetType returns null for names it cannot resolve, such as a type outside the
			// calling assembly and mscorlib that was stored without its assembly name.
			set { SetString(BaseDataRow, "type", value.ToString()); }
			get { return Type.GetType(GetString("type", BaseDataRow)); }
		}

		public string UnitName 
		{
			set { SetString(BaseDataRow, "unit_name", value); }
			get { return GetString("unit_name", BaseDataRow); }
		}

		public string LocaleKey 
		{
			set { SetString(BaseDataRow, "localization_key", value); }
			get { return GetString("localization_key", BaseDataRow); }
		}

		public string NameLocaleKey 
		{
			set { SetString(BaseDataRow, "name_localization_key", value); }
			get { return GetString("name_localization_key", BaseDataRow); }
		}

		public string Kind 
		{
			set { SetString(BaseDataRow, "kind", value); }
			get { return GetString("kind", BaseDataRow); }
		}

		public bool Deleted
		{
			get {return GetBool("deleted", BaseDataRow);}
			set {SetBool(BaseDataRow, "deleted", value);}
		}

		public override void LoadByID(int iID)
		{
			// Build the query needed to select this row
			string strQuery = "SELECT * FROM " + BaseTableName + " WHERE msg_field_id=" + iID + " AND (deleted IS NULL OR deleted = 0)";

			// Call the method needed to execute it and load the row into DataSet
			Fill(strQuery);
		}

		/// <summary>
		/// Finds only rows with deleted = 1, the counterpart of LoadByID, which skips them.
		/// </summary>
		public void LoadMarkedDeletedByID(int iID)
		{
			// Build the query needed to select this row
			string strQuery = "SELECT * FROM " + BaseTableName + " WHERE msg_field_id=" + iID + " AND deleted = 1";

			// Call the method needed to execute it and load the row into DataSet
			Fill(strQuery);
		}

		public override void Update()
		{
			using (AutoTransaction t = new AutoTransaction())
			{
				// When the row is marked for deletion, dictionary entries that output this field
				// are removed first, in the same transaction as the row itself.
				if (ID > 0 && BaseDataRow.RowState == DataRowState.Deleted)
				{
					ExecuteNonQuery("DELETE FROM msg_field_dictionary_entry WHERE out_msg_field_id = " + ID);
				}

				base.Update();
				t.Commit();
				// Runs only after Commit succeeds, so an exception from base.Update or Commit
				// skips it.
				MessageFieldReader.GetReader().Reset();
			}
		}
	}
}
