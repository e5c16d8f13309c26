/*
 * Defines a device type on the shared MVT base. It converts raw hex AD readings into volts,
 * declares the device's message fields, maps its chat field onto the default namespace, registers
 * a TCP-only chat command and reads camera ports from a meta field. Most overrides do their own
 * part first and then call the base class. In the mapper and command overrides, the camera helpers
 * answer first, the chat case replaces their answer, and the base is asked only when nothing was
 * found. Install and Upgrade both create the default-namespace ChatMessage field before calling
 * the base, and Upgrade can also retype the four DTC fields in the database.
 */
using Unit = Privitix.Unit;
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.DAO;
using Privitix.Message;
using WelmeRel.Online.Directory;
using System.Globalization;

namespace WelmeRel.Jalneria
{

    /// <summary>
    /// Device definition for the MVT600. It speaks generation-two Jalneria, adds OBD, RFID, chat
    /// and camera fields on top of the shared MVT set, and sends chat text over TCP.
    /// </summary>
    [Loadable(Description = "Meitrack MVT600", Installable = true)]
    [Serialize]
    public class MVT600DeviceDefinition : MVTDeviceDefinition
    {
        #region Attributes
        /// <summary>
        /// Parses the same fixed GUID on every get, so callers always see one constant value for
        /// this definition.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
        {
            get { return new Guid("{2A9F5C82-97DC-414a-A4EA-F8B396A708C2}"); }
        }
        [Serialize]
        public override string Name
        {
            get
            {
                return "Meitrack MVT600";
            }
        }

        public override string Description
        {
            get
            {
                return "Meitrack MVT600";
            }
        }

