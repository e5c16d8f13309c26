/*
 * Defines five tracker models, GL100, GL200, GL500, GT200 and GT300, each as a subclass of
 * LanmeRaDeviceDefinition that supplies a fixed Guid, a name, a description, a default device
 * password and the device-specific message fields it appends to the list passed in. The base class
 * maps incoming fields whose names are "SOS", "Low Battery", "PowerOn", "PowerOff" or "Ignition"
 * onto default-namespace fields, so only those names declared here get a default mapping; all
 * other fields here get an empty entry. The command executors cast the device definition to
 * LanmeRaDeviceDefinition and put DefaultDevicePassword after the "=" of the first SMS field.
 * GL200 is the only model here that overrides command registration.
 */
namespace WelmeRel.LanmeRa
{
    using System;
    using System.Collections.Generic;
    using Privitix;
    using Privitix.Reflection;
    using Privitix.Message;
    using WelmeRel.Online.Directory;

    /// <summary>
    /// GL100 device.
	/// </summary>
	/// <remarks>
    /// This class is installable at wish on every database.
	/// </remarks>
    [Loadable(Description = "GL100", Installable = true)]
	[Privitix.Serialization.Serialize]
	public class GL100DeviceDefinition : LanmeRaDeviceDefinition
	{
		/// <exclude/>
		[Privitix.Serialization.Serialize]
		public override Guid DefaultGuid 
		{ 
			// Each call parses the same literal into a new Guid, so repeated reads give equal
			// values; each model in this file uses a different literal.
			get 
			{ 
				return new Guid("{153611F6-B5B9-410d-9B67-F29105B5F57F}");
			} 
		}

		/// <summary>
		/// Name is marked for serialization, while Description below is not, although both return
		/// the same text.
		/// </summary>
		[Privitix.Serialization.Serialize]
		public override string Name
		{
			get { return "GL100"; }
		}

		public override string Description
		{
			get { return "GL100"; }
		}

