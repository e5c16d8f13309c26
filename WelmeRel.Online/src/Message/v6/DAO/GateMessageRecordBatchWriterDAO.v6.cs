/*
 * Collects rows for gate_message_record_v6 from a track data key and a message record. Add splits
 * the key into track info ID and sequence and fills the data column that matches the type of the
 * record's original data.
 */
using System;
using System.Data;
using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message.v6.DAO
{
	public class GateMessageRecordBatchWriterDAOV6 : DAOList
	{

		public GateMessageRecordBatchWriterDAOV6() : base("gate_message_record_v6")
		{
		}

		public void Add(long trackDataID, GateMessageRecord record)
		{
			// Keys of zero or below are rejected before being split by TPKeyV6.ParseID.
			if(trackDataID <= 0)
				throw new ArgumentException("trackDataID");
			if(record == null)
				throw new ArgumentNullException("record");
			
			TPKeyV6 key = TPKeyV6.ParseID(trackDataID);
			DataRow dataRow = BaseTable.NewRow();

			SetInteger(dataRow, "track_info_id", key.TrackInfoID);
			SetInteger(dataRow, "sequence_num", key.Sequence);

			SetInteger(dataRow, "msg_field_id", record.Field.ID);
			SetBool(dataRow, "save_changes_only", record.SaveChangesOnly);

			// The type and value come from OriginalRecord, not from the record itself; for types
			// other than Boolean, Double and String, every data column is left unset.
			Type fieldType = record.OriginalRecord.RecordData.DataType;
			if (fieldType.Equals(typeof(Boolean)))
			{
				SetBool(dataRow, "data_bool", (bool)record.OriginalRecord.RecordData.Data);
			}
			else if (fieldType.Equals(typeof(Double)))
			{
				SetDouble(dataRow, "data_double", (double)record.OriginalRecord.RecordData.Data);
			}
			else if (fieldType.Equals(typeof(String)))
			{
				var str = (string)record.OriginalRecord.RecordData.Data;
				// Longer text is cut to its first 255 characters, so a 300-character string is
				// stored as its first 255.
				if(str.Length <= 255)
				{
					SetString(dataRow, "data_text", str);
				}
				else
				{
					SetString(dataRow, "data_text", str.Substring(0, 255));
				}
			}
			
			BaseTable.Rows.Add(dataRow);
		}

		protected override bool UpdateBatch(string strTableName)
		{
			// Returns true without doing any work here.
			return true;
		}

		protected override Type GetItemType()
		{
			throw new NotSupportedException();
		}
		
		protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
		{
		}

	}

}