        /// <summary>
        /// Each AD field is hex text. A field that fails to parse leaves its key unset rather than
        /// writing zero. AD1 to AD3 and the battery use a factor of 2, and external voltage uses
        /// 16. Hex 800 is 2048, so 2048/4096*3.3*2 gives 3.3 V, while the same raw value in field 4
        /// gives 26.4 V. Every result is rounded to two decimals.
        /// </summary>
        public override void CustomInputs(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
        {
            int adInput;
            // HexNumber accepts bare hex digits only, so a 0x prefix makes the parse fail. Raw FFF
            // is 4095, and 4095/4096*6.6 = 6.5984, which is stored as 6.6.
            if (int.TryParse(meiSen.GetAdField(0), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out adInput))
            {
                dicStatus["AD1"] = Math.Round(((double)adInput / 4096 * 3.3 * 2), 2);
            }
            if (int.TryParse(meiSen.GetAdField(1), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out adInput))
            {
                dicStatus["AD2"] = Math.Round(((double)adInput / 4096 * 3.3 * 2), 2);
            }
            if (int.TryParse(meiSen.GetAdField(2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out adInput))
            {
                dicStatus["AD3"] = Math.Round(((double)adInput / 4096 * 3.3 * 2), 2);
            }

            if (int.TryParse(meiSen.GetAdField(3), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out adInput))
            {
                dicStatus["BatteryVoltage"] = Math.Round(((double)adInput / 4096 * 3.3 * 2), 2);
            }
            // External voltage scales by 16 instead of 2: raw FFF gives 4095/4096*3.3*16 = 52.787,
            // which is stored as 52.79.
            if (int.TryParse(meiSen.GetAdField(4), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out adInput))
            {
                dicStatus["ExternalVoltage"] = Math.Round(((double)adInput / 4096 * 3.3 * 16), 2);
            }

            // Temperature keys are added after the AD keys, and the base runs last, so any key it
            // also writes replaces the value set here.
            TemperatureSensors(meiSen, dicStatus);

            base.CustomInputs(meiSen, dicStatus);
        }

        /// <summary>
        /// Appends this device's fields before the camera and base sets, so they come first in
        /// listField. The second DeviceFieldProperty argument is true for most fields and false
        /// only for RFID and ChatMessage.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
        {
            MessageField messageField;

            // Add new fields on top, so it will be the first field showing in admin page
            // event id field
            messageField = new MessageField("EventID", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // input1
            messageField = new MessageField("Input1", "Status of Input 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // input2
            messageField = new MessageField("Input2", "Status of Input 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // input3
            messageField = new MessageField("Input3", "Status of Input 3", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // out1
            messageField = new MessageField("Out1", "Status of Out 1", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // out2
            messageField = new MessageField("Out2", "Status of Out 2", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // AD1
            messageField = new MessageField("AD1", "AD1", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // AD2
            messageField = new MessageField("AD2", "AD2", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // AD3
            messageField = new MessageField("AD3", "AD3", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // External Voltage
            messageField = new MessageField("ExternalVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // Battery Voltage
            messageField = new MessageField("BatteryVoltage", "", deviceNamespace, typeof(double), Unit.VOLT);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // External Power
            messageField = new MessageField("ExternalPower", "", deviceNamespace, typeof(bool), Unit.BOOLEAN);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // RFID
            messageField = new MessageField("RFID", "RFID", deviceNamespace, typeof(string), Unit.NONE);
            // RFID and RFID_keep share the label RFID and differ only in the flag passed to
            // DeviceFieldProperty.
            listField.Add(new DeviceFieldProperty(messageField, false));
            messageField = new MessageField("RFID_keep", "RFID", deviceNamespace, typeof(string), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // OdometerAcc
            messageField = new MessageField("OdometerAcc", "", deviceNamespace, typeof(double), Unit.METER);
            listField.Add(new DeviceFieldProperty(messageField, true));

            //temperature
            messageField = new MessageField("TempMask", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));

            // Creates TemperatureSensor0 through TemperatureSensor7, eight Celsius fields whose
            // names follow the loop index.
            for (int i = 0; i < 8; i++)
            {
                messageField = new MessageField("TemperatureSensor" + i, "", deviceNamespace, typeof(double), Unit.CELCIUS);
                listField.Add(new DeviceFieldProperty(messageField, true));
            }

            // Chat text
            messageField = new MessageField("ChatMessage", "Chat text", deviceNamespace, typeof(string), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, false));

            // OBD values follow as one block. Speeds are in metres per second, distances in metres
            // and fuel used in litres. DTC1 to DTC4 are strings, which matches the type Upgrade
            // writes for databases at or below its version threshold.
            messageField = new MessageField("OBD_Speed", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_TotalFuelUsed", "", deviceNamespace, typeof(double), Unit.LITER);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_FuelLevel", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_EngineRPM", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_TotalEngineHours", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_TotalDistance", "", deviceNamespace, typeof(double), Unit.METER);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_AcceleratorPedalPos", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_AxleWeight1", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_AxleWeight2", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_AxleWeight3", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_AxleWeight4", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_Overspeed", "", deviceNamespace, typeof(bool), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_TachoPerformance", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_TachoSpeed", "", deviceNamespace, typeof(double), Unit.METER_PER_SECOND);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_EngineCoolantTemp", "", deviceNamespace, typeof(double), Unit.CELCIUS);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_VehicleIdentification", "", deviceNamespace, typeof(string), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_DTC1", "", deviceNamespace, typeof(string), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_DTC2", "", deviceNamespace, typeof(string), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_DTC3", "", deviceNamespace, typeof(string), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("OBD_DTC4", "", deviceNamespace, typeof(string), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            messageField = new MessageField("FuelPercentage", "", deviceNamespace, typeof(double), Unit.NONE);
            listField.Add(new DeviceFieldProperty(messageField, true));
            
            // Camera fields go after the device fields and before the base set.
            InstallMessageFieldsForCamera(deviceNamespace, listField);

            base.InstallMessageFields(deviceNamespace, listField);
        } // InstallMessageFields

        /// <summary>
        /// The camera helper answers first. A ChatMessage field then replaces that answer with a
        /// link to the default-namespace ChatMessage field, passing false as the third argument.
        /// The base is asked only when entry is still null.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = InstallDefaultMapperEntryForCamera(inField, defaultMapper);
            MessageFieldReader reader = MessageFieldReader.GetReader();

            MessageNamespace gateWayNamespace = MessageNamespace.GetDefaultNamespace();

            switch (inField.Name)
            {
                case "ChatMessage":
                    {
                        MessageField? field = reader.FindMessageField("ChatMessage", gateWayNamespace);
                        // If the default namespace has no ChatMessage field, entry keeps the
                        // camera helper's result, and the base fills in if that was null too.
                        if (field != null)
                            entry = defaultMapper.NewFieldEntry(inField, (MessageField)field, false);
                    }
                    break;
            }

            if (entry == null)
                entry = base.InstallDefaultMapperEntryFor(inField, defaultMapper);

            return entry;
        }
        #endregion

        #region IDeviceDefinition
        [Serialize]
        public override string DeviceIdentifierLabel
        {
            get { return "IMEI"; }
        }

        #endregion
		
		public override JalneriaProtocolVersion ProtocolVersion
		{
			get { return JalneriaProtocolVersion.GenerationTwo; }
		}

        /// <summary>
        /// Same order as the mapper: the camera helper answers first, then _SendChatText overrides
        /// its answer with a command limited to the tcp transport, and the base handles anything
        /// still null.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(WelmeRel.Online.Command.GateCmd gateCommand)
        {
            DeviceDefinitionCommandProperty? cmd = RegisterCommadForCamera(gateCommand);
            switch (gateCommand.Name)
            {
                case "_SendChatText":
                    cmd = new DeviceDefinitionCommandProperty(gateCommand.Name, new[] { "tcp" });
                    break;
            }
            if (cmd == null)
                cmd = base.RegisterCommad(gateCommand);

            return cmd;
        }

        /// <summary>
        /// Splits the Camera Ports meta value on commas and parses each entry as an
        /// invariant-culture integer. The default 1 gives [1], and 1,2 gives [1,2]. Duplicates are
        /// kept, so 1,1 yields two entries.
        /// </summary>
        public int[] GetCameraPorts()
        {
            List<int> ports = new List<int>();
            DeviceDefinitionMetaField metaField = GetMetaFieldByName("Camera Ports");
            if (null != metaField)
            {
                foreach (var portString in ((string)metaField.Value).Split(','))
                {
                    // int.Parse throws FormatException for an empty entry, such as the trailing
                    // one in 1,2, and it allows surrounding spaces, so 1, 2 still parses.
                    int port = int.Parse(portString, System.Globalization.CultureInfo.InvariantCulture);
                    // Zero and negative ports are rejected with a FormatException that names the
                    // offending entry.
                    if (port <= 0)
                        throw new FormatException("Invalid camera port format: " + portString);

                    ports.Add(port);
                }
            }
            // A missing meta field also leaves the list empty and ends here.
            if (ports.Count == 0)
                throw new InvalidOperationException("No cameras enabled.");
             // One to three entries pass, and four or more throw.
             if (ports.Count > 3)
                throw new InvalidOperationException("Using more than 2 cameras is not supported.");
            return ports.ToArray();
        }

        /// <summary>
        /// Base defaults come first, then the two entries added here. Camera Ports defaults to 1,
        /// which GetCameraPorts reads as a single port.
        /// </summary>
        protected override void SetDefaultMetaFields(List<DeviceDefinitionMetaField> listMetaFields)
        {
            base.SetDefaultMetaFields(listMetaFields);
            listMetaFields.Add(new DeviceDefinitionMetaField("Camera Ports", typeof(string), "1"));
            listMetaFields.Add(new DeviceDefinitionMetaField("FMS Gateway Port", typeof(int), "-1"));
        }

        /// <summary>
        /// The default-namespace ChatMessage field is written before base.Install, so it already
        /// exists for any field lookup made during it, such as the ChatMessage mapping above.
        /// </summary>
        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            m_InstallMessageField();
            base.Install(typeInfo);
        }

        public override void Upgrade(Privitix.Reflection.LoadableType typeInfo)
        {
            m_InstallMessageField();
            base.Upgrade(typeInfo);
            if (new Version(typeInfo.OldVersion) <= new Version(4, 0, 0, 3258))
            {
                // Upgrades the type for OBD_DTC1 to OBD_DTC4 to System.String.
                MessageNamespace msgNs = new MessageNamespace();
                msgNs.LoadByName(NamespaceName);
                // msgNs is loaded by NamespaceName, so both statements touch only this
                // definition's own namespace. Mapper entries whose input field is one of the DTC
                // fields are deleted first, and then those fields are retyped to System.String.
                DAO.ExecuteNonQuery("DELETE mfde FROM msg_field_dictionary_entry mfde JOIN msg_field mf ON mf.msg_field_id = mfde.in_msg_field_id WHERE mf.msg_ns_id = " + msgNs.ID + " AND mf.name IN ('OBD_DTC1', 'OBD_DTC2', 'OBD_DTC3', 'OBD_DTC4');");
                DAO.ExecuteNonQuery("UPDATE msg_field SET type = 'System.String' WHERE msg_ns_id = " + msgNs.ID + " AND name IN ('OBD_DTC1', 'OBD_DTC2', 'OBD_DTC3', 'OBD_DTC4');");
            }
        }

        /// <summary>
        /// Static, and run on every Install and Upgrade. It queues one ChatMessage string field in
        /// the default namespace and commits it through Update.
        /// </summary>
        private static void m_InstallMessageField()
        {
            MessageNamespace msgNs = MessageNamespace.GetDefaultNamespace();
            MessageFieldWriter msgFieldWriter = new MessageFieldWriter();

            msgFieldWriter.Add(new MessageField(0, msgNs.ID, "ChatMessage", "Chat text", typeof(string), Unit.NONE, "ChatMessage"));

            msgFieldWriter.Update();
        }
    } // MVT600DeviceDefinition
}
