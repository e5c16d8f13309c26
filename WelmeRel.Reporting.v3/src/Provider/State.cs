using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Privitix.Collections;
using Privitix.Message;
using WelmeRel.Online.Message;

namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// The state of a provider at a checkpoint (the end of a processed day for one key, e.g. a
	/// user): column and resolution states and values the provider keeps, stored as XML in
	/// reportv3_data_provider_state.
	/// </summary>
	[XmlRoot("State")]
	public class State
	{
		private const string RECORDS = "records";
		private static readonly string[] VOLATILE_KEYS = { "FalseID", "TrackCount", "PrevTP" };

		private List<StateItem> m_lstItems = new List<StateItem>();

		[XmlArray("Items")]
		[XmlArrayItem("Item")]
		public List<StateItem> Items
		{
			get { return m_lstItems; }
			set { m_lstItems = value ?? new List<StateItem>(); }
		}

		/// <summary>
		/// When the state was written (MinValue: never, or dirty).
		/// </summary>
		[XmlIgnore]
		public DateTime ProcessTime { get; set; }

		/// <summary>
		/// True when nothing was stored for the checkpoint.
		/// </summary>
		[XmlIgnore]
		public bool IsEmpty
		{
			get { return m_lstItems.Count == 0; }
		}

		[XmlIgnore]
		public object this[string strKey]
		{
			get { return this[strKey, null]; }
			set { this[strKey, null] = value; }
		}

		[XmlIgnore]
		public object this[string strKey, string strCategory]
		{
			get
			{
				StateItem item = m_Find(strKey, strCategory);
				return item == null ? null : item.Value;
			}
			set
			{
				m_lstItems.RemoveAll(i => i.Key == strKey && i.Category == strCategory);
				if (value != null)
					m_lstItems.Add(new StateItem(strKey, strCategory, value));
			}
		}

		public void Clear()
		{
			m_lstItems.Clear();
		}

		/// <summary>
		/// Message records kept with the state.
		/// </summary>
		public IEnumerable<GateMessageRecord> GetRecords()
		{
			MessageFieldReader reader = MessageFieldReader.GetReader();
			foreach (StateItem item in m_lstItems.ToArray())
			{
				if (item.Category != RECORDS)
					continue;
				Pair<string, object> pair = item.Value as Pair<string, object>;
				if (pair == null)
					continue;
				MessageField? field = reader.FindMessageField(pair.First, MessageNamespace.GetDefaultNamespace());
				if (field.HasValue)
					yield return GateMessageRecord.NewRecord(field.Value, pair.Second);
			}
		}

		public void SaveRecords(IEnumerable<GateMessageRecord> records)
		{
			m_lstItems.RemoveAll(i => i.Category == RECORDS);
			foreach (GateMessageRecord record in records)
			{
				if (record == null || record.RecordData == null)
					continue;
				m_lstItems.Add(new StateItem(record.Field.ID.ToString(CultureInfo.InvariantCulture), RECORDS, new Pair<string, object>(record.Field.Name, record.RecordData.Data)));
			}
		}

		/// <summary>
		/// True when both states hold the same values (apart from bookkeeping values such as the
		/// provisional row and the track count).
		/// </summary>
		public bool Match(State other)
		{
			if (other == null)
				return false;
			Dictionary<string, string> diMine = m_Values(this);
			Dictionary<string, string> diOther = m_Values(other);
			if (diMine.Count != diOther.Count)
				return false;
			foreach (KeyValuePair<string, string> kvp in diMine)
			{
				string strOther;
				if (!diOther.TryGetValue(kvp.Key, out strOther) || strOther != kvp.Value)
					return false;
			}
			return true;
		}

		private static Dictionary<string, string> m_Values(State state)
		{
			Dictionary<string, string> diValues = new Dictionary<string, string>();
			foreach (StateItem item in state.m_lstItems)
			{
				if (item.Category == null && (Array.IndexOf(VOLATILE_KEYS, item.Key) >= 0 || (item.Key != null && item.Key.EndsWith("_FalseID"))))
					continue;
				diValues[item.Key + "\u0001" + item.Category] = m_Text(item.Value);
			}
			return diValues;
		}

		private static string m_Text(object value)
		{
			if (value == null)
				return string.Empty;
			if (value is DateTime)
				return ((DateTime)value).Ticks.ToString(CultureInfo.InvariantCulture);
			System.Collections.IEnumerable e = value as System.Collections.IEnumerable;
			if (e != null && !(value is string))
			{
				List<string> lst = new List<string>();
				foreach (object o in e)
					lst.Add(m_Text(o));
				return "[" + string.Join(",", lst.ToArray()) + "]";
			}
			Pair<string, object> pair = value as Pair<string, object>;
			if (pair != null)
				return pair.First + "=" + m_Text(pair.Second);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private StateItem m_Find(string strKey, string strCategory)
		{
			return m_lstItems.Find(i => i.Key == strKey && i.Category == strCategory);
		}
	}
}
