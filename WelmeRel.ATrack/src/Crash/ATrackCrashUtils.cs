/*
 * Tells whether a raw reply is an ASCII crash report: it must start with @P, and its twelfth
 * comma-separated field must be the number 14.
 */
using System;
using System.Text;

using Privitix.Reflection;
using Privitix.Message;
using Privitix.DAO;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Tcp;

using NLog;

namespace WelmeRel.ATrack.Crash
{
    public static class ATrackCrashUtils
    {

        public static bool IsCrashData(byte[] arrData)
        {
            try
            {
                string str = System.Text.Encoding.ASCII.GetString(arrData);
                if (str.StartsWith("@P"))
                {
                    return int.Parse(str.Split(',')[11]) == 14; // Report ID
                }
            }
            catch
            {
            }
            // Decoding or parsing failures, including too few fields or a null array, end here as
            // false.
            return false;
        }
    }
}
