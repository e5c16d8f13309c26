/*
 * Collects record data from the default message namespace into a dictionary keyed by field name,
 * then lets scripts read values by name with a fallback.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Message;

using WelmeRel.Online.Message;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// This class holds information about an event or field.
	/// </summary>
	/// <remarks>
	/// Instances of this class are immutable.
	/// </remarks>
	public class ScriptRecords
	{
		private Dictionary<string, object> m_dicRecords = new Dictionary<string, object>();

		public ScriptRecords(IEnumerable<GateMessageRecord> records)
		{
			// A null sequence yields an empty set of records.
			if (records != null)
			{
				foreach (GateMessageRecord record in records)
				{
					// Fields from other namespaces are skipped.
					if (record.Field.NamespaceId == ((BOItem)MessageNamespace.GetDefaultNamespace()).ID)
					{
						string strKey = record.Field.Name;
						object value = record.RecordData.Data;

						if (value == null || value.GetType().IsValueType || value is string)
						{
							// Duplicate field names overwrite, so the last record wins.
							m_dicRecords[strKey] = value;
						}
						else
						{
							// Mutable reference data aborts construction entirely.
							throw new System.InvalidOperationException("ScriptInputRecords: Used type is not a value type or not immutable.");
						}
					}
				}
			}
		}

		public object get(string strName, object defaultValue)
		{
			if (strName == null)
			{
				throw new ArgumentNullException("Parameter cannot be null.");
			}

			object value = null;

			// A name stored with null returns null, not defaultValue.
			if (m_dicRecords.TryGetValue(strName, out value))
			{
				return value;
			}
			else
			{
				return defaultValue;
			}
		}
	}
}
