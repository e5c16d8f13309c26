/*
 * Runs the take-picture command as a two-step pending command. Execute fails fatally when the
 * camera plugin is missing, then runs step 1, which sends the capture request to the device over
 * TCP. PendingCommit passes each device reply to the same ExecuteStep. In step 2 that method uses
 * the report ID to decide whether the command completed, failed or must keep waiting.
 */
using System;
using System.Text;

using Privitix.Reflection;
using Privitix.Message;
using Privitix.DAO;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Net.Tcp;

using NLog;

namespace WelmeRel.ATrack.Camera
{
    [Loadable(Installable = true, Description = "ATrack take picture command.")]
    public class ATrackTakePictureCmdExe : ConfigCmd
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region IConfigCmd Members

        public override bool RequiresAck
        {
            get { return true; }
        }

        #endregion

        public override string Name
        {
            get
            {
                return "_TakePicture";
            }
        }

        public override string Namespace
        {
            get
            {
                return "ATrack";
            }
        }


        protected override void Execute()
        {
            if (!CameraPluginServices.CameraInstalled)
            { throw new QueueFatalError("Camera plugin is not installed"); }

            this.UpdateProgress(1, 3, "Sending request", null);

            ExecuteStep(null);
        }


        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            return ExecuteStep(oDeviceData);
        }

        protected bool ExecuteStep(object oDeviceData)
        {
            bool executedComplete = false;
            if (this.StepCurrent == 1)
            {
                try
                {
                    string devicePassword = null;
                    // A configured password goes before the argument, followed by a comma:
                    // password pw gives AT$GCAM=pw,3, and no password gives AT$GCAM=3.
                    if (this.OutgoingDevice != null && !String.IsNullOrEmpty(this.OutgoingDevice.DevicePassword))
                    {
                        devicePassword = this.OutgoingDevice.DevicePassword + ",";
                    }
                    this.SendToDevice(System.Text.Encoding.ASCII.GetBytes(String.Format("AT$GCAM={0}3", devicePassword)), "tcp", true);

                    this.UpdateProgress(2, 3, "Request sent", null);
                }
                catch (WelmeRel.Online.GateCmdException ex)
                {
                    // A missing transport means the device is not connected. Progress stays at
                    // step 1 with a waiting note, and false is returned instead of failing the
                    // command.
                    if (ex.Message != null && ex.Message.StartsWith("Could not find transport"))
                    {
                        this.UpdateProgress(1, 3, "Waiting for the device to connect", null);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else if (this.StepCurrent == 2)
            {
                // Validate end transfering
                int iReportID = -1;

                ATrackBinaryReport report = oDeviceData as ATrackBinaryReport;
                if (report != null && report.Status.ContainsKey("ReportID"))
                {
                    // The status value is stored boxed as a double, so it is unboxed to double
                    // before the conversion to int.
                    iReportID = (int)(double)report.Status["ReportID"];
                }
                else
                {
                    string strReportData = oDeviceData as string;
                    if (strReportData != null && strReportData.StartsWith("@P"))
                    {
                        // An ASCII reply starting with @P counts as report 26, the same as a
                        // binary success report.
                        iReportID = 26; // For CP file
                    }
                }

                // Report 26 completes the command and 27 fails it fatally. Any other reply returns
                // false, so later replies are still checked.
                if (iReportID == 26 || iReportID == 27)
                {
                    if (iReportID == 26)
                    {
                        this.UpdateProgress(3, 3, "Device will send the picture soon...", null);
                        executedComplete = true;
                    }
                    else if (iReportID == 27)
                    {
                        throw new QueueFatalError("Picture taking failed");
                    }
                }
            }
            return executedComplete;
        }
    }
}
