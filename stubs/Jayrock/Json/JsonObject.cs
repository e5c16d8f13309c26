// Stand-in for the Jayrock JSON library, written for this project from its callers; not the original library.
using System;
using System.Collections;
using System.Collections.Generic;
using Jayrock.Json.Conversion;

namespace Jayrock.Json
{
	/// <summary>
	/// A JSON object: members by name, kept in the order they were first put. Reading a missing
	/// member gives null; putting an existing one replaces its value in place. ToString gives the
	/// object as compact JSON text.
	/// </summary>
	[Serializable]
	public class JsonObject : IDictionary, IJsonImportable, IJsonExportable
	{
		private readonly List<string> m_lstNames = new List<string>();
		private readonly Dictionary<string, object> m_diMembers = new Dictionary<string, object>();

		public JsonObject()
		{
		}

		/// <summary>Copies the entries of a dictionary; keys become member names.</summary>
		public JsonObject(IDictionary members)
		{
			if (members != null)
			{
				foreach (DictionaryEntry entry in members)
					Put(Convert.ToString(entry.Key, System.Globalization.CultureInfo.InvariantCulture), entry.Value);
			}
		}

		/// <summary>Pairs names with values by position.</summary>
		public JsonObject(string[] names, object[] values)
		{
			if (names == null)
				throw new ArgumentNullException("names");
			if (values == null)
				throw new ArgumentNullException("values");
			if (names.Length != values.Length)
				throw new ArgumentException("names and values differ in length.");
			for (int i = 0; i < names.Length; i++)
				Put(names[i], values[i]);
		}

		public object this[string name]
		{
			get
			{
				object value;
				return name != null && m_diMembers.TryGetValue(name, out value) ? value : null;
			}
			set { Put(name, value); }
		}

		public int Count
		{
			get { return m_lstNames.Count; }
		}

		/// <summary>The member names, in order (a copy).</summary>
		public ICollection Names
		{
			get { return m_lstNames.ToArray(); }
		}

		public void Put(string name, object value)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			if (!m_diMembers.ContainsKey(name))
				m_lstNames.Add(name);
			m_diMembers[name] = value;
		}

		public bool Contains(string name)
		{
			return name != null && m_diMembers.ContainsKey(name);
		}

		public void Remove(string name)
		{
			if (name != null && m_diMembers.Remove(name))
				m_lstNames.Remove(name);
		}

		/// <summary>Reads one JSON object from the reader into this object.</summary>
		public void Import(JsonReader reader)
		{
			Import(new ImportContext(), reader);
		}

		public void Import(ImportContext context, JsonReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			if (context == null)
				context = new ImportContext();
			reader.ReadToken(JsonTokenClass.Object);
			while (reader.TokenClass != JsonTokenClass.EndObject)
			{
				string name = reader.ReadMember();
				Put(name, context.Import(reader));
			}
			reader.Read();
		}

		public void Export(JsonWriter writer)
		{
			Export(new ExportContext(), writer);
		}

		public void Export(ExportContext context, JsonWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (context == null)
				context = new ExportContext();
			writer.WriteStartObject();
			foreach (string name in m_lstNames)
			{
				writer.WriteMember(name);
				context.Export(m_diMembers[name], writer);
			}
			writer.WriteEndObject();
		}

		public override string ToString()
		{
			return JsonConvert.ExportToString(this);
		}

		#region IDictionary Members

		object IDictionary.this[object key]
		{
			get { return this[(string)key]; }
			set { Put((string)key, value); }
		}

		ICollection IDictionary.Keys
		{
			get { return m_lstNames.ToArray(); }
		}

		ICollection IDictionary.Values
		{
			get
			{
				object[] arrValues = new object[m_lstNames.Count];
				for (int i = 0; i < arrValues.Length; i++)
					arrValues[i] = m_diMembers[m_lstNames[i]];
				return arrValues;
			}
		}

		bool IDictionary.IsReadOnly
		{
			get { return false; }
		}

		bool IDictionary.IsFixedSize
		{
			get { return false; }
		}

		void IDictionary.Add(object key, object value)
		{
			string name = (string)key;
			if (Contains(name))
				throw new ArgumentException("A member named " + name + " already exists.");
			Put(name, value);
		}

		void IDictionary.Clear()
		{
			m_lstNames.Clear();
			m_diMembers.Clear();
		}

		bool IDictionary.Contains(object key)
		{
			return Contains(key as string);
		}

		void IDictionary.Remove(object key)
		{
			Remove(key as string);
		}

		IDictionaryEnumerator IDictionary.GetEnumerator()
		{
			return Entries().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Entries().GetEnumerator();
		}

		void ICollection.CopyTo(Array array, int index)
		{
			Entries().CopyTo(array, index);
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		/// <summary>The members as DictionaryEntry items, in order (a copy).</summary>
		private System.Collections.Specialized.OrderedDictionary Entries()
		{
			System.Collections.Specialized.OrderedDictionary entries = new System.Collections.Specialized.OrderedDictionary(m_lstNames.Count);
			foreach (string name in m_lstNames)
				entries.Add(name, m_diMembers[name]);
			return entries;
		}

		#endregion
	}
}
