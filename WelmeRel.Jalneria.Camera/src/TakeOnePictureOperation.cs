/*
 * Drives a picture request through each camera listed in a TakeOnePictureState, one call to
 * Execute at a time. At NotStarted, Execute builds a time-based filename and sends a D03 command
 * through the executer. At RequestSent, it waits for a D03 reply from the device and records OK or
 * error. It then moves to the next camera and loops at once, so that camera's command goes out in
 * the same call. The state object is the only thing carried between calls.
 */
using System;

namespace WelmeRel.Jalneria.Camera
{
    public class TakeOnePictureOperation
    {
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        IOperationExecuter m_executer;

        #region Constructor.

        public TakeOnePictureOperation( IOperationExecuter executer )
        {
            if( executer == null )
                throw new ArgumentNullException( "executer" );

            m_executer = executer;
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Returns true only when a D03 reply arrives for the last camera. The caller must pass the
        /// same state on every call, together with whatever data the device sent.
        /// </summary>
        public bool Execute( object oDeviceData, TakeOnePictureState state, DateTime dt )
        {
            bool bFinished = false;

            bool bRetry;
            // Loops again only after a reply moves the state to another camera. The loop is needed
            // because that camera's step is NotStarted and its request must be sent now.
            do
            {

                bRetry = false;
                if( state.Step == TakeOnePictureState.Steps.NotStarted )
                {
                    // Filename is based on the given time.
                    state.Name = dt.ToString( "yyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture ) + "_C" + state.CameraIndex + ".jpg";

                    // If the transport is missing, the step stays NotStarted. A later call then
                    // retries with a new name built from that call's time.
                    try
                    {
                        m_SendTakePictureCmd( state.Name, state.CameraIndex );
                        state.Step = TakeOnePictureState.Steps.RequestSent;
                    }
                    catch( WelmeRel.Online.GateCmdException ex )
                    {
                        // Only a missing-transport error is swallowed. Any other gateway error,
                        // including the empty-IMEI one from m_SendTakePictureCmd, reaches the
                        // caller.
                        if( ex.Message != null && ex.Message.StartsWith( "Could not find transport" ) )
                        {
                            m_nlog.Info( "Transport not available." );
                        }
                        else
                            throw;
                    }
                }
                else if( state.Step == TakeOnePictureState.Steps.RequestSent )
                {
                    Jalneria2Sentence m2s = oDeviceData as Jalneria2Sentence;
                    // Data that is not a D03 sentence leaves the state untouched, so the caller
                    // can keep feeding unrelated messages. Field 3 carries the status.
                    if( m2s != null && m2s.GetField( 2 ) == "D03" )
                    {
                        string strStatus = m2s.GetField( 3 );
                        if( strStatus == "OK" )
                        {
                            state.Step = TakeOnePictureState.Steps.AckReceived;
                        }
                        else
                        {
                            state.Step = TakeOnePictureState.Steps.Error;
                            string strLog = string.Format( "Camera error. Device: {0}, Code: {1}, Camera: {2}", m2s.IMEI, strStatus, state.CameraIndex );
                            // A failure on camera index 1 is logged as an error, while failures on
                            // any other camera are logged only as info.
                            if( state.CameraIndex == 1 )
                                m_nlog.Error( strLog );
                            else
                                m_nlog.Info( strLog );
                        }

                        // Both OK and error replies move on. With cameras [1,2], a reply for 1
                        // sets bRetry and sends to 2, while a reply for 2 returns true.
                        bRetry = state.StartNextCamera();
                        bFinished = !bRetry;
                    }
                }

            } while( bRetry );

            return bFinished;
        }

        /// <summary>
        /// Throws GateCmdException when the device has no IMEI. That message does not match the
        /// transport check, so Execute rethrows it.
        /// </summary>
        void m_SendTakePictureCmd( string strFilename, int iCameraIndex )
        {
            string imei = m_executer.ResolveDevice().IMEI;
            if( string.IsNullOrEmpty( imei ) )
            {
                throw new WelmeRel.Online.GateCmdException( "IMEI is not set." );
            }

            // The payload is the command code, the camera index and the filename, comma separated,
            // for example D03,2,name_C2.jpg.
            Jalneria2Builder builder = new Jalneria2Builder( "A", m_executer.ResolveDevice().IMEI, string.Format( "{0},{1},{2}", "D03", iCameraIndex, strFilename ) );

            m_nlog.Info( "To device: {0}", builder );

            m_executer.SendOutgoingCmdToDevice( builder.ToByteArray(), "tcp", true );
        }

        #endregion Public interface

        public string Description
        {
            get { return "TakeOnePictureOperation"; }
        }

    }
}
