/*
 * Downloads a zip deploy package over HTTP, unpacks it into a temporary folder, checks the package
 * found there against the expected name, namespace, versions and checksum, and then unpacks it
 * again into DestinationRootPath\Namespace\Name. Execute only reads the parameters and starts an
 * asynchronous request. The rest runs on thread-pool callbacks: m_HandleGetResponse handles the
 * response, and TimeoutCallback aborts the request when the wait expires. On failure, each
 * callback stores the exception in m_Error under m_oLock and notifies DeployOperationExecuter,
 * while success raises DownloadUnzipCompleted and sends the finished notice. Callers therefore
 * learn the outcome only through those notices, the two events or the Error property.
 */
using Privitix.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Privitix.Threading;
using Ionic.Zip;
using System.IO;
using System.Threading;
using NLog;
using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Directory;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// DownloadUnzipOperation class.
    /// </summary>
    [Privitix.Reflection.Loadable]
    public class DownloadUnzipOperation : DeployOperation
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Last '/'-separated segment of DownloadUrl, set in Execute and reused as the file name of
        /// the downloaded zip in the temp folder.
        /// </summary>
        string m_strFileName;
        string m_strStepIndex;
        string m_strDownloadUrl;
        /// <summary>
        /// Optional. When no TempDownloadPath parameter is given, m_HandleGetResponse fills this
        /// with a generated folder, and later steps extract to and delete that same folder.
        /// </summary>
        string m_strTempDownloadPath;
        string m_strDestinationRootPath;
        string m_strDeployPackageName;
        string m_strDeployPackageNamespace;
        string m_strDeployPackagePackageVersion;
        string m_strDeployPackageServerVersion;
        /// <summary>
        /// Passed to ThreadPool.RegisterWaitForSingleObject, so it is read as milliseconds; -1
        /// waits without limit.
        /// </summary>
        int m_iWebRequestResponseTimeout;
        /// <summary>
        /// Compared as an exact string with the value that the discovered package's CreateCheckSum
        /// returns.
        /// </summary>
        string m_strCheckSum;

        /// <summary>
        /// Raised with null event args on the thread-pool thread that handled the response, after
        /// the final extraction and temp cleanup succeed.
        /// </summary>
        public event EventHandler DownloadUnzipCompleted;
        /// <summary>
        /// Raised with null event args from m_HandleGetResponse when any step after the request
        /// fails. It is not raised by the timeout path.
        /// </summary>
        public event EventHandler DownloadUnzipError;

        /// <summary>
        /// This name identifies the operation in the finished and error notices sent to
        /// DeployOperationExecuter.
        /// </summary>
        public override string Name
        {
            get
            {
                return "DownloadUnzip";
            }
        }

        /// <summary>
        /// Runs synchronously only up to starting the request, so bad parameters, a non-zip URL or
        /// a failure to create the request surface here as exceptions. Download and unzip errors
        /// arrive later through the callbacks.
        /// </summary>
        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute DownloadUnzip");

            // StepIndex, TempDownloadPath and BackupDeployPackage are absent from this list, so
            // they are optional and may come back null from GetValue.
            ValidateParameterNotMissing(lstParameters, "DownloadUrl", "DestinationRootPath", 
                                                       "DeployPackageName", "DeployPackageNamespace", 
                                                       "DeployPackagePackageVersion", "DeployPackageServerVersion", 
                                                       "WebRequestResponseTimeout", "CheckSum");

            m_strStepIndex = GetValue(lstParameters, "StepIndex");
            m_strDownloadUrl = GetValue(lstParameters, "DownloadUrl");
            m_strTempDownloadPath = GetValue(lstParameters, "TempDownloadPath");
            m_strDestinationRootPath = GetValue(lstParameters, "DestinationRootPath");
            m_strDeployPackageName = GetValue(lstParameters, "DeployPackageName");
            m_strDeployPackageNamespace = GetValue(lstParameters, "DeployPackageNamespace");
            m_strDeployPackagePackageVersion = GetValue(lstParameters, "DeployPackagePackageVersion");
            m_strDeployPackageServerVersion = GetValue(lstParameters, "DeployPackageServerVersion");
            // Int32.Parse throws FormatException for non-numeric text; this sits outside any try,
            // so the exception reaches the caller directly.
            m_iWebRequestResponseTimeout = Int32.Parse(GetValue(lstParameters, "WebRequestResponseTimeout"));
            m_strCheckSum = GetValue(lstParameters, "CheckSum");

            bool backupDeployPackage = false;
            string backupDeployPackageStringValue = GetValue(lstParameters, "BackupDeployPackage");

            // A missing or unparsable BackupDeployPackage value leaves the flag false, because
            // TryParse sets false on failure.
            if (backupDeployPackageStringValue != null)
            {
                bool.TryParse(backupDeployPackageStringValue, out backupDeployPackage);
            }

            string[] strTemp = m_strDownloadUrl.Split('/');
            
            if (strTemp.Length > 0)
            {
                m_strFileName = strTemp[strTemp.Length - 1];

                string[] strTemps = m_strFileName.Split('.');

                // The comparison ignores case, so "App.ZIP" is accepted. A URL whose last segment
                // ends in anything but ".zip", such as one with a query string after it, is
                // rejected.
                if (String.Compare(strTemps[strTemps.Length - 1], "zip", true) == 0)
                {
                    try
                    {
                        HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(m_strDownloadUrl);

                        // The request travels as the async state, so m_HandleGetResponse can read
                        // it back and call EndGetResponse on it.
                        IAsyncResult handle = request.BeginGetResponse(new AsyncCallback(m_HandleGetResponse), request);

                        // BeginGetResponse has no timeout of its own, so this one-shot wait on the
                        // async handle calls TimeoutCallback either when the response completes
                        // (timedOut false) or when the wait expires (timedOut true).
                        ThreadPool.RegisterWaitForSingleObject(handle.AsyncWaitHandle, TimeoutCallback, request, m_iWebRequestResponseTimeout, true);
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException(ex.GetType().ToString(), ex);
                        string strError = "Error creating HTTP web request. Error message: {0}" + ex.Message;
                        m_nlog.Error(strError);
                        throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_HTTPWEBREQUEST, WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + ex.Message);
                    }
                }
                else
                {
                    string strError = "Uri is not a zip file";
                    m_nlog.Error(strError);
                    throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_URINOTZIPFILE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strError);
                }
            }
            else
            {
                string strError = "Uri is not a zip file";
                m_nlog.Error(strError);
                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_URINOTZIPFILE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strError);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the response is ready, or when an aborted request
        /// completes. Each failure inside is wrapped as a WelmeRelDeployException, then caught by
        /// the ex2 handler, which raises DownloadUnzipError and records the error.
        /// </summary>
        void m_HandleGetResponse(IAsyncResult asynchronousResult)
        {
            try
            {
                // The finally block below closes this round trip and the session round trip
                // whether the download succeeds or fails.
                DAOFactory.StartRoundTrip(DAOFactory.PoolID.Local);
                try
                {
                    try
                    {
                        DAOFactory.BlockRoundTrip = false;

                        bool bSuccessfulResponse = false;
                        string strZipFile = null;
                        string strDestinationFilePath = null;

                        WelmeRel.Online.Directory.SystemUser user = new WelmeRel.Online.Directory.SystemUser();
                        Privitix.Directory.AuthenticationManager manager = new Privitix.Directory.AuthenticationManager();

                        manager.CreateSession(user, "void");

                        HttpWebResponse response = null;
                        HttpWebRequest request = null;

                        try
                        {
                            request = (HttpWebRequest)asynchronousResult.AsyncState;

                            request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                            // After TimeoutCallback has called Abort, this throws a WebException,
                            // so a timed-out request also takes the error path here.
                            response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                        }
                        catch (WebException wex)
                        {
                            m_nlog.ErrorException(wex.GetType().ToString(), wex);
                            string strRequestUri = (request != null && request.RequestUri != null) ? request.RequestUri.AbsoluteUri : null;
                            string strError = String.Format("Error getting web response (probably timed out). Request URI: {0}. Web Exception Status: {1}. Error message: {2}", strRequestUri, wex.Status, wex.Message);
                            m_nlog.Error(strError);
                            throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_HTTPWEBRESPONSE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strError);
                        }

                        try
                        {
                            if (m_strTempDownloadPath == null)
                            {
                                // Example layout: <TempDownloadsAbsolutePath>\<UTC day as
                                // yyyy-MM-dd>\<new GUID>. The GUID keeps concurrent downloads on
                                // the same day apart.
                                m_strTempDownloadPath = ServerConfiguration.TempDownloadsAbsolutePath + "\\" + DateTime.UtcNow.ToString("yyyy-MM-dd") + "\\" + System.Guid.NewGuid().ToString();
                            }

                            DirectoryInfo dirInfo = new DirectoryInfo(m_strTempDownloadPath);

                            if (!dirInfo.Exists)
                            {
                                dirInfo.Create();
                            }

                            // Backslashes are hard-coded, so the paths are Windows-style.
                            strZipFile = m_strTempDownloadPath + "\\" + m_strFileName;

                            byte[] buffer = new byte[2047];

                            using (Stream httpWebStream = response.GetResponseStream())
                            {
                                using (FileStream fileStream = new FileStream(strZipFile, FileMode.Create))
                                {
                                    int bytesRead;
                                    // Copies in chunks until Read returns 0 at the end of the
                                    // stream. The last pass writes zero bytes, which changes
                                    // nothing.
                                    do
                                    {
                                        bytesRead = httpWebStream.Read(buffer, 0, buffer.Length);
                                        fileStream.Write(buffer, 0, bytesRead);
                                    }
                                    while (bytesRead != 0);

                                    fileStream.Flush();
                                }
                            }


                            bSuccessfulResponse = true;
                        }
                        catch (Exception ex)
                        {
                            m_nlog.ErrorException(ex.GetType().ToString(), ex);
                            string strError = String.Format("Error writing HTTP web response to file. Error message: {0}", ex.Message);
                            m_nlog.Error(strError);
                            throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_WRITEWEBRESPONSE + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + ex.Message);
                        }

                        if (bSuccessfulResponse)
                        {
                            // The first extraction goes to the temp folder, next to the zip
                            // itself, so the package can be inspected before anything at the
                            // destination is touched.
                            using (ZipFile zipDeployPackage = ZipFile.Read(strZipFile))
                            {
                                foreach (ZipEntry zipEntry in zipDeployPackage)
                                {
                                    zipEntry.Extract(m_strTempDownloadPath, ExtractExistingFileAction.OverwriteSilently);
                                }
                            }

                            // Throws DeployOperationException on any mismatch. Because this is
                            // outside the inner try blocks, it goes straight to the ex2 handler,
                            // and the destination folder stays as it was.
                            ValidateDownloadedPackage(m_strTempDownloadPath);

                            //extract to final location
                            strDestinationFilePath = m_strDestinationRootPath + "\\" + m_strDeployPackageNamespace + "\\" + m_strDeployPackageName;

                            try
                            {
                                DirectoryInfo dirInfoFinalDestination = new DirectoryInfo(strDestinationFilePath);

                                // An existing destination is emptied first, so files from an older
                                // package are not mixed with the new one; a missing one is
                                // created.
                                if (dirInfoFinalDestination.Exists)
                                {
                                    Privitix.IO.FS.RemoveFiles(strDestinationFilePath);
                                }
                                else
                                {
                                    dirInfoFinalDestination.Create();
                                }

                                // The zip is read a second time rather than copying the temp
                                // extraction, so the destination gets the archive contents only.
                                using (ZipFile zipDeployPackageCopy = ZipFile.Read(strZipFile))
                                {
                                    foreach (ZipEntry zipEntry in zipDeployPackageCopy)
                                    {
                                        zipEntry.Extract(strDestinationFilePath, ExtractExistingFileAction.OverwriteSilently);
                                    }
                                }

                                DirectoryInfo dirInfo2 = new DirectoryInfo(m_strTempDownloadPath);

                                if (dirInfo2.Exists)
                                {
                                    // The temp folder is removed only on this success path. After
                                    // a failure, the downloaded zip and its extracted files stay
                                    // in place.
                                    FS.RemoveFiles(m_strTempDownloadPath, true);
                                }

                                if (DownloadUnzipCompleted != null)
                                {
                                    DownloadUnzipCompleted(this, null);
                                }

                                // This is the completion signal for an operation whose
                                // FinishedWhenExecuted is false.
                                DeployOperationExecuter.SendDeployOperationFinished(Name);
                            }
                            catch (Exception ex)
                            {
                                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                                string strError = String.Format("Error unziping zip file on path {0} to destination directory path {1}. Exception message: {2}.", strZipFile, strDestinationFilePath, ex.Message);
                                m_nlog.Error(strError);
                                throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.CMD_EX_WELMERELDEPLOYEXCEPTION_UNZIP + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + ex.Message);
                            }                            
                        }
                    }
                    catch (Exception ex2)
                    {
                        m_nlog.ErrorException(ex2.GetType().ToString(), ex2);
                        m_nlog.Error(ex2.ToString());

                        if (DownloadUnzipError != null)
                        {
                            DownloadUnzipError(this, null);
                        }

                        // The error is stored and the notice is sent under the same lock that the
                        // Error getter and TimeoutCallback use, so a reader never sees a stored
                        // error before its notice is sent.
                        using (TimedLock lk = TimedLock.Lock(m_oLock))
                        {
                            m_Error = ex2;
                            DeployOperationExecuter.SendDeployOperationError(Name, ex2.Message);
                        }
                    }
                }
                finally
                {
                    // Ends the session created by CreateSession above and the DAO round trip, even
                    // when an error was reported.
                    Session.EndSessionRoundTrip();
                    DAOFactory.EndRoundTrip("m_HandleGetResponse");

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs once per request. When timedOut is false the response arrived in time and nothing
        /// happens. Otherwise the request is aborted, and the exception thrown right after is
        /// caught locally just to record it as the operation error.
        /// </summary>
        private void TimeoutCallback(object state, bool timedOut)
        {
            try
            {
                // The operation has timed out, probably the HTTP connection to WelmeRel Repository Service
                // has hanged. Try to abort the operation
                try
                {
                    if (timedOut)
                    {
                        m_nlog.Error("Web request timed out");

                        HttpWebRequest request = state as HttpWebRequest;

                        if (request != null)
                        {
                            // Aborting also completes the pending BeginGetResponse, so
                            // m_HandleGetResponse runs too and reports its own WebException
                            // failure.
                            request.Abort();

                            throw new WelmeRelDeployException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_DEPLOYPACKAGE_WEBREQUEST_TIMEOUT + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + "Web request timed out");
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Error when web request timed out: {0}", ex.Message);

                    // Uses the same lock as m_HandleGetResponse. Whichever path runs last leaves
                    // its exception in m_Error.
                    using (TimedLock lk = TimedLock.Lock(m_oLock))
                    {
                        m_Error = ex;
                        DeployOperationExecuter.SendDeployOperationError(Name, ex.Message);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// If an error has occured it is set using this property.
        /// </summary>
        object m_oLock = new object();
        /// <summary>
        /// Null until a callback fails, then holds the most recent exception that a callback
        /// recorded.
        /// </summary>
        Exception m_Error = null;
        /// <summary>
        /// Reads m_Error under m_oLock because it is written from thread-pool callbacks.
        /// </summary>
        public Exception Error
        {
            get
            {
                using (TimedLock lk = TimedLock.Lock(m_oLock))
                {
                    return m_Error;
                }
            }
        }

        /// <summary>
        /// Tells the executer not to treat Execute's return as completion. Completion or failure is
        /// reported later from the callbacks.
        /// </summary>
        public override bool FinishedWhenExecuted
        {
            get
            {
                // The operation will be finished when downloading the 
                // deploy package has completed.
                return false;
            }   
        }

        /// <summary>
        /// The checks run in order, so the first mismatch in name, namespace, package version,
        /// server version and then checksum is the one reported. A folder with no discoverable
        /// package fails before any property is compared.
        /// </summary>
        private void ValidateDownloadedPackage(string strDeployPackageDirectoryPath)
        {
            DeployPackageManager oDeployPackageManager = new DeployPackageManager();
            DeployPackageBag oDownloadedDeployPackage = oDeployPackageManager.DiscoverLocalOutOfPlaceDeployPackage(strDeployPackageDirectoryPath);

            if (oDownloadedDeployPackage == null)
            {
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_DEPLOYPACKAGE_VALIDATION + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + "A deploy package could not be found in the downloaded zip file.");
            }

            ValidateDeployPackageProperty("name", m_strDeployPackageName, oDownloadedDeployPackage.Name);
            ValidateDeployPackageProperty("namespace", m_strDeployPackageNamespace, oDownloadedDeployPackage.Namespace);
            ValidateDeployPackageProperty("package version", m_strDeployPackagePackageVersion, oDownloadedDeployPackage.PackageVersionString);
            ValidateDeployPackageProperty("server version", m_strDeployPackageServerVersion, oDownloadedDeployPackage.ServerVersionString);
            ValidateDeployPackageCheckSum(m_strCheckSum, oDownloadedDeployPackage.CreateCheckSum());
        }

        /// <summary>
        /// Uses case-sensitive ordinal string equality. Example: expected version "1.2.0" against a
        /// found "1.2" fails, although the two may mean the same version.
        /// </summary>
        private void ValidateDeployPackageProperty(string strProperty, string strExpectedValue, string strValue)
        {
            if (!strExpectedValue.Equals(strValue))
            {
                string strError = String.Format("Downloaded deploy package {0} {1} differs from the expected value {2}", strProperty, strValue, strExpectedValue);
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_DEPLOYPACKAGE_VALIDATION + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strError);
            }
        }

        /// <summary>
        /// Unlike the property check, the message leaves out both checksum values and gives only a
        /// generic mismatch text.
        /// </summary>
        private void ValidateDeployPackageCheckSum(string strExpectedValue, string strValue)
        {
            if (!strExpectedValue.Equals(strValue))
            {
                string strError = String.Format("The downloaded deploy package does not match the repository deploy package for some critical values.");
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_DOWNLOAD_UNZIP_DEPLOYPACKAGE_VALIDATION + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strError);
            }
        }
    }
}
