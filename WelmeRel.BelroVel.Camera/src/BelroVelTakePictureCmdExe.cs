/*
 * Sends a take-picture request to the device and finishes when picture data arrives. Execute runs
 * step one, which writes the request over TCP. Later device data reaches ExecuteStep through
 * PendingCommit, and in step two a picture packet, either a text sentence or a binary report,
 * marks the command finished. Progress moves through three stages: sending, sent and finished.
 */
#region Using Directives

using System;
using System.Text;
using Privitix.Reflection;
using Privitix.Text;
using WelmeRel.Online;
using WelmeRel.Online.Command.Outgoing;
using NLog;
using Privitix.Nmea;
using WelmeRel.Tracks;
using Privitix.Geo;
using WelmeRel.Online.Net;
using WelmeRel.Camera;

#endregion

namespace WelmeRel.BelroVel.Camera
{
    [Loadable(Installable = true,
        Description = "BelroVel implementation of _TakePicture"
        )]
    public class BelroVelTakePictureCmdExe : ConfigCmd
    {
        static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A value of -1 means not yet resolved; CameraIndex fills it in on first read.
        /// </summary>
        int m_iCameraIndex = -1;

        #region ConfigCmd Members

        public override string Namespace { get { return "BelroVel"; } }

        public override string Name { get { return "_TakePicture"; } }

        /// <summary>
        /// Acks for this command is required because the device sends the picture/pictures
        /// last when the command has been acked back to WelmeRel Server.
        /// </summary>
        public override bool RequiresAck { get { return true; } }

        protected int CameraIndex
        {
            get
            {
                // Resolved once: with no CameraIndex parameter the camera is 1, a positive integer
                // parameter replaces it, and anything else, such as "0" or "abc", throws.
                if (m_iCameraIndex == -1)
                {
                    m_iCameraIndex = 1; // default camera is 1

                    TemplateVariable tv = GetParameter("CameraIndex");

                    if (tv != null)
                    {
                        int iCameraIndex;
                        if (int.TryParse(tv.Value, out iCameraIndex) && iCameraIndex > 0)
                        {
                            m_iCameraIndex = iCameraIndex;
                        }
                        else
                        {
                            throw new GateCmdException("Invalid camera index: ", tv.Value);
                        }
                    }
                }

                return m_iCameraIndex;
            }
        }

        protected override void Execute()
        {
            UpdateProgress(1, 3, "Sending request", null);

            ExecuteStep(null);
        }

        public override bool PendingCommit(object oDeviceData, string strCustomState)
        {
            return ExecuteStep(oDeviceData);
        }

        public bool ExecuteStep(object oDeviceData)
        {
            bool bIsFinished = false;

            try
            {
                if (StepCurrent == 1)
                {
                    // Falls back to "000000" when the device has no password set.
                    string strPassword = "000000";

                    if (!string.IsNullOrEmpty(OutgoingDevice.DevicePassword))
                    {
                        strPassword = OutgoingDevice.DevicePassword;
                    };

                    // For example, password 123456 and camera 2 produce the ASCII command
                    // "*123456,210,2#".
                    SendToDevice(Encoding.ASCII.GetBytes("*" + strPassword + ",210," + CameraIndex.ToString() + "#"), "tcp", true);

                    UpdateProgress(2, 3, "Request sent", null);
                }
                else if (StepCurrent == 2)
                {
                    // The as-casts yield null for other data types, and IsPictureBase rejects
                    // null, so any other device data leaves the command unfinished and waiting.
                    Sentence sen = oDeviceData as Sentence;
                    if (BelroVelPictureBase.IsPictureBase(sen)
                        || ((oDeviceData as BelroVel4ReportPicture) != null)
                        )
                    {
                        UpdateProgress(3, 3, "Finished", null);
                        bIsFinished = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing transport is logged as info and swallowed, so the step returns false
                // without failing the command; all other errors are logged and rethrown.
                if (ex is GateCmdException && ex.Message != null &&
                    ex.Message.StartsWith("Could not find transport"))
                {
                    m_nlog.Info("Transport not available.");
                }
                else
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    throw;
                }

            }

            return bIsFinished;
        }

        #endregion
    }
}
