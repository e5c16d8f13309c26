/*
 * Rebuilds the mobile app repository under the installation root's IIS\m-chcp folder. Execute runs
 * five steps in a fixed order: create the folder, lowercase the first letter of each plugin folder
 * name, rewrite chcp.json while keeping any existing content_url, load the + and - rules from
 * whitelist.txt, and write chcp.manifest. CreateManifest walks the folder tree and lists each
 * allowed file with its MD5 hash. The fields carry state between these steps: Execute sets the
 * repository path and both rule tables, and CreateManifest needs them filled first. Each failing
 * step is logged and rethrown as a DeployOperationException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WelmeRel.Deploy;
using NLog;
using Privitix.Configuration;
using System.IO;
using Privitix.Localization;
using Privitix.Reflection;
using Privitix.ObjectEvent;
using Privitix.Web;
using Privitix.Web.UI.Plugin;
using Privitix.Web.Script.Plugin;
using Jayrock.Json;
using Jayrock.Json.Conversion;

using System.Security.Cryptography;

namespace WelmeRel.Deploy.Operation
{
    [Loadable()]
    public class ScanMobileAppRepositoryOperation : DeployOperation
    {
        #region DeployOperation Members

        private Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A single MD5 instance is reused for every file hashed during a manifest build.
        /// </summary>
        private MD5 m_md5 = MD5.Create();
        /// <summary>
        /// Set by Execute. CreateManifest strips this prefix plus a backslash from each file path
        /// to get the file's relative path.
        /// </summary>
        private string m_strRepositoryPath = null;

        /// <summary>
        /// Keys are file extensions including the dot, such as ".js". A file is listed in the
        /// manifest only if its extension is a key here.
        /// </summary>
        private Dictionary<string, bool> m_dctWhiteList = null;
        /// <summary>
        /// Keys are relative paths with forward slashes, such as "m/app/main.js". A path listed
        /// here is left out even when its extension is whitelisted.
        /// </summary>
        private Dictionary<string, bool> m_dctBlackList = null;
        
        public override string Name
        {
            get { return "ScanMobileAppRepository"; }
        }


        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            m_nlog.Info("Execute ScanMobileAppRepository");

            string strDeployPackageID = GetValue(lstParameters, "DeployPackageID");
            int iDeployPackageID = Convert.ToInt32(strDeployPackageID);

            string strMinNativeVersion = GetValue(lstParameters, "MinNativeVersion");
            int iMinNativeVersion = Convert.ToInt32(!string.IsNullOrEmpty(strMinNativeVersion) ? strMinNativeVersion : "1");

            m_strRepositoryPath = Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, @"IIS\m-chcp");
                        
            #region Create Directory

            try
            {
                // CreateDirectory does nothing when the folder already exists, so repeated runs
                // continue to the later steps.
                Directory.CreateDirectory(m_strRepositoryPath);
            }
            catch (Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                m_nlog.Error(String.Format("Could not create repository directory. {0}", m_strRepositoryPath));
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SCAN_MOBILEAPPREPOSITORY 
                    + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + exp.Message);
            }

            #endregion

            #region Fix upper case folders

            string strPluginsPath = Path.Combine(m_strRepositoryPath, @"m\app\plugins");
            try
            {
                if (Directory.Exists(strPluginsPath))
                {
                    foreach (string strFolder in Directory.GetDirectories(strPluginsPath))
                    {
                        string strOldName = Path.GetFileName(strFolder);
                        // Only the first character is lowercased. For "Camera" the target is
                        // "camera", and a name that already starts in lowercase maps to itself.
                        string strNewPath = Path.Combine(strPluginsPath, char.ToLowerInvariant(strOldName[0]) + strOldName.Substring(1));

                        string strTemporaryPath = Path.Combine(strPluginsPath, "_tmp_" + char.ToLowerInvariant(strOldName[0]) + strOldName.Substring(1));

                        // Going through a "_tmp_" name turns a rename that differs only in letter
                        // case into two moves between names that really differ.
                        Directory.Move(strFolder, strTemporaryPath);
                        try
                        {
                            Directory.Move(strTemporaryPath, strNewPath);
                        }
                        catch (Exception)
                        {
                            // If the second move fails, the folder is moved back to its original
                            // name so it is not left under the temporary name. The error itself is
                            // swallowed.
                            Directory.Move(strTemporaryPath, strFolder);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                m_nlog.Error(String.Format("Could not rename plugin folders. {0}", strPluginsPath));
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SCAN_MOBILEAPPREPOSITORY
                    + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + exp.Message);
            }

            #endregion

            #region Create config

            string strChcpPath = Path.Combine(m_strRepositoryPath, "chcp.json");

            try
            {
                // Starts empty, which makes CreateConfig fall back to the IIS base URL when there
                // is no earlier chcp.json or it has no content_url.
                string strContentUrl = string.Empty;

                if (File.Exists(strChcpPath))
                {
                    using (StreamReader sr = new StreamReader(strChcpPath, Encoding.UTF8))
                    using (JsonTextReader jsonReader = new JsonTextReader(sr))
                    {
                        JsonObject jsonOldConfig = (JsonObject)JsonConvert.Import(jsonReader);

                        // Only content_url is carried over from the old file. Every other key is
                        // rebuilt by CreateConfig.
                        strContentUrl = jsonOldConfig["content_url"] != null ? Convert.ToString(jsonOldConfig["content_url"]) : string.Empty;
                    }
                }

                // Always set this to version 1
                iMinNativeVersion = 1;


                JsonObject jsonConfig = CreateConfig(strContentUrl, iMinNativeVersion);
                UTF8Encoding utf8WithoutBom = new UTF8Encoding(false);
                // The file is overwritten, because append is false, and written as UTF-8 without a
                // byte order mark.
                using (StreamWriter outputFile = new StreamWriter(strChcpPath, false, utf8WithoutBom))
                {
                    outputFile.Write(JsonConvert.ExportToString(jsonConfig));
                }
            }
            catch (Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                m_nlog.Error(String.Format("Could not create config (chcp.json). {0}", strChcpPath));
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SCAN_MOBILEAPPREPOSITORY
                    + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + exp.Message);
            }

            #endregion

            #region Load whitelist

            string strWhitelistPath = Path.Combine(m_strRepositoryPath, "whitelist.txt");

            try
            {
                m_dctWhiteList = new Dictionary<string, bool>();
                m_dctBlackList = new Dictionary<string, bool>();

                // Never include the whitelist itself
                m_dctBlackList.Add("whitelist.txt", true);
                
                // A missing whitelist.txt makes this constructor throw, which fails the whole
                // operation before any manifest is written.
                using (StreamReader sr = new StreamReader(strWhitelistPath, Encoding.UTF8))
                {
                    string strLine = string.Empty;

                    while ((strLine = sr.ReadLine()) != null)
                    {
                        // A line starting with "+" adds an extension rule, a line starting with
                        // "-" adds a path rule, and any other line is ignored. A repeated entry,
                        // including "-whitelist.txt", makes Dictionary.Add throw and fails the
                        // step.
                        if (strLine.StartsWith("+"))
                        {
                            m_dctWhiteList.Add(strLine.Substring(1), true);
                        }
                        else if (strLine.StartsWith("-"))
                        {
                            m_dctBlackList.Add(strLine.Substring(1), true);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                m_nlog.Error(String.Format("Could not load whitelist file. {0}", strWhitelistPath));
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SCAN_MOBILEAPPREPOSITORY
                    + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + exp.Message);
            }

            #endregion

            #region Create manifest

            string strManifestPath = Path.Combine(m_strRepositoryPath, "chcp.manifest");

            try
            {
                // This runs after chcp.json has been rewritten, so the new config is what gets
                // hashed if its extension is whitelisted.
                JsonArray jsonNewManifest = CreateManifest(m_strRepositoryPath);

                UTF8Encoding utf8WithoutBom = new UTF8Encoding(false);
                using (StreamWriter outputFile = new StreamWriter(strManifestPath, false, utf8WithoutBom))
                {
                    outputFile.Write(JsonConvert.ExportToString(jsonNewManifest));
                }
            }
            catch (Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                m_nlog.Error(String.Format("Could not create manifest (chcp.manifest). {0}", strManifestPath));
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_SCAN_MOBILEAPPREPOSITORY
                    + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + exp.Message);
            }

            #endregion
        }

        /// <summary>
        /// Builds the config object. The release value is the current UTC time in
        /// yyyy.MM.dd-HH.mm.ss form, so every run produces a new release. The content_url value is
        /// the carried-over URL or, when that is empty, the IIS base URL followed by "/m-chcp/".
        /// </summary>
        private JsonObject CreateConfig(string strContentUrl, int iMinNativeVersion)
        {
            JsonObject jsonConfig = new JsonObject();
            jsonConfig["name"] = "WelmeRel";
            jsonConfig["release"] = DateTime.UtcNow.ToString("yyyy.MM.dd-HH.mm.ss");
            jsonConfig["content_url"] = !string.IsNullOrEmpty(strContentUrl) ? strContentUrl : Privitix.Web.Environment.GetIISBaseURL() + "/m-chcp/";
            jsonConfig["min_native_interface"] = iMinNativeVersion;
            jsonConfig["android_identifier"] = "YOUR_ANDROID_APP_ID";
            jsonConfig["ios_identifier"] = "YOUR_IOS_APP_ID";
            return jsonConfig;
        }

        private JsonArray CreateManifest(string strPath)
        {
            JsonArray jsonManifest = new JsonArray();

            // Subfolders are processed recursively before the files of the current folder, so the
            // listing is depth first.
            foreach (string strFolder in Directory.GetDirectories(strPath))
            {
                jsonManifest = jsonManifest.Concat(new object[] { CreateManifest(strFolder) });
            }

            foreach (string strFile in Directory.GetFiles(strPath))
            {
                // With the repository path R, a file R\m\app\main.js becomes "m/app/main.js" with
                // the extension ".js".
                string strRelativeFile = strFile.Replace(m_strRepositoryPath + "\\", "").Replace("\\", "/");
                string strExtension = Path.GetExtension(strRelativeFile);

                if (m_dctWhiteList.ContainsKey(strExtension) && !m_dctBlackList.ContainsKey(strRelativeFile))
                {
                    using (var stream = File.OpenRead(strFile))
                    {
                        byte[] hash = m_md5.ComputeHash(stream);
                        // The 16 hash bytes become 32 lowercase hex characters once the dashes
                        // that BitConverter inserts are removed.
                        string hashString = BitConverter.ToString(hash).Replace("-", "").ToLower();

                        JsonObject jsonEntry = new JsonObject();
                        jsonEntry["file"] = strRelativeFile;
                        jsonEntry["hash"] = hashString;

                        jsonManifest.Put(jsonEntry);
                    }
                }
            }

            return jsonManifest;
        }

        #endregion
    }
}
