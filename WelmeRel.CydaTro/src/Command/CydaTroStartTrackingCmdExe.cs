/*
 * Starts periodic position reporting on a CydaTro device. Execute loads the password, with "0000"
 * when empty, and dispatches by definition type. X-family devices get $ST+TRACKING with a time
 * filter and mode chosen by device and transport. A-family devices get AT$PDSR, whose field 1 is a
 * bitmask of the filters in use. Both are sent over tcp without the ack flag. PendingCommit turns
 * error replies into exceptions and passes position data to the base class.
 */
using System;

using Privitix.Reflection;

using WelmeRel.Tracks;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.CydaTro.Command
{
   [Loadable(Installable = true, Description = "CydaTro implementation of _StartTracking. Asks device to send one position update.")]
   public class CydaTroStartTrackingCmdExe : StartTrackingCmdExe
   {
      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      private String m_strDevicePassword = null;

      protected override void Execute()
      {
         m_strDevicePassword = OutgoingDevice.DevicePassword;
         if ((String.IsNullOrEmpty(m_strDevicePassword) == true))
            m_strDevicePassword = "0000";

         IntelliTracDeviceDefinition devDef = OutgoingDevice.DeviceDefinition as IntelliTracDeviceDefinition;

         if (devDef is XFamilyDeviceDefinition)
            this.m_ExecuteX();
         else if (devDef is AFamilyDeviceDefinition)
            this.m_ExecuteA();
         else
            throw new GateCmdException("Device type not set");
      }

      private void m_ExecuteX()
      {
         IntelliTracDeviceDefinition devDef = OutgoingDevice.DeviceDefinition as IntelliTracDeviceDefinition;

         CydaTroBuilder builder = new CydaTroBuilder();
         builder.SetCommand("$ST+TRACKING");
         builder.SetField(1, m_strDevicePassword);
         builder.SetField(2, Motion == true ? 5 : 1);  // Movement position configuration, 1 = operating mode, 5 = parking mode

         // X8 always takes TimeFilter and leaves field 7 unset. Other X devices compare Transport
         // with "sms" exactly, so the case must match. "sms" gives SmsTimeFilter and mode 2;
         // anything else gives TimeFilter and mode 3.
         if (devDef is X8DeviceDefinition)
            builder.SetField(3, TimeFilter);
         else
         {
            // X1, etc
            if (Transport == "sms")
            {
               builder.SetField(3, SmsTimeFilter);
               builder.SetField(7, 2);
            }
            else
            {
               builder.SetField(3, TimeFilter);
               builder.SetField(7, 3); // Automatic switch
            }
         }

         // Fields 5 and 6 get the same fixed values for every X-family device.
         builder.SetField(5, 0);
         builder.SetField(6, 1);
         m_nlog.Info("To device: {0}", builder);
         SendToDevice(builder.ToByteArray(), "tcp", false);
      }

      /// <summary>
      /// Reads the filters from the owner's track recorder and builds the bitmask in data: bit 0
      /// (value 1) when a time filter is set, and bit 3 (value 8) when a direction filter is set.
      /// On gprs, with TimeFilter 60 and DirectionFilter 30, fields 2 and 4 become 60 and 30 and
      /// field 1 becomes 1 | 8 = 9.
      /// </summary>
      private void m_ExecuteA()
      {
         CydaTroBuilder builder = new CydaTroBuilder();
         builder.SetCommand("AT$PDSR");

         Int32 data = 0;

         TrackRecorder rec = OutgoingDevice.DeviceOwner.LifeTrackRecorder;

         if (Transport == "sms")
         {
            // On SMS only the SMS time filter counts. With a zero filter, field 2 stays unset and
            // the mask stays 0.
            if (rec.SmsTimeFilter != 0)
            {
               builder.SetField(2, (Int32)rec.SmsTimeFilter);
               data |= (1 << 0);
            }
            builder.SetField(5, 8);
         }
         else
         {
            // Zeros are written first so fields 2 to 4 are present even when a filter is off;
            // non-zero filters overwrite them.
            builder.SetField(2, 0);
            builder.SetField(3, 0);
            builder.SetField(4, 0);
            if (rec.TimeFilter != 0)
            {
               builder.SetField(2, (Int32)rec.TimeFilter);
               data |= (1 << 0);
            }
            if (rec.DirectionFilter != 0)
            {
               builder.SetField(4, (Int32)rec.DirectionFilter);
               data |= (1 << 3);
            }

            builder.SetField(5, 2);
         }
         // Field 1 is written only after both filter checks, when the mask is complete.
         builder.SetField(1, data);
         builder.SetField(6, 0);
         builder.SetField(7, 0);
         builder.SetField(8, 1); // Standalone delivery of scheduled reports
         builder.SetField(9, 0);

         m_nlog.Info("To device: {0}", builder);
         SendToDevice(builder.ToByteArray(), "tcp", false);
      }

      public override Boolean PendingCommit(Object oDeviceData, String strCustomState)
      {
         CydaTroSentence sentence = oDeviceData as CydaTroSentence;
         Boolean bResult = false;

         m_strDevicePassword = OutgoingDevice.DevicePassword;
         if ((String.IsNullOrEmpty(m_strDevicePassword) == true))
            m_strDevicePassword = "0000";

         if (CydaTroER.IsER(sentence))
         {
            CydaTroER er = new CydaTroER(sentence);
            throw new GateCmdException(String.Format("Error from device {0}, code {1}", OutgoingDevice, er.ErrorCode));
         }
         else if (CydaTroRP.IsRP(sentence) || oDeviceData is CydaTroBinaryReport)
            bResult = base.PendingCommit(oDeviceData, strCustomState);

         return bResult;
      }

      public override Boolean RequiresAck
      {
         get { return true; }
      }

      public override String Namespace
      {
         get { return "CydaTro"; }
      }
   }
}
