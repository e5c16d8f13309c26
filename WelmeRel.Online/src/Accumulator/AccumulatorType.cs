/*
 * Describes an accumulator type: its name, description, owning application, settings, the message
 * field that carries its values and the reset schedule derived from its settings. Update saves it
 * in one transaction and enforces its rules there: names must be unique and unchanged, a message
 * field is created or kept in step, and settings are checked against the definitions of a
 * throwaway accumulator of the type. For a removal, Remove must run before Update, because Update
 * reads the field ID and name that Remove records. Subscribers are told through ObjectEventManager
 * before a removal and after each non-import save. Template export and import write settings as
 * text and read them back using the same type lookup.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Privitix.ObjectEvent;
using Privitix.Reflection ;
using Privitix.DAO;
using Privitix.Message ; 
using System.Globalization;
using Privitix.Templating;
using Privitix.Scheduling;
using Privitix.Scheduling.Triggers;
using Privitix.Localization;
using Privitix.Configuration;
using Privitix.Collections;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Accumulator.DAO;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Directory.Command; 

namespace WelmeRel.Online.Accumulator
{
	public class AccumulatorType : BOItem, ITemplate, IPublisher  
	{
		/// <summary>
		/// Every instance starts on the SQL DAO, and the DAO property casts to that class.
		/// </summary>
		public AccumulatorType()
		{
			// Default DAO
			SetDaoObject( new AccumulatorTypeDAOSQL() );  
		}

		public int ApplicationID
		{
			get { return DAO.ApplicationID; }
			set { DAO.ApplicationID = value; }
		}

		public  String Name
		{
			get {return DAO.Name ;} 
			set {DAO.Name = value ;}
		}

		public  String Description
		{
			get {return DAO.Description ;}
			set {DAO.Description = value ;}

		}

		

		public override string BOType
		{
			get { return DAO.BOType ; }
		}		

		// For backwards compatibility
		public string TypeName
		{
			get { return DAO.BOType; }
			set { DAO.BOType = value; }
		}
		
		public System.Type Type
		{
			set { DAO.SetAccumulatorType(value); }
		}

		private int m_iMessageFieldIDToRemove = 0;
		private string m_strName;
		private Guid m_guid = Guid.Empty;

		/// <summary>
		/// Nullable is used so that "not looked up yet" can be told apart from a found field.
		/// </summary>
		private Nullable<MessageField> m_messageField = null;
		private bool m_bClearedMessageFieldReaderCache = false;
		public MessageField MessageField
		{
			get
			{
				// The field is looked up once and then cached. If the lookup fails, the shared
				// reader cache is cleared a single time and the lookup is retried. If the field is
				// still missing after a cache clear, an ArgumentException is thrown.
				if( !m_messageField.HasValue )
				{
					m_messageField = MessageFieldReader.GetReader().FindMessageField( DAO.MessageFieldID );
					if( !m_messageField.HasValue && !m_bClearedMessageFieldReaderCache )
					{
						m_bClearedMessageFieldReaderCache = true;
						MessageFieldReader.ClearCache();
						m_messageField = MessageFieldReader.GetReader().FindMessageField( DAO.MessageFieldID );
					}
					if( !m_messageField.HasValue && m_bClearedMessageFieldReaderCache )
					{
						throw new ArgumentException( string.Format( "Could not find the MessageField ID {0} for accumulator {1} (ID:{2})", DAO.MessageFieldID, DAO.Name, DAO.ID ) );
					}
				}
				return m_messageField.Value;
			}
		}

		public Settings Settings
		{
			get { return DAO.Settings; }
		}


		public override void Remove()
		{
			// These values are saved here because Update needs them after the removal mark is set,
			// and m_strName is only ever assigned here.
			m_iMessageFieldIDToRemove = this.DAO.MessageFieldID;
			m_strName = this.Name;
			m_guid = Guid.NewGuid();
			ObjectEventManager manager = new ObjectEventManager(); 
			// Subscribers get the Removing signal while this object is still subscribed. The same
			// guid is later sent with the Update signal, so the two events can be matched.
			manager.Signal(this, "Removing", m_guid );
			manager.UnsubscribeAll(this);
			base.Remove();
		}

		public override void Update()
		{ 
			// IsNew is read before saving so the Update event can report whether the type was
			// created.
			bool bIsNew = this.IsNew ; 
			using( AutoTransaction transaction = new AutoTransaction() )
			{
				MessageFieldWriter messageFieldWriter = new MessageFieldWriter();
				int parentId = 0 ; 
				// Delete 
				if (this.IsMarkedForRemoval)
				{
					// For a removal, parentId keeps the ID read before base.Update. A non-zero
					// value later selects the branch that clears the reset schedule.
					parentId = ID; 
					// Remove fixed values settings and messagefield
					int iCount = new List<AccumulatorType>(new AccumulatorTypeReader().GetByName(m_strName)).Count;
					if (iCount == 1)
					{
						RemoveMessageFieldCmdBuilder cmd = new RemoveMessageFieldCmdBuilder(m_iMessageFieldIDToRemove);
						WelmeRelClientTrust client = new WelmeRelClientTrust();
						client.ConnectTrusted();
						client.CmdToServer(cmd);
						client.Disconnect();
						messageFieldWriter.Update();
					}

					AccumulatorReader reader = new AccumulatorReader();
					// Every accumulator of this type is removed and saved inside the same
					// transaction.
					foreach (Accumulator accumulator in reader.GetByAccumulatorType(this.ID))
					{
						accumulator.Remove();
						accumulator.Update();
					}
				}
				else
				{
					AccumulatorTypeReader accumulatorTypeReader = new AccumulatorTypeReader();
					// Application 0 holds the built-in types. A name taken there is blocked for
					// every application, and a name taken within the type's own application is
					// blocked as well.
					foreach (AccumulatorType type in accumulatorTypeReader.GetByApplication(0))
					{
						if (type.Name == this.Name && type.ID != this.ID)
						{
							throw new ArgumentException(string.Format("There is already a built-in accumulator type with the name {0}", this.Name));
						}
					}

					foreach (AccumulatorType type in accumulatorTypeReader.GetByApplication(this.ApplicationID))
					{
						if (type.Name == this.Name && type.ID != this.ID)
						{
							Privitix.Directory.Application app = new Privitix.Directory.Application();
							app.LoadByID(type.ApplicationID);
							throw new ArgumentException(string.Format("An accumulator type with the name {0} already exists in application {1}", this.Name, app.Name));
						}
					}

					// The temporary accumulator supplies the default measure key, the unit name
					// and the setting definitions. It is never saved.
					Accumulator tempAccumulator = this.CreateAccumulator();
					string measureKey = (string)Settings["MeasureKey"];
					if (String.IsNullOrEmpty(measureKey))
					{
						measureKey = tempAccumulator.MeasureKey;
					}

					// A field ID of 0 means no message field exists yet. A double field named "_"
					// plus the type name is added to the default namespace, so "Distance" gives
					// "_Distance". It is then read back by that name to get its ID.
					if (DAO.MessageFieldID == 0)
					{
						// Add a new field for this AccumulatorType

						// Add the metric message field
						string strFieldName = "_" + this.Name;
						string strFriendlyName = this.Name;

						MessageNamespace templateNamespace = MessageNamespace.GetDefaultNamespace();
						messageFieldWriter.Add(new MessageField(DAO.MessageFieldID, templateNamespace.ID, strFieldName, strFriendlyName, typeof(double), tempAccumulator.UnitName, measureKey, "accumulator"));
						messageFieldWriter.Update();

						// Set the id to the create message field
						MessageFieldReader messageFieldReader = new MessageFieldReader();
						DAO.MessageFieldID = messageFieldReader.FindMessageField(strFieldName, templateNamespace).Value.ID;
					}
					else 
					{
						AccumulatorType savedCopy = new AccumulatorType();
						savedCopy.LoadByID(this.ID);

						// Renaming is refused because the message field name is built from the
						// type name.
						if (savedCopy.Name != this.Name)
							throw new ArgumentException("Renaming accumulator types is not allowed");


						MessageFieldWraperWriter wrapper = new MessageFieldWraperWriter();
						wrapper.LoadByID(DAO.MessageFieldID);
						// For an existing field, only the locale key is refreshed from the measure
						// key.
						wrapper.LocaleKey = measureKey;
						wrapper.Update();
					}

					ValidateSettings(tempAccumulator.DefinedSettings, this.Settings);
				}
				
				base.Update();

				// update reset task, parentId==0 equals AccumulatorType is new
				new AccumulatorResetTask().UpdateSchedule(parentId > 0 ? parentId : this.ID, parentId > 0 ? null : this.GetResetTrigger());

				transaction.Commit();
			}	
			
			// No Update event is raised while importing. The guid is reset, so a later save sends
			// Guid.Empty unless Remove runs again.
			if (!Importing)
			{
				ObjectEventManager manager = new ObjectEventManager();
				manager.Signal(this, "Update", new object[] { m_guid, bIsNew });
				m_guid = Guid.Empty;
			}
		}

		private void ValidateSettings(IEnumerable<Accumulator.SettingDefinition> definedSettings, Settings settings)
		{
			// Per-user definitions are left out, so a per-user setting stored on the type is
			// rejected as unknown.
			Dictionary<string, Accumulator.SettingDefinition> dictSettingDef = new Dictionary<string, Accumulator.SettingDefinition>();
			foreach (Accumulator.SettingDefinition definition in definedSettings)
			{
				if (definition.PerUser == false)
					dictSettingDef[definition.Name] = definition;
			}

			foreach (SettingValue value in settings.Items)
			{
				if (dictSettingDef.ContainsKey(value.Key) == false)
				{
					throw new SettingException(string.Format("Unknown setting: {0}", value.Key));
				}

				Accumulator.SettingDefinition definition = dictSettingDef[value.Key];
				// The runtime type must match the default's type exactly. For example, an int 1
				// against a default of 1.0 throws. A definition without a default skips this
				// check.
				Type requiredType = (definition.DefaultValue != null) ? definition.DefaultValue.GetType() : null;
				Type actualType = value.Value.GetType();
				if (definition.DefaultValue != null && requiredType != actualType)
				{
					throw new SettingException(string.Format("Expected setting {0} to be of type {1}, got {2}", value.Key, requiredType, actualType));
				}

				if (definition.MinimumValue != null)
				{
					// Both the minimum and the value are cast to IComparable and compared
					// directly, so they must be of comparable types.
					IComparable minimumValue = (IComparable)definition.MinimumValue;
					IComparable actualValue = (IComparable)value.Value;
					if (actualValue.CompareTo(minimumValue) < 0)
					{
						throw new SettingException( string.Format("Setting {0} is {1} which is less than minimum ({2})", value.Key, actualValue, minimumValue));
					}
				}

				if (definition.PossibleValues != null)
				{
					if (!definition.PossibleValues.ContainsValue(value.Value))
						throw new SettingException(string.Format("The value {1} is not in the set of possible values for setting {0}", value.Key, value.Value));
				}
			}
		}

		public Accumulator CreateAccumulatorForUser( int iUserID)
		{
			return DAO.CreateAccumulatorForUser(iUserID);
		}

		/// <summary>
		/// This function creates a new accumulator of the accumulatorType. It creates an accumulator using the Type property of the accumulator types.
		/// </summary>
		/// <returns></returns>
		public Accumulator CreateAccumulator()
		{
			return DAO.CreateAccumulator();
		}

		protected virtual AccumulatorTypeDAOSQL DAO
		{
			get { return (AccumulatorTypeDAOSQL) DaoBaseObject; }
		}

		[Obsolete("AccumulatorType names are not unique. Use LoadByNameAndApplication instead!")]
		public virtual void LoadByName(string strName)
		{
			LoadByNameAndApplication(strName, 0);
		}

		public virtual void LoadByNameAndApplication(string strName, int iAppID)
		{
			DAO.LoadByNameAndApplication(strName, iAppID);	
		}

		#region ITemplate Members

		protected override int ParentObjectID
		{
			get { return ApplicationID; }
		}

		/// <summary>
		/// ParentObjectType and ParentObjectID together name the template parent, which is the
		/// owning application.
		/// </summary>
		protected override string ParentObjectType
		{
			get { return "WelmeRel.VehicleTracker.VehicleTrackerApplication"; }
		}

		/// <summary>
		/// The fixed pattern ends in a literal Z, so DateTimes are written as UTC to the second.
		/// </summary>
		private static string s_strUTCFormatString = @"yyyy-MM-ddTHH:mm:ssZ";

		public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
		{
			writer.WriteValue("Name", Name);
			writer.WriteValue("Description", Description);
			writer.WriteValue("TypeName", TypeName);

			// Export Settings
			writer.WriteStartElement("Settings");
			foreach (SettingValue value in this.Settings.Items)
			{
				// The type comes from the definition's default value. Settings with no known type
				// are written with ToString.
				Type type = GetSettingType(value.Key);
				if (type == typeof(double))
				{
					// The invariant culture keeps the decimal separator the same on every server.
					writer.WriteValue(value.Key, ((double)value.Value).ToString(CultureInfo.InvariantCulture));
				}
				else if (type == typeof(DateTime))
				{
					writer.WriteValue(value.Key, ((DateTime)value.Value).ToUniversalTime().ToString(s_strUTCFormatString));
				}
				else
				{
					writer.WriteValue(value.Key, value.Value.ToString());
				}
			}
			writer.WriteEndElement();
		}

		public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
		{
			this.ApplicationID = context.ParentObjectID;
			this.Name = node.ReadValue<string>("Name");
			this.Description = node.ReadValue<string>("Description");
			this.TypeName = node.ReadValue<string>("TypeName");

			// Import Settings
			this.Settings.Items.Clear();
			foreach (TemplateXmlNode settingNode in node.SelectNodes("ggs:Settings/*"))
			{
				Type type = GetSettingType(settingNode.Node.LocalName);
				if (type == typeof(double))
				{
					this.Settings.Items.Add(new SettingValue(settingNode.Node.LocalName, settingNode.ReadValue<double>()));
				}
				else if (type == typeof(DateTime))
				{
					DateTime value = DateTime.MinValue;
					string str = settingNode.ReadValue<string>();
					// added for backwards compatibility. Site export files in 3.0.0.1331 creates datetimes incorrectly
					if (DateTime.TryParseExact(str, s_strUTCFormatString, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out value))
					{
						this.Settings.Items.Add(new SettingValue(settingNode.Node.LocalName, value));
					}
					else
					{
						this.Settings.Items.Add(new SettingValue(settingNode.Node.LocalName, settingNode.ReadValue<DateTime>()));
					}
				}
				else
				{
					this.Settings.Items.Add(new SettingValue(settingNode.Node.LocalName, settingNode.ReadValue<string>()));
				}
			}

			// This is required since Items is directly modified and don't trigger a change event
			this.Settings.HasChanges = true;
		}

		/// <summary>
		/// Builds a throwaway accumulator and returns the runtime type of the matching definition's
		/// default. It returns null when the setting is unknown or has no default, and callers then
		/// treat the value as a string.
		/// </summary>
		protected Type GetSettingType(string strSettingName)
		{
			// This is a little hacky. ObjectImporterAlgorithm will set the settings object for all well-known fields. 
			// The only thing I can think of for preserving the type of a setting is to create an instance of this 
			// type of accumulator and look at what knows settings it has.
			Accumulator tempAccumulator = CreateAccumulator();
			foreach (Accumulator.SettingDefinition definition in tempAccumulator.DefinedSettings)
			{
				if (definition.Name == strSettingName)
				{
					return definition.DefaultValue != null ? definition.DefaultValue.GetType() : null;
				}
			}

			return null;
		}


		#endregion
	
		public virtual IScheduleTrigger GetResetTrigger()
		{
			// ResetTaskInterval is stored in hours as a double, matching what SetResetTrigger
			// writes.
			double? dIntervalHour = (double?) this.Settings["ResetTaskInterval"];
			DateTime? dtStartingFrom = (DateTime?) this.Settings["ResetTaskStartingFrom"];

			// A trigger is built only when the start is after DateTime.MinValue and the interval
			// is positive. It uses the time zone of the application's locale, and null means no
			// reset schedule.
			if (dtStartingFrom.HasValue && dtStartingFrom.Value > DateTime.MinValue && dIntervalHour.HasValue && dIntervalHour.Value > 0)
			{
				Locale locale = LocaleFactory.CreateLocale(this.ApplicationID, ServerConfiguration.LanguagesAbsolutePath);
				return new PeriodicTrigger(dtStartingFrom.Value, 0, default(PeriodicTrigger.PeriodType), locale.TimeZone);
			}
			else
				return null;
		}

		public void SetResetTrigger(DateTime? dtStartingFrom, int? iResetIntervalSec)
		{
			// Both values are needed. If either is missing, both settings are cleared. Seconds
			// become hours, so 7200 gives 2.0.
			if (dtStartingFrom.HasValue && iResetIntervalSec.HasValue)
			{
				this.Settings["ResetTaskStartingFrom"] = dtStartingFrom.Value;
				this.Settings["ResetTaskInterval"] = iResetIntervalSec.Value / 3600.0;
			}
			else
			{
				this.Settings["ResetTaskStartingFrom"] = null;
				this.Settings["ResetTaskInterval"] = null;
			}
		}

		

	}

}
