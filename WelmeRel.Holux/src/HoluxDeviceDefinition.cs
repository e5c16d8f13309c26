/*
 * Abstract base for the tracker device definitions. It registers five message fields that are
 * shared by the models, under the namespace name "Holux", and it declares the per-model hooks that
 * subclasses fill in. Track007DeviceDefinition and Tracker005DeviceDefinition add their own fields
 * first and then call InstallMessageFields here, so the shared fields follow the model-specific
 * ones in the list.
 */
using System;
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Nmea;

using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.Command;
using Privitix.Serialization;

namespace WelmeRel.Holux
{
	public abstract class HoluxDeviceDefinition : DeviceDefinition
	{		
		/// <summary>
		/// Each field is appended with a DeviceFieldProperty flag. The flag is false for the three
		/// numeric levels and true for ModelName and EventType, which are the only string fields.
		/// </summary>
		protected override void InstallMessageFields(
			MessageNamespace deviceNamespace,
			List<DeviceFieldProperty> listField)
		{
			MessageField newField = new MessageField(
			"BatteryLevel", "Battery level 0 to 100", deviceNamespace, typeof(double), Privitix.Unit.NONE);

			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
		   "GsmSignalLevel", "GSM signal level 0 to 100", deviceNamespace, typeof(double), Privitix.Unit.NONE);

			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			"SatelliteCount", "GPS satellite count 0 to 24", deviceNamespace, typeof(double), Privitix.Unit.NONE);

			listField.Add(new DeviceFieldProperty(newField, false));

			newField = new MessageField(
			"ModelName", "Model name", deviceNamespace, typeof(string), Privitix.Unit.NONE);

			listField.Add(new DeviceFieldProperty(newField, true));

			newField = new MessageField(
			"EventType", "Event type", deviceNamespace, typeof(string), Privitix.Unit.NONE);

			listField.Add(new DeviceFieldProperty(newField, true));
		}

		protected override string NamespaceName
		{
			get
			{
				return "Holux";
			}
		}
		
		public abstract bool SupportsTM
		{
			get;
		}
		/// <summary>
		/// Lets a model adjust a requested time filter: Tracker005DeviceDefinition raises values
		/// below 180 to 180, while Track007DeviceDefinition returns the input unchanged.
		/// </summary>
		public abstract int AdjustTimeFilter(int iTimeFilter);
		
		public abstract string HoluxTechnicalName
		{
			get;
		}
		
		public abstract string AdjustDeviceTransport(String strTransport);		
	}
}
