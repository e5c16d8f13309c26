/*
 * Holds named track filter settings as a list of key/value properties kept in a SQL DAO object.
 * Values are written with AddValue and read with GetValue, which converts them with the invariant
 * culture. Template export writes each property with its runtime type name, and import uses that
 * name to convert the text back before adding it. LoadByGuid resolves a template GUID to an object
 * ID and then loads that object.
 */
using Privitix.DAO;
using Privitix.Templating;
using WelmeRel.Online.PostProcessing.DAO;
using System;
using System.Globalization;
using System.Linq;

namespace WelmeRel.Online.PostProcessing
{
	/// <summary>
	/// The TrackFilterSettings object has the settings for the TrackFilterDataReader BO object. This object is used to filter GPS-track points and FatPointExtractor;
	/// </summary>
	public class TrackFilterSettings : BOItem, ITemplate
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TrackFilterSettings()
		{
			SetDaoObject(new TrackFilterSettingsDAOSQL());
		}

		/// <summary>
		/// Gets or sets the name of the template
		/// </summary>
		public string Name
		{
			get
			{
				return this.DAO.Name;
			}
			set
			{
				this.DAO.Name = value;
			}
		}

		/// <summary>
		/// Replacing removes the first entry with the same key and appends the new one, so a
		/// replaced key moves to the end of the list.
		/// </summary>
		public void AddValue(string key, object value)
		{
			int index = DAO.Properties.FindIndex(p => p.Key == key);

			if (index > -1)
			{
				DAO.Properties.RemoveAt(index);
			}

			DAO.Properties.Add(new Property
			{
				Key = key,
				Value = value
			});
		}

		public void RemoveValue(string key)
		{
			int index = DAO.Properties.FindIndex(p => p.Key == key);

			if (index > -1)
			{
				DAO.Properties.RemoveAt(index);
			}
		}

		/// <summary>
		/// If the key is missing or its value is null, defaultValue is returned. For a value type T
		/// that is the given default, and for a reference type a null default gives null either
		/// way. A stored "0.5" read as double gives 0.5 under the invariant culture, and a value
		/// that cannot be converted makes Convert.ChangeType throw.
		/// </summary>
		public T GetValue<T>(string key, T defaultValue)
		{
			Property p = DAO.Properties.Find(_p => _p.Key == key);

			if (p != null && p.Value != null)
				return (T)Convert.ChangeType(p.Value, typeof(T), CultureInfo.InvariantCulture);
			else if (defaultValue != null)
				return defaultValue;
			else
				return default(T);
		}

		/// <summary>
		/// Loads a template by the specified GUID.
		/// </summary>
		/// <param name="guid"></param>
		public void LoadByGuid(Guid guid)
		{
			TemplateManager mgr = new TemplateManager();

			var template = mgr.GetTemplateByGuid(guid);
			if (template != null)
			{
				LoadByID(template.ObjectID);
			}
			// The check relies on ID being 0 when nothing was loaded, so a GUID with no template
			// and a failed load both end in NotFoundException.
			if (ID == 0)
			{
				throw new NotFoundException(string.Format("TrackFilterSettings for GUID: {0} was not found", guid));
			}
		}

		protected virtual TrackFilterSettingsDAOSQL DAO
		{
			get
			{
				return (TrackFilterSettingsDAOSQL)DaoBaseObject;
			}
		}

		#region ITemplate Members

		public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
		{
			// Exports specific data.
			writer.WriteValue("Name", Name);

			writer.WriteStartElement("Properties");

			foreach (var p in this.DAO.Properties)
			{
				writer.WriteStartElement("Property");
				writer.WriteValue("Key", p.Key);
				writer.WriteValue("Value", p.Value);
				// The type name lets import rebuild the value, and it needs a non-null Value here.
				writer.WriteValue("Type", p.Value.GetType().FullName);
				writer.WriteEndElement();		// Property
			}

			writer.WriteEndElement();		// Properties
		}

		public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
		{
			// Loads custom data from XML.
			Name = node.ReadValue<string>("Name");

			var properties = node.SelectSingleNode("ggs:Properties");

			foreach (TemplateXmlNode p in properties.SelectNodes("*"))
			{
				// The stored name is a full name without an assembly, so Type.GetType resolves it
				// only in the calling assembly or the core library.
				var _type = Type.GetType(p.ReadValue<string>("Type"));
				var _val = Convert.ChangeType(p.ReadValue<string>("Value"), _type, CultureInfo.InvariantCulture);
				// Going through AddValue means a key repeated in the XML keeps only its last
				// value.
				AddValue(p.ReadValue<string>("Key"), _val);
			}
		}

		#endregion

		public override string ToString()
		{
			return this.Name;
		}
	}

	[Serializable]
	public class Property
	{
		public string Key { get; set; }
		public object Value { get; set; }
	}
}
