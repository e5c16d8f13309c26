using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace Privitix.Diagnostics
{
    /// <summary>
    /// Small system helpers of the diagnostics: the processor architecture choice and the
    /// extensions the diagnostics log and filter with.
    /// </summary>
    public static class Sys
    {
        /// <summary>
        /// The architecture of a runtime or registry view; current is the running process's.
        /// </summary>
        public enum Arch
        {
            current,
            x86,
            x64
        }

        /// <summary>
        /// A one-line text of an object's public fields and properties for the log, e.g.
        /// "OdbcDriverInfo { Name = MySQL ODBC 5.1 Driver, MajorVersion = 5, ... }".
        /// </summary>
        public static string Repr(this object obj)
        {
            if (obj == null)
                return "null";

            Type type = obj.GetType();
            StringBuilder sb = new StringBuilder(type.Name);
            sb.Append(" {");
            bool bFirst = true;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                sb.Append(bFirst ? " " : ", ").Append(field.Name).Append(" = ").Append(field.GetValue(obj));
                bFirst = false;
            }
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || !property.CanRead)
                    continue;
                sb.Append(bFirst ? " " : ", ").Append(property.Name).Append(" = ").Append(property.GetValue(obj, null));
                bFirst = false;
            }
            sb.Append(" }");
            return sb.ToString();
        }

        /// <summary>
        /// The elements for which the predicate holds, as View.Filter.
        /// </summary>
        public static IEnumerable<T> Filter<T>(this IEnumerable<T> range, Privitix.Functional.UnaryPredicate<T> pred)
        {
            return View.Filter(range, pred);
        }
    

        /// <summary>
        /// Called with the result of a RunAsync work on the thread that started it.
        /// </summary>
        public delegate void CompletedEventHandler<T>(T result);

        /// <summary>
        /// Called about every PROGRESS_INTERVAL ms while a RunAsync work runs, with a count from 0.
        /// </summary>
        public delegate void ProgressChangedEventHandler(int tick);

        private const int PROGRESS_INTERVAL = 300;

        /// <summary>
        /// Runs the work on a background worker; onProgress ticks while it runs and onCompleted gets its
        /// result, both on the calling (UI) thread. An exception of the work is thrown there again.
        /// </summary>
        public static BackgroundWorker RunAsync<T>(Func<T> work, CompletedEventHandler<T> onCompleted, ProgressChangedEventHandler onProgress)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                T result = default(T);
                Exception error = null;
                Thread thread = new Thread(delegate()
                {
                    try
                    {
                        result = work();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                });
                thread.IsBackground = true;
                thread.Start();
                int iTick = 0;
                while (!thread.Join(PROGRESS_INTERVAL))
                    worker.ReportProgress(iTick++);
                if (error != null)
                    throw new TargetInvocationException(error);
                e.Result = result;
            };
            worker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                if (onProgress != null)
                    onProgress(e.ProgressPercentage);
            };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                if (e.Error != null)
                    throw e.Error;
                if (onCompleted != null)
                    onCompleted((T)e.Result);
            };
            worker.RunWorkerAsync();
            return worker;
        }

        /// <summary>
        /// Shell folders by their CSIDL number (the values of Environment.SpecialFolder).
        /// </summary>
        public enum CSIDL
        {
            PROGRAMS = 0x0002,
            STARTUP = 0x0007,
            COMMON_STARTMENU = 0x0016,
            COMMON_PROGRAMS = 0x0017,
            COMMON_STARTUP = 0x0018,
            COMMON_DESKTOPDIRECTORY = 0x0019
        }

        public static string GetSpecialFolderPath(CSIDL csidl)
        {
            return Environment.GetFolderPath((Environment.SpecialFolder)csidl);
        }

        /// <summary>
        /// True when another process of the same program (same process name) runs.
        /// </summary>
        public static bool IsThisAppAlreadyRunning()
        {
            using (Process current = Process.GetCurrentProcess())
            {
                Process[] arrProcesses = Process.GetProcessesByName(current.ProcessName);
                foreach (Process p in arrProcesses)
                    p.Dispose();
                return arrProcesses.Length > 1;
            }
        }

        /// <summary>
        /// True when the current user is an administrator (the Administrators role).
        /// </summary>
        public static bool IsAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Opens an HTML document or a URL in the default browser.
        /// </summary>
        public static void DisplayHtmlDoc(string strDocOrUrl)
        {
            ProcessStartInfo psi = new ProcessStartInfo(strDocOrUrl);
            psi.UseShellExecute = true;
            Process.Start(psi);
        }

        /// <summary>
        /// True when the text is an absolute path without invalid characters.
        /// </summary>
        public static bool ValidateFilePath(string strPath)
        {
            if (string.IsNullOrEmpty(strPath) || strPath.Trim().Length == 0)
                return false;
            if (strPath.IndexOfAny(Path.GetInvalidPathChars()) != -1)
                return false;
            try
            {
                return Path.IsPathRooted(strPath) && Path.GetFullPath(strPath) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
