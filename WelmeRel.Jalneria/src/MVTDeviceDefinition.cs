using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Message;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// Shared base of the MVT models (generation-two protocol): reading the temperature sensors of
	/// a report, and the fields, mapping and command of the camera port.
	/// </summary>
	public abstract class MVTDeviceDefinition : MTDeviceDefinition
	{
		/// <summary>
		/// Reads the temperature field of an AAA report (field 23, 24 for AFF): entries split by
		/// '|', each two hex digits of sensor number and four of temperature, the whole degrees in
		/// the first byte (signed) and the hundredths in the second, e.g. "01190A" is sensor 1 at
		/// 25.10. Sensors 0 to 7 go to TemperatureSensor0 to 7, and TempMask gets
		/// one bit per sensor read. A missing field or entry that does not parse adds nothing.
		/// </summary>
		protected void TemperatureSensors(Jalneria2Sentence meiSen, Dictionary<string, object> dicStatus)
		{
			int iOffset = meiSen.GetField(2) == "AFF" ? 1 : 0;
			string strTemperatures = meiSen.GetField(23 + iOffset);
			if (string.IsNullOrEmpty(strTemperatures))
				return;

			int iMask = 0;
			foreach (string strEntry in strTemperatures.Split('|'))
			{
				int iSensor;
				int iWhole;
				int iFraction;
				if (strEntry.Length == 6
					&& int.TryParse(strEntry.Substring(0, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iSensor)
					&& int.TryParse(strEntry.Substring(2, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iWhole)
					&& int.TryParse(strEntry.Substring(4, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iFraction)
					&& iSensor < 8)
				{
					double dTemperature = (sbyte)iWhole;
					dTemperature += (dTemperature < 0 ? -iFraction : iFraction) / 100.0;
					dicStatus["TemperatureSensor" + iSensor] = dTemperature;
					iMask |= 1 << iSensor;
				}
			}

			if (iMask != 0)
				dicStatus["TempMask"] = (double)iMask;
		}

		/// <summary>
		/// The name of the picture a camera report (event 39) announces.
		/// </summary>
		protected void InstallMessageFieldsForCamera(MessageNamespace deviceNamespace, List<DeviceFieldProperty> listField)
		{
			MessageField field = new MessageField("PictureName", "Picture taken by the camera", deviceNamespace, typeof(string), Privitix.Unit.NONE);
			listField.Add(new DeviceFieldProperty(field, false));
		}

		/// <summary>
		/// Maps PictureName onto the default PictureName field; null for any other field, or when
		/// the default field does not exist.
		/// </summary>
		protected MessageFieldDictionaryEntry? InstallDefaultMapperEntryForCamera(MessageField inField, MessageFieldDictionary defaultMapper)
		{
			if (inField.Name != "PictureName")
				return null;

			MessageField? field = MessageFieldReader.GetReader().FindMessageField("PictureName", MessageNamespace.GetDefaultNamespace());
			return field != null ? defaultMapper.NewFieldEntry(inField, field.Value, false) : (MessageFieldDictionaryEntry?)null;
		}

		/// <summary>
		/// Taking a picture is sent over TCP, the only transport that carries the camera replies.
		/// </summary>
		protected DeviceDefinitionCommandProperty? RegisterCommadForCamera(GateCmd gateCommand)
		{
			switch (gateCommand.Name)
			{
				case "_TakePicture":
					return new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "tcp" });
				default:
					return null;
			}
		}
	}
}
