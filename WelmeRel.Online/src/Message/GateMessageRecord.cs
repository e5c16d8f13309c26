using System;
using Privitix.Serialization;
using Privitix.Message;
using NLog;

namespace WelmeRel.Online.Message
{
	/// <summary>
	/// Base type for one field value sent with a position report. A record either holds the value
	/// as received (OriginalRecord is itself) or a calculated value that keeps a link to the record
	/// it replaced.
	/// </summary>
	[Serialize("gateMessageRecord")]
	public abstract class GateMessageRecord 
	{
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private bool m_bIsFromMessage = false;

		protected GateMessageRecord()
		{
		}

		[Obsolete()]
		public abstract long ID { get; }
		[Obsolete()]
		internal abstract void SetID(long lngID);

        [Obsolete("New track storage refers to TrackDataID property.")]
        public abstract long GateMessageID { get; }
        [Obsolete("New track storage refers to TrackDataID property.")]
        internal abstract void SetGateMessageID(long lngID);

		/// <summary>
		/// Key of the saved track point this record belongs to in the current track storage.
		/// </summary>
		public abstract long TrackDataID { get; }
        internal abstract void SetTrackDataID(long lngTrackDataID);

		[Serialize()]
		public abstract MessageField Field { get; }

		
		/// <summary>
		/// This must only be set true by WelmeRel Plugin developers for database operation performence reasons
		/// Records that only should be saved if other records of the message are saved should have this set to true.
		/// Records that should always be saved must be false and then the SaveFlag also must be false when adding 
		/// the record to the gatemessage that will be saved.
		/// </summary>
		[Serialize()]
		public abstract bool SaveChangesOnly { get; }

		[Obsolete("Used only by garmin plugin version 4.0.0.4255 or older")]
		public int OriginDeviceID{set {}}
		
		[Serialize()]
		public abstract RecordData RecordData {get;}
		public abstract GateMessageRecord OriginalRecord {get;}

		
		/// <summary>
		/// Has no effect when calling GateMessageWriter.Save
		/// The GateMessageRecord is assumed to not have any RecordData and should be added to the GateMessage
		/// to request another Plugin to save the RecordData. The RecordData is then filled
		/// so that information about the actual value can be retreived.
		/// </summary>
		public abstract bool Piggybacking
		{
			get; set;
		}

		/// <summary>
		/// Only has effect when calling GateMessageWriter.Save
		/// </summary>
		public abstract bool SaveFlag
		{ 
			get; set; 
		}

        public abstract bool Unchanged
        {
            get;
            set;
        }

		public abstract int TrackInfoID
		{
			get; internal set;
		}

		public abstract bool ScriptGenerated
		{
			get; internal set;
		}

        public abstract bool FromMessage
        {
            get; set;
        }

		/// <summary>
		/// Prints the received value and, for a calculated record, also its calculated value. Speed
		/// is rounded to two decimals, so 12.3456 shows as 12.35. A trailing " x" marks a record
		/// whose SaveFlag is false.
		/// </summary>
		public override string ToString()
		{
			string strName = this.Field.Name;
			object objValue = (OriginalRecord.RecordData != null) ? OriginalRecord.RecordData.Data : "null";
            if (strName == "Speed" && objValue is double)
			{
				objValue = Math.Round((double)objValue, 2);
			}
			
			object calculated = string.Empty;			
			// A record differs from its OriginalRecord only when it holds a calculated value.
			if( this != this.OriginalRecord )
			{
				calculated = ", calc: " +  ((this.RecordData.Data != null) ? this.RecordData.Data : "null");
			}
			return string.Format("({0}={1}{2}{3})", strName, objValue, (this.SaveFlag == true) ? "" : " x", calculated);
		}

		public static GateMessageRecord NewRecord(MessageField messageField, object value, bool bSaveChangesOnly)
		{
			RecordData r = ToRecordData(messageField, value);
			return new OriginalMessageRecord(messageField, r, false, bSaveChangesOnly);
		}
		
		public static GateMessageRecord NewRecord(MessageField messageField, object value)
		{
			return GateMessageRecord.NewRecord(messageField, value, false);
		}
		
		/// <summary>
		/// Wraps an existing record in a calculated record. The field is taken from that record, so
		/// the new value must match its type.
		/// </summary>
		internal static GateMessageRecord NewRecord(GateMessageRecord record, object value)
		{
			RecordData r = ToRecordData(record.Field, value);
			return new CalculatedMessageRecord(record, r);
		}

		/// <summary>
		/// Only bool, int, double, DateTime and string fields are supported. Any other field type
		/// throws NotSupportedException.
		/// </summary>
		protected static RecordData ToRecordData(MessageField messageField, object value)
		{
			try
			{
				RecordData recordData = null;
				// A value whose boxed type differs from the field type fails the unboxing cast,
				// for example an int for a double field. That failure is turned into an
				// InvalidOperationException that names both types.
				if (messageField.FieldType.Equals(typeof(bool))) recordData = new ValueTypeRecordData<bool>((bool)value);
				else if(messageField.FieldType.Equals(typeof(int))) recordData = new ValueTypeRecordData<int>((int)value);
				else if(messageField.FieldType.Equals(typeof(double))) recordData = new ValueTypeRecordData<double>((double)value);
				else if(messageField.FieldType.Equals(typeof(DateTime))) recordData = new ValueTypeRecordData<DateTime>((DateTime)value);
				else if(messageField.FieldType.Equals(typeof(string))) recordData = new TextRecordData((string)value);
				else throw new NotSupportedException(string.Format("GateMessageRecord does not support Type: '{0}'", value.GetType()));
				return recordData;
			}
			catch(InvalidCastException)
			{
				throw new InvalidOperationException(string.Format("Type mismatch creating GateMessageRecord '{0}' with value of type '{1}' and MessageField of type '{2}'", messageField.Name, value.GetType(), messageField.FieldType));
			}
		}
		/// <summary>
		/// Only the first non-null argument is used, in the order bool, double, DateTime, string,
		/// int. An int is used only when all the others are null. With all arguments null the
		/// result is null.
		/// </summary>
		protected static RecordData ToRecordData(bool? bValue, int? iValue, double? dblValue, string strValue, DateTime? dtValue)
		{
			RecordData recordData = null;
			if(bValue.HasValue) recordData = new ValueTypeRecordData<bool>((bool)bValue);
			else if(dblValue.HasValue) recordData = new ValueTypeRecordData<double>((double)dblValue);
			else if(dtValue.HasValue) recordData = new ValueTypeRecordData<DateTime>((DateTime)dtValue);
			else if(strValue != null) recordData = new TextRecordData(strValue);
			else if(iValue.HasValue) recordData = new ValueTypeRecordData<int>((int)iValue);
			return recordData;
		}
	}
}
