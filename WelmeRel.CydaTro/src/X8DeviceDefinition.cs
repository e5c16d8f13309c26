/*
 * Describes the IntelliTrac X8 device type: a fixed identity and name, the message fields its
 * reports add, the commands it accepts with their transports, and how extra report text becomes
 * status. The command classes test for this type to choose their X8-specific steps.
 */
using System;
using System.Collections.Generic;

using Privitix.Serialization;
using Privitix.Reflection;

using WelmeRel.Tracks;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;


namespace WelmeRel.CydaTro
{
   [Serialize]
   [Loadable(Description = "CydaTro IntelliTrac X8", Installable = true)]
   public class X8DeviceDefinition : XFamilyDeviceDefinition
   {
      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      /// <summary>
      /// A constant identifier, the same on every call; it is serialized with the definition.
      /// </summary>
      [Serialize]
      public override Guid DefaultGuid { get { return new Guid("{CFA95955-703E-4d4d-9889-96858E7AC580}"); } }

      [Serialize]
      public override String Name { get { return "IntelliTrac X8"; } }

      public override String Description { get { return "IntelliTrac X8"; } }

      /// <summary>
      /// Calls the base list first, then appends eight boolean inputs, two analog inputs,
      /// CustomData, RFID, eight boolean outputs and ReportID. The flag passed with each field is
      /// true for every field except the two string fields, CustomData and RFID.
      /// </summary>
      protected override void InstallMessageFields(Privitix.Message.MessageNamespace deviceNamespace, List<DeviceFieldProperty> listFields)
      {
         base.InstallMessageFields(deviceNamespace, listFields);

         Privitix.Message.MessageField field = new Privitix.Message.MessageField("Input1", "Input1", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Input2", "Input2", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Input3", "Input3", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Input4", "Input4", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Input5", "Input5", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Input6", "Input6", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Input7", "Input7", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Input8", "Input8", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("AnalogInput9", "Analog Input 9", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("AnalogInput10", "Analog Input 10", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
         listFields.Add(new DeviceFieldProperty(field, true));

         // Field 14 of a report fills this entry, unless the report is an RFID report (see
         // AddStatusMessages).
         field = new Privitix.Message.MessageField("CustomData", "Custom data added last to report.", deviceNamespace, typeof(System.String), Privitix.Unit.NONE);
         listFields.Add(new DeviceFieldProperty(field, false));

         field = new Privitix.Message.MessageField("RFID", "RFID tag.", deviceNamespace, typeof(System.String), Privitix.Unit.NONE);
         listFields.Add(new DeviceFieldProperty(field, false));

         field = new Privitix.Message.MessageField("Output1", "Output1", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Output2", "Output2", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Output3", "Output3", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Output4", "Output4", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Output5", "Output5", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Output6", "Output6", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Output7", "Output7", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("Output8", "Output8", deviceNamespace, typeof(System.Boolean), Privitix.Unit.BOOLEAN);
         listFields.Add(new DeviceFieldProperty(field, true));

         field = new Privitix.Message.MessageField("ReportID", "Report ID field.", deviceNamespace, typeof(System.Double), Privitix.Unit.NONE);
         listFields.Add(new DeviceFieldProperty(field, true));

      }

      /// <summary>
      /// Maps four command names to their allowed transports; any other command name gets null.
      /// Each of the three tracking and poll commands has a single entry holding the text
      /// "sms,gprs". _GprsSettings allows only "sms", which matches the setup chain starting by
      /// SMS.
      /// </summary>
      protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
      {
         DeviceDefinitionCommandProperty? property = null;

         switch (gateCommand.Name)
         {
            case "_StartTracking":
               property = new DeviceDefinitionCommandProperty(gateCommand.Name, new String[] { "sms,gprs" });
               break;

            case "_StopTracking":
               property = new DeviceDefinitionCommandProperty(gateCommand.Name, new String[] { "sms,gprs" });
               break;

            case "_PollPosition":
               property = new DeviceDefinitionCommandProperty(gateCommand.Name, new String[] { "sms,gprs" });
               break;

            case "_GprsSettings":
               property = new DeviceDefinitionCommandProperty(gateCommand.Name, new String[] { "sms" });
               break;
         }

         return property;
      }

      /// <summary>
      /// X8 reports no angular tracking, so its setup steps send no direction-filter field.
      /// </summary>
      public override Boolean SupportsAngularTracking
      {
         get { return false; }
      }

      /// <summary>
      /// After the base status entries, the text in field 14 of the report sentence is added. It
      /// goes under "RFID" when ReportID is 21 and under "CustomData" otherwise. When the field is
      /// null, neither key is written.
      /// </summary>
      public override void AddStatusMessages(CydaTroRP rp, Dictionary<String, Object> dicStatus)
      {
         base.AddStatusMessages(rp, dicStatus);

         CydaTroSentence sentence = (CydaTroSentence)rp.ToSentence();
         String data = sentence.GetField(14);
         if (data != null)
         {
            if (rp.ReportID == 21)
               dicStatus["RFID"] = data;
            else
               dicStatus["CustomData"] = data;
         }
      }
   }
}