        /// <summary>
        /// Override this to make sure all the fields we get are recognized
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // Of the names added here, "SOS", "Low Battery", "PowerOn" and "PowerOff" match cases
            // in the base InstallDefaultMapperEntryFor and get default-namespace entries without
            // the final true flag. The version and geofence fields have no case there and get the
            // empty nullable.
            MessageField field;
            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("Low Battery", "Low Battery", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("PowerOn", "Power ON Alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("PowerOff", "Power OFF Alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            // The version, geofence ID and geofence alert fields are typed as double with
            // Unit.NONE, so any value read into them is held as a number, not as text.
            field = new MessageField("HardwareVersion", LanmeRaFields.HardwareVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("SoftwareVersion", LanmeRaFields.SoftwareVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("ProtocolVersion", LanmeRaFields.ProtocolVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("GeofenceID", LanmeRaFields.GeofenceIdDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("GeofenceAlert", LanmeRaFields.GeofenceAlertDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, false));
        }

		/// <exclude/>
		[Privitix.Serialization.Serialize]
		public override string DefaultDevicePassword
		{
            // The command executors use this as the SMS password. For example, a poll on a GL100
            // starts its first field with "AT+GTRTO=gl100", and a start-tracking command starts
            // with "AT+GTTRI=gl100". A different value here changes every outgoing command for
            // this model.
            get { return "gl100"; }
		}
	}	// GL100DeviceDefinition

    /// <summary>
    /// GL200 device.
	/// </summary>
	/// <remarks>
    /// This class is installable at wish on every database.
	/// </remarks>
    [Loadable(Description = "GL200", Installable = true)]
	[Privitix.Serialization.Serialize]
	public class GL200DeviceDefinition : LanmeRaDeviceDefinition
	{
		/// <exclude/>
		[Privitix.Serialization.Serialize]
		public override Guid DefaultGuid 
		{ 
			get 
			{ 
				// A distinct literal from the other four models, so each definition keeps its own
				// identity value.
				return new Guid("{095E1A30-4603-49c2-B403-13F2F97FE010}");
			} 
		}
        /// <summary>
        /// Override this to make sure all the fields we get are recognized
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // GL200 declares the largest field set here. It is the only model in this file that
            // declares "Ignition", so the base mapper's Ignition case, the one that passes true,
            // is reached only for GL200 among these five.
            MessageField field;
            field = new MessageField("PowerOn", "Power ON Alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("PowerOff", "Power OFF Alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            // BatteryVoltage uses Unit.VOLT. "BatteryPercent" below is a separate field with
            // Unit.NONE, so percentage and voltage are never stored in the same field.
            field = new MessageField("BatteryVoltage", LanmeRaFields.BatteryVoltageDesc, deviceNamespace, typeof(double), Unit.VOLT);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("Low Battery", "Low Battery", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            // The description here is only the percent sign, unlike the other fields, which use
            // LanmeRaFields text.
            field = new MessageField("BatteryPercent", "%", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // ExternalPower, Charging and LedOn are boolean flags with Unit.BOOLEAN, like the
            // alarm fields. None of them has a case in the base mapper, so they get no
            // default-namespace entry.
            field = new MessageField("ExternalPower", LanmeRaFields.ExternalPowerDesc, deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("Charging", LanmeRaFields.ChargingDesc, deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("LedOn", LanmeRaFields.LEDOnDesc, deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            // AntennaType and AntennaState are held as doubles, not enums, so their codes are
            // stored as plain numbers with no unit.
            field = new MessageField("AntennaType", LanmeRaFields.AntennaTypeDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("AntennaState", LanmeRaFields.AntennaStateDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("HardwareVersion", LanmeRaFields.HardwareVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("SoftwareVersion", LanmeRaFields.SoftwareVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("ProtocolVersion", LanmeRaFields.ProtocolVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // RSSI is the name of the field, and LanmeRaFields.GSMSignalStrengthDesc supplies its
            // description. It is numeric with no unit.
            field = new MessageField("RSSI", LanmeRaFields.GSMSignalStrengthDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("Ignition", LanmeRaFields.IgnitionDesc, deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, true));
        }

	    /// <summary>
	    /// Call to register a command that is to be sent to the device by a given method.
	    /// 
	    /// <para>
	    /// Determines what method a command should be sent with based on its name.
	    /// </para>
	    /// </summary>
	    protected override System.Nullable<DeviceDefinitionCommandProperty> RegisterCommad(WelmeRel.Online.Command.GateCmd gateCommand)
		{
            // Replaces the base registration entirely, because the base method is not called. For
            // "_GprsSettings" this returns an SMS property. For "_StartTracking", "_StopTracking"
            // or "_PollPosition" it returns the empty nullable, although the base class would
            // register all four for SMS.
            System.Nullable<DeviceDefinitionCommandProperty> ret = new System.Nullable<DeviceDefinitionCommandProperty>();

			// Matching is on the exact command name, so a name with different case or spelling
			// falls through to the empty result.
			switch (gateCommand.Name)
			{
			    case "_GprsSettings":	// This is an SMS command.
			        ret = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
					break;
			}

			// Still empty for any name other than "_GprsSettings", including null-free unknown
			// names. The caller sees no registration for those commands on GL200.
			return ret;
		}
        /// <exclude/>
        [Privitix.Serialization.Serialize]
        public override string Name
        {
            get { return "GL200"; }
        }

        public override string Description
        {
            get { return "GL200"; }
        }

		/// <exclude/>
		[Privitix.Serialization.Serialize]
		public override string DefaultDevicePassword
		{
            // Used as in GL100. A GPRS setup on a GL200 sends "AT+GTSRI=gl200" as its first field,
            // and the follow-up poll sends "AT+GTRTO=gl200".
            get { return "gl200"; }
		}
    }	// GL200DeviceDefinition

	/// <summary>
    /// GL500 device.
	/// </summary>
	/// <remarks>
    /// This class is installable at wish on every database.
	/// </remarks>
    [Loadable(Description = "GL500", Installable = true)]
	[Privitix.Serialization.Serialize]
	public class GL500DeviceDefinition : LanmeRaDeviceDefinition
	{
        /// <summary>
        /// None of these field names matches a case in the base InstallDefaultMapperEntryFor, so
        /// each GL500 field falls through to the empty nullable and gets no default-namespace
        /// mapping, including BatteryPercent and Temperature.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            MessageField field;
            // As on GL200, the percentage field takes the literal "%" as its description, not a
            // LanmeRaFields text.
            field = new MessageField("BatteryPercent", "%", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // Temperature is the only field in this file with Unit.CELCIUS.
            field = new MessageField("Temperature", LanmeRaFields.TemperatureDesc, deviceNamespace, typeof(double), Unit.CELCIUS);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            // MCC, MNC and LAC have literal English descriptions, while CellID takes its
            // description from LanmeRaFields. All four are doubles with no unit.
            field = new MessageField("MCC", "Mobile Country Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("MNC", "Mobile Network Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("LAC", "Local Area Code", deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("CellID", LanmeRaFields.CellIDDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
        }
		/// <exclude/>
		[Privitix.Serialization.Serialize]
		public override Guid DefaultGuid 
		{ 
			get 
			{ 
				// GL500 keeps its own identity literal, separate from the other models.
				return new Guid("{8428DE89-1649-4A5D-9CF8-5913A2589825}");
			} 
		}

        /// <exclude/>
        [Privitix.Serialization.Serialize]
        public override string Name
        {
            get { return "GL500"; }
        }

        public override string Description
        {
            get { return "GL500"; }
        }

        /// <exclude/>
        [Privitix.Serialization.Serialize]
        public override string DefaultDevicePassword
        {
            // Unlike the other four models, whose passwords are lower case, this returns upper
            // case. A poll on a GL500 therefore starts with "AT+GTRTO=GL500", and a change in case
            // here changes the text sent.
            get { return "GL500"; }
        }
    }	// GL500DeviceDefinition

    /// <summary>
    /// GT200 device.
	/// </summary>
	/// <remarks>
    /// This class is installable at wish on every database.
	/// </remarks>
    [Loadable(Description = "GT200", Installable = true)]
	[Privitix.Serialization.Serialize]
	public class GT200DeviceDefinition : LanmeRaDeviceDefinition
	{
        [Privitix.Serialization.Serialize]
        public override Guid DefaultGuid 
		{ 
			get 
			{ 
				// GT200 keeps its own identity literal. The Guid attribute here has no exclude
				// tag, unlike GL100 and GL200.
				return new Guid("{61EF6806-F849-4054-9165-49DEE39CF06F}");
			} 
    	}

		/// <exclude/>
		[Privitix.Serialization.Serialize]
		public override string Name
		{
			get { return "GT200"; }
		}

		public override string Description
		{
			get { return "GT200"; }
		}

        /// <summary>
        /// Override this to make sure all the fields we get are recognized
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // This builds the same nine fields, with the same names, types, units and flags, as
            // GL100. A change meant for both models must be made in both places.
            MessageField field;
            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("Low Battery", "Low Battery", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("PowerOn", "Power ON Alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("PowerOff", "Power OFF Alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("HardwareVersion", LanmeRaFields.HardwareVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("SoftwareVersion", LanmeRaFields.SoftwareVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("ProtocolVersion", LanmeRaFields.ProtocolVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("GeofenceID", LanmeRaFields.GeofenceIdDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("GeofenceAlert", LanmeRaFields.GeofenceAlertDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, false));
        }
		/// <exclude/>
		[Privitix.Serialization.Serialize]
		public override string DefaultDevicePassword
		{
            // Appended in the same way, for example "AT+GTTRI=gt200" at the start of a
            // start-tracking or stop-tracking SMS.
            get { return "gt200"; }
		}
	}	// GT200DeviceDefinition

    /// <summary>
    /// GT300 device.
	/// </summary>
	/// <remarks>
    /// This class is installable at wish on every database.
	/// </remarks>
    [Loadable(Description = "GT300", Installable = true)]
	[Privitix.Serialization.Serialize]
	public class GT300DeviceDefinition : LanmeRaDeviceDefinition
	{
        [Privitix.Serialization.Serialize]
        public override Guid DefaultGuid 
		{ 
			get 
			{ 
				// GT300 keeps its own identity literal, separate from the other four.
				return new Guid("{14A57F39-4005-4050-BC85-1AD68E7FDF7A}");
			} 
    	}

        /// <exclude/>
        [Privitix.Serialization.Serialize]
        public override string Name
        {
            get { return "GT300"; }
        }

        public override string Description
        {
            get { return "GT300"; }
        }

        /// <summary>
        /// Override this to make sure all the fields we get are recognized
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
            // The field list is identical to GL100 and GT200. The four alarm names get default
            // mappings from the base class, and the version and geofence fields do not.
            MessageField field;
            field = new MessageField("SOS", "SOS", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("Low Battery", "Low Battery", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("PowerOn", "Power ON Alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("PowerOff", "Power OFF Alert", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("HardwareVersion", LanmeRaFields.HardwareVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("SoftwareVersion", LanmeRaFields.SoftwareVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("ProtocolVersion", LanmeRaFields.ProtocolVersionDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, true));
            field = new MessageField("GeofenceID", LanmeRaFields.GeofenceIdDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, false));
            field = new MessageField("GeofenceAlert", LanmeRaFields.GeofenceAlertDesc, deviceNamespace, typeof(double), Unit.NONE);
            retListEntries.Add(new DeviceFieldProperty(field, false));
        }
		/// <exclude/>
		[Privitix.Serialization.Serialize]
		public override string DefaultDevicePassword
		{
            // The GT300 commands start with this value after the "=", for example "AT+GTSRI=gt300"
            // for GPRS setup.
            get { return "gt300"; }
		}
	}	// GT300DeviceDefinition

}
