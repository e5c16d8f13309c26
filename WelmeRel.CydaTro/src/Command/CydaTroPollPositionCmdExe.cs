/*
 * Asks a CydaTro device for a single position. Execute loads the password, with "0000" when empty.
 * It sends one request over tcp without the ack flag, choosing the X-family or A-family form by
 * the device definition type. PendingCommit turns a device error reply into an exception and hands
 * RP sentences and binary reports to the base class. For any other data it returns false, so the
 * command keeps waiting.
 */
using System;
using System.Text;

using Privitix.Reflection;
using Privitix.Directory;

using WelmeRel.Tracks;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.CydaTro;
using WelmeRel.Online.Directory;

namespace WelmeRel.CydaTro.Command
{
   [Loadable(Installable = true, Description = "CydaTro implementation of _PollPosition. Asks device to send one position update.")]
   public class CydaTroPollPositionCmdExe : PollPositionCmdExe
   {
      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      private String m_strDevicePassword = null;

      /// <summary>
      /// Definitions that are neither X-family nor A-family, including a null definition, end in an
      /// exception.
      /// </summary>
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

      /// <summary>
      /// X-family request: $ST+GETPOSITION with only the password field, sent over tcp without the
      /// ack flag.
      /// </summary>
      private void m_ExecuteX()
      {
         // $ST+GETPOSITION

         CydaTroBuilder builder = new CydaTroBuilder();
         builder.SetCommand("$ST+GETPOSITION");
         builder.SetField(1, m_strDevicePassword);
         m_nlog.Info("To device: {0}", builder);
         SendToDevice(builder.ToByteArray(), "tcp", false);
      }

      /// <summary>
      /// When the device definition is A-family, the bare text "AT$GETPDS" is sent with no fields.
      /// The other branch builds the command with field 1 set to 1.
      /// </summary>
      private void m_ExecuteA()
      {
         String strBuilder = null;

         if (OutgoingDevice != null && OutgoingDevice.DeviceDefinition is AFamilyDeviceDefinition)
            strBuilder = "AT$GETPDS";
         else
         {
            CydaTroBuilder builder = new CydaTroBuilder();
            builder.SetCommand("AT$GETPDS");
            builder.SetField(1, 1);// Request one position
            strBuilder = builder.ToString();
         }

         if (String.IsNullOrEmpty(strBuilder) == false)
         {
            m_nlog.Info("To device: {0}", strBuilder);
            // The command text is sent as ASCII bytes over tcp without the ack flag.
            SendToDevice(Encoding.ASCII.GetBytes(strBuilder), "tcp", false);
         }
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

      public override String Namespace
      {
         get { return "CydaTro"; }
      }

      public override Boolean RequiresAck
      {
         get { return true; }
      }
   }
}
