/*
 * Force-removes named files from a deploy package's records and from disk. Execute requires the
 * Files and DeployPackageID parameters and splits Files into semicolon-separated entries. Every
 * package entry whose source path ends with one of those entries has its reference count lowered
 * to zero. Each entry is then deleted as a file or directory path under the installation root, and
 * entries that resolve outside that root are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.DAO;
using NLog;
using Privitix.Configuration;
using System.IO;

namespace WelmeRel.Deploy.Operation
{
    /// <summary>
    /// This Operation is similar to HotDelete, however this takes a list of files as
    /// a parameter. The reference counts of matching deploy package files are decreased
    /// to zero and the files are then deleted without checking the source version.
    /// Meant to remove specific files that were not deleted as desired.
    /// </summary>
    [Privitix.Reflection.Loadable(Installable = true)]
    public class HotDeleteSpecificFilesOperation : DeployOperation
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public override string Name
        {
            get
            {
                return "HotDeleteSpecificFiles";
            }
        }

        public override void Execute(List<DeployOperationParameter> lstParameters)
        {
            //Validations
            this.ValidateParameterNotMissing(lstParameters, "Files", "DeployPackageID");

            string deleteFiles = this.GetValue(lstParameters, "Files");
            int deployPackageId = Int32.Parse(this.GetValue(lstParameters, "DeployPackageID"));

            // A null or empty Files value does nothing: no database updates and no deletes.
            if (!String.IsNullOrEmpty(deleteFiles))
            {
                deleteFiles = deleteFiles.Trim(';');
                // Example: the value a.dll; followed by a line break, a space and bin\b.txt; first
                // loses its outer semicolons. It is then split into two pieces, and each piece is
                // trimmed of CR, LF and spaces, giving a.dll and bin\b.txt.
                string[] strExtensions = Array.ConvertAll(deleteFiles.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries), new Converter<String, String>((input) => input.Trim(new char[] { '\r', '\n', ' ' })));

                DeployPackageManager oDeployPackageManager = new DeployPackageManager();
                DeployPackageBag oDeployPackageBag = oDeployPackageManager.GetDeployPackage(deployPackageId, false);


                foreach (DeployPackageFileBag bag in oDeployPackageBag.DeployPackageFiles)
                {
                    foreach (string text in strExtensions)
                    {
                        // Matching is a case-insensitive suffix test on the source path, and the
                        // break stops at the first match so each entry is decremented only once.
                        if (bag.SourceFilePath.ToLowerInvariant().EndsWith(text.ToLowerInvariant()))
                        {
                            // The decrease is called once per remaining reference, with one ID per
                            // call, so the count reaches zero: a count of 3 gives three calls, a
                            // count of 0 gives none.
                            int countdown = bag.DestinationRefCount;
                            while (countdown > 0)
                            {
                                oDeployPackageManager.SetDeployPackageFilesNotCopiedDecreaseRefCount(new List<int> { bag.ID });
                                countdown--;
                            }
                            break;
                        }
                    }
                }


                // Delete the listed files and directories directly from the file system,
                // relative to the installation root.
                foreach (string text in strExtensions)
                {
                    string strDestinationRootDirectoryPath = ServerConfiguration.InstallationRootAbsolutePath;
                    string strDestinationFilePath = Path.Combine(strDestinationRootDirectoryPath, text);

                    // Path.Combine returns a rooted entry unchanged, and .. segments can climb
                    // above the root; after full-path normalisation the check catches both cases.
                    if (!IsInsideDirectory(strDestinationFilePath, strDestinationRootDirectoryPath))
                    {
                        m_nlog.Warn("Path {0} is outside the installation root. Skipping delete.", text);
                        continue;
                    }

                    FileInfo fileInfo = new FileInfo(strDestinationFilePath);
                    // A path that names a file is deleted as a file; otherwise an existing
                    // directory is deleted recursively, and a path that is neither is ignored.
                    if (fileInfo.Exists)
                    {
                        File.Delete(strDestinationFilePath);
                    }
                    else {
                        DirectoryInfo dirInfo = new DirectoryInfo(strDestinationFilePath);
                        if (dirInfo.Exists)
                        {
                            Directory.Delete(strDestinationFilePath, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both paths are normalised and exactly one separator is appended to the base. So C:\App\x
        /// is inside C:\App, while C:\AppData\x and C:\App itself are not. The comparison ignores
        /// case, and an empty base means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string strPath, string strBaseDirectory)
        {
            string strFullBase = Path.GetFullPath(String.IsNullOrEmpty(strBaseDirectory) ? "." : strBaseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string strFullPath = Path.GetFullPath(strPath);
            return strFullPath.StartsWith(strFullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
