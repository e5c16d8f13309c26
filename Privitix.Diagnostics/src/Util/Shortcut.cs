using System;
using System.IO;
using System.Reflection;

namespace Privitix.Util
{
    /// <summary>
    /// Start-menu and desktop shortcuts.
    /// </summary>
    public static class Shortcut
    {
        /// <summary>
        /// Writes an Internet shortcut (strPath + ".url") to the URL.
        /// </summary>
        public static void CreateInternetShortcut(string strPath, string strUrl)
        {
            File.WriteAllText(strPath + ".url", "[InternetShortcut]\r\nURL=" + strUrl + "\r\n");
        }

        /// <summary>
        /// Writes a shell link (strPath + ".lnk") to the target file through the Windows Script Host
        /// shell object; throws where that is not available.
        /// </summary>
        public static void CreateShortcut(string strPath, string strTargetPath)
        {
            Type typeShell = Type.GetTypeFromProgID("WScript.Shell");
            if (typeShell == null)
                throw new PlatformNotSupportedException("WScript.Shell is not available: no shortcut " + strPath);
            object shell = Activator.CreateInstance(typeShell);
            object link = typeShell.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { strPath + ".lnk" });
            Type typeLink = link.GetType();
            typeLink.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { strTargetPath });
            typeLink.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, link, new object[] { Path.GetDirectoryName(strTargetPath) });
            typeLink.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
        }
    }
}
