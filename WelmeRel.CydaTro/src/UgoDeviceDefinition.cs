/*
 * The CAREU Ugo is declared as an A-family device with a fixed GUID, a name and a description. Its
 * field list is the smallest in the family: ignition, engine and motion status, message ID, HDOP,
 * satellite count and odometer, with no inputs, outputs, voltages or harsh-driving events.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using static Privitix.Unit;

namespace WelmeRel.CydaTro
{
	/// <summary>
	/// CydaTro CAREU Ugo
	/// </summary>
    [Serialize, Loadable(Description = "CydaTro CAREU Ugo", Installable = true)]
    public class UgoDeviceDefinition : AFamilyDeviceDefinition
	{
        /// <summary>
        /// Fixed GUID returned on every read, distinct from the other CAREU definitions.
        /// </summary>
        [Serialize]
        public override Guid DefaultGuid
		{
			get
			{
				return new Guid("{78569295-7E1D-4E2C-8476-1994D2305B8D}");
			}
		}

        /// <summary>
        /// Name and Description both return "CAREU Ugo".
        /// </summary>
        [Serialize]
        public override string Name
		{
			get
			{
				return "CAREU Ugo";
			}
		}

        public override string Description
		{
			get
			{
				return "CAREU Ugo";
			}
		}

        /// <summary>
        /// Installs all fields used by this device.
        /// Called when this device has been selected.
        /// </summary>
        /// <param name="deviceNamespace"></param>
        /// <param name="listFields"></param>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
        {
			// All seven fields are added with true as the second argument, appended to the
			// caller's list in this order.
			MessageField fld = new MessageField("Ignition", "Ignition", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Engine", "Vehicle status engine", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("Motion", "Vehicle status motion", deviceNamespace, typeof(System.Boolean), BOOLEAN);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("MessageID", "Message ID field.", deviceNamespace, typeof(System.Double), NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("HDOP", "HDOP", deviceNamespace, typeof(System.Double), NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));
            fld = new MessageField("SatelliteCount", "Number of satellites", deviceNamespace, typeof(System.Double), NONE);
            listFields.Add(new DeviceFieldProperty(fld, true));
            // Odometer is declared in METER, the same as in the other definitions.
            fld = new MessageField("OdometerAcc", "Odometer", deviceNamespace, typeof(System.Double), METER);
            listFields.Add(new DeviceFieldProperty(fld, true));
        }
	}
}
