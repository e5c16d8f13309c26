/*
 * Detects, once per application domain, whether the camera plugin assembly can be loaded, and
 * exposes the answer as CameraInstalled. TryCreatePictureProcessor returns a processor only when
 * it can, and null otherwise.
 */
using WelmeRel.Camera;
using System;

using Privitix.Reflection;
using Privitix.DAO;
using NLog;


namespace WelmeRel.ATrack.Camera
{
    public class CameraPluginServices
    {
        private static NLog.Logger m_nlog;

        static CameraPluginServices()
        {
            m_nlog = LogManager.GetCurrentClassLogger();
            try
            {
                System.Reflection.Assembly assembly = AssemblyLoader.GetAssemblyLoader().Load("WelmeRel.Camera");
                CameraInstalled = true;
            }
            catch (Exception ex)
            {
                // A load failure of any kind disables the camera feature instead of propagating,
                // and is logged at info level.
                CameraInstalled = false;
                m_nlog.Info("ATrack camera feature disabled. Could not load the Camera plugin.");
                m_nlog.InfoException(ex.GetType().FullName, ex);
            }
        }

        public readonly static bool CameraInstalled;


        public static ATrackPictureProcessor TryCreatePictureProcessor()
        {
            if (CameraInstalled)
            {
                return new ATrackPictureProcessor();
            }
            return null;
        }
    }
}
