using WelmeRel.Chat.Command;
using Privitix.Reflection;
using Privitix.Message;

using Privitix.Nmea;
using WelmeRel.Jalneria;

namespace WelmeRel.Jalneria.Chat
{
    [Loadable(Installable = true, Description="_SendChatText for Jalneria V1.6 GPRS Protocol")]
    public class GprsProtocol16SendChatTextCmdExe : SendChatTextCmdExe
    {
        #region Properties

        public override string Namespace
        {
            get
            {
                return "Jalneria";
            }
        }

        /// <summary>
        /// The command stays open after sending until the tracker confirms C13 with OK.
        /// </summary>
        public override bool RequiresAck
        {
            get
            {
                return true;
            }
        }


        public override Privitix.Message.QueueExecuteMode QueueExecuteMode
        {
            get
            {
                return Privitix.Message.QueueExecuteMode.DoNotCare;
            }
        }

        #endregion
        public override void Commit()
        {
            // With no device data, this only sends the message at step 0; the acknowledgement is
            // handled through PendingCommit.
            m_Commit(null, null); // Launches the command
            base.Commit(); // Signals completed
        }

        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            return m_Commit(oDeviceData, strCustomState);
        }

        private bool m_Commit(object oDeviceData, string strCustomState)
        {
            if (base.StepCurrent == 0)
            {
                Jalneria2Builder builder;
                // Payload is "C13,<popup flag>,E,<text>", where the flag is "1" for a pop-up and
                // "0" otherwise; for example a pop-up "Hi" becomes "C13,1,E,Hi".
                builder = new Jalneria2Builder("A",this.OutgoingDevice.IMEI,"C13," + (Popup == true ? "1" : "0") + ",E," + ChatText);
                
                SendToDevice(builder.ToByteArray());

                //Change the status of the command
                UpdateProgress(1, 2, "Completed", "Completed");

                // return false means we are still not completed and PendingCommit() will be called again when incoming data is received
                return false;
            }
            else if (base.StepCurrent == 1)
            {
                Jalneria2Sentence sentence = oDeviceData as Jalneria2Sentence;
                // Any incoming data that is not a Jalneria2Sentence acknowledging C13 with OK
                // leaves the command pending, so unrelated tracker reports are ignored.
                if ((sentence == null) ||
                    (sentence.GetField(2)!="C13")||(sentence.GetField(3)!="OK"))
                {
                    // invalid response on our command; we still wait
                    return false;
                }
                // Step 2 of 2 marks the acknowledged state; only this path returns true and ends
                // the command.
                UpdateProgress(2, 2, "Completed", "Completed");
                return true;
            }

            // Steps beyond 1 never complete here.
            return false;
        }

    }
}
