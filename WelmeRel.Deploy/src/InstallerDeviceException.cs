using System;
using System.Resources;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Thrown when we fail to get the device(s) we need to install an emulator
    /// </summary>
    public class InstallerDeviceException : WelmeRelDeployException
    {
        /// <summary>
        /// Constructs with just a message
        /// </summary>
        /// <param name="strMessage"></param>
        public InstallerDeviceException(string strMessage)
            : base(strMessage)
        { }

        /// <summary>
        /// Constructs with a message and an inner exception
        /// </summary>
        /// <param name="strMessage"></param>
        /// <param name="exInner"></param>
        public InstallerDeviceException(string strMessage, Exception exInner)
            : base(strMessage, exInner)
        { }

        /// <summary>
        /// strLanguageKey is passed through to the base exception unchanged.
        /// </summary>
        public InstallerDeviceException(string strMessage, string strLanguageKey)
            : base(strMessage, strLanguageKey)
        { 
        }
    }
}
