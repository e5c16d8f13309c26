/*
 * Applies a deployment package's file lists, then updates assembly binding redirects.
 * ExecuteBootStrapOperations runs the copy list, then the delete list, then the binding update.
 * The copy and delete steps each read an XML list from the deploy folder and try every entry in
 * its own try block. Each writes a result XML of failed and succeeded entries into that folder,
 * and in a finally block calls DeleteXmlFile on its list reader. The binding update reads the core
 * assembly's version and public key tokens from the application base directory. It then either
 * rewrites existing dependentAssembly entries in the service config and the IIS Web.Config, or
 * adds new entries to both. Apart from the shared static logger, all state is local to each call.
 */
using Privitix.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Configuration;
using System.Threading;
using Privitix.Configuration;
using NLog;

namespace Privitix.ServiceBootstrap
{
    /// <summary>
    /// Runs after a deployment package arrives: applies the package's copy and delete lists, then
    /// rewrites assembly binding redirects in the service config and the IIS Web.Config when the
    /// core Privitix.dll version has moved.
    /// </summary>
    public class Bootstrap
    {
        /// <summary>
        /// One static NLog logger is shared by every instance, and all methods write their progress
        /// and per-file failures to it.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs the three steps in a fixed order and handles no exceptions itself, so an exception
        /// escaping the copy or delete step skips every step after it. The binding step reads
        /// assembly versions and tokens from disk, so it runs last, once both file lists have been
        /// applied.
        /// </summary>
        public void ExecuteBootStrapOperations()
        {
            m_nlog.Trace("Enter");
            
            CopyDeployPackageFiles();
            DeleteDeployPackageFileDestinations();
            UpdateConfigAssemblyBindings();

        }

        /// <summary>
        /// Reads deletefiles.xml from the deploy folder and deletes each listed destination file,
        /// sorting entries into success and failure lists that go to deletefiles_result.xml. A
        /// destination that does not exist counts as a failure, not as already deleted.
        /// </summary>
        public void DeleteDeployPackageFileDestinations()
        {
            m_nlog.Info("Enter");

            FileInfo fileDeleteXMLUploadResultExists = null;
            FileDTOXmlReader fileDTOXmlReader = null;


            // The finally block runs even when reading the list or writing the result throws.
            // DeleteXmlFile is called whenever the reader was constructed; when deletefiles.xml is
            // absent the reader stays null and nothing is called.
            try
            {

                string strDeployPackageContentAbsolutePath = ServerConfiguration.DeployAbsolutePath;
                // The file name is appended after a literal backslash, so DeployAbsolutePath is
                // used as a directory path without a trailing separator.
                string fileDeleteXMLUploadResultPath = strDeployPackageContentAbsolutePath + @"\deletefiles.xml";
                fileDeleteXMLUploadResultExists = new FileInfo(fileDeleteXMLUploadResultPath);

                if (fileDeleteXMLUploadResultExists.Exists == true)
                {

                    List<FileDTO> fileDeleteListOrg = new List<FileDTO>();
                    List<FileDTO> fileDeleteListSuccess = new List<FileDTO>();
                    List<FileDTO> fileDeleteListFail = new List<FileDTO>();

                    // read all files from file deleteFile
                    fileDTOXmlReader = new FileDTOXmlReader(fileDeleteXMLUploadResultPath);
                    fileDeleteListOrg = fileDTOXmlReader.ReadFileDeleteXML();

                    m_nlog.Info("Number of files to delete: {0}", fileDeleteListOrg.Count);

                    //Sleep 2 seconds to let potential locks be released.
                    if (fileDeleteListOrg.Count > 0)
                    {
                        m_nlog.Info("Thread sleeps for 2 seconds to let potential file locks be released.");
                        // The pause happens once for the whole batch, not per file, and only when
                        // there is at least one entry. For example, a list with zero entries gets
                        // no delay and a result written from two empty lists.
                        Thread.Sleep(2000);
                    }
                    // delete files
                    foreach (FileDTO dto in fileDeleteListOrg)
                    {
                        // The FileInfo is built outside the inner try, so a destination path that
                        // FileInfo rejects throws out of the loop and the method instead of being
                        // recorded as a failure.
                        FileInfo fileCheckDestinationExists = new FileInfo(dto.DestinationFilePath);

                        try
                        {

                            if (fileCheckDestinationExists.Exists == true)
                            {
                                // A true return from the retrying delete counts as success and
                                // false as failure; the copy step passes the same two numbers to
                                // its retrying copy.
                                if (FS.DeleteFileWithRetry(dto.DestinationFilePath, 2000, 30) == true)
                                {
                                    fileDeleteListSuccess.Add(dto);
                                }
                                else
                                {
                                    fileDeleteListFail.Add(dto);
                                }
                            }
                            else
                            {
                                m_nlog.Error("Could not delete non-existing file: {0}.", fileCheckDestinationExists.FullName);
                                fileDeleteListFail.Add(dto);
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any exception from the existence check or the delete is logged with
                            // its type name and the entry goes to the failure list, so the loop
                            // continues with the next entry.
                            m_nlog.ErrorException(ex.GetType().ToString(), ex);
                            m_nlog.Error("Could not delete file {0}.", fileCheckDestinationExists.FullName);
                            fileDeleteListFail.Add(dto);
                        }

                    }

                    // The result file is written only when deletefiles.xml existed, with the
                    // failure list passed before the success list.
                    string fileDeleteResultXMLFile = strDeployPackageContentAbsolutePath + @"\deletefiles_result.xml";
                    FileDTOXmlWriter fileDeleteResultXMLWriter = new FileDTOXmlWriter(fileDeleteResultXMLFile);
                    fileDeleteResultXMLWriter.WriteFileDeleteResultXml(fileDeleteListFail, fileDeleteListSuccess);

                }
                else
                {
                    m_nlog.Trace("The file deletefiles.xml did not exist, skipping file delete.");
                }


            }
            finally
            {
                if (fileDTOXmlReader != null)
                {
                    fileDTOXmlReader.DeleteXmlFile();
                }

            }
        }

        /// <summary>
        /// Reads copyfiles.xml from the deploy folder and copies each listed source to its
        /// destination, building three lists. These are the failures, the successes, and the subset
        /// of successes that replaced a file already present. A missing source counts as a failure.
        /// The lists go to copyfiles_result.xml, and the finally block calls DeleteXmlFile once the
        /// reader exists.
        /// </summary>
        public void CopyDeployPackageFiles()
        {
            m_nlog.Trace("Enter");

            string strDeployPackageContentAbsolutePath = ServerConfiguration.DeployAbsolutePath;
            
            
            
            string fileCopyXMLUploadResultPath = strDeployPackageContentAbsolutePath + @"\copyfiles.xml";
            FileInfo fileCopyXMLUploadResultExists;
            fileCopyXMLUploadResultExists = new System.IO.FileInfo(fileCopyXMLUploadResultPath);

            FileDTOXmlReader fileCopyXMLUploadResultXmlReader = null;

            try
            {
                if (fileCopyXMLUploadResultExists.Exists == true)
                {

                    fileCopyXMLUploadResultXmlReader = new FileDTOXmlReader(fileCopyXMLUploadResultPath);
                    // Unlike the delete step, there is no pause before copying starts.
                    List<FileDTO> fileCopyListOrg = fileCopyXMLUploadResultXmlReader.ReadFileCopyXML();

                    m_nlog.Info("Number of files to copy: {0}", fileCopyListOrg.Count);

                    List<FileDTO> fileCopyListSuccess = new List<FileDTO>();
                    List<FileDTO> fileCopyListFail = new List<FileDTO>();
                    List<FileDTO> fileCopyListSuccessReplace = new List<FileDTO>();

                    foreach (FileDTO dto in fileCopyListOrg)
                    {
                        // Reset for each entry. It is true when the destination was present, or
                        // could not be checked, before the copy, and it later marks a successful
                        // copy as a replacement.
                        bool bDestinationFileExists = false;
                        FileInfo fiDestination = null;

                        FileInfo fileCheckSourceExists = new FileInfo(dto.SourceFilePath);

                        #region Lock detection
                        if (fileCheckSourceExists.Exists == true)
                        {
                            //Before copying check if the destination excists, if it does, this is an overwrite and newer files.xml then should not contain this file.
                            try
                            {

                                fiDestination = new FileInfo(dto.DestinationFilePath);

                                if (fiDestination.Exists == true)
                                {
                                    bDestinationFileExists = true;
                                }


                            }
                            catch (Exception ex)
                            {
                                // If inspecting the destination throws, the code assumes it
                                // exists, so a successful copy is then also listed as a
                                // replacement.
                                m_nlog.Info("Could not check if file {0} exists. Assuming that the file exists and is locked by another process. Message:{1}", dto.SourceFilePath, ex.ToString());
                                bDestinationFileExists = true;
                            }

                            try
                            {

                                // The existence check runs before this copy, so the replace flag
                                // reflects the state before overwriting; checked afterwards, it
                                // would be true for every successful copy.
                                if (FS.CopyFileWithRetry(dto.SourceFilePath, dto.DestinationFilePath, 2000, 30) == true)
                                {
                                    // A new FileDTO with the same id and paths is added instead of
                                    // the entry read from the list.
                                    fileCopyListSuccess.Add(new FileDTO(dto.FileID, dto.SourceFilePath, dto.DestinationFilePath));

                                    if (bDestinationFileExists == true)
                                    {
                                        // For example, an entry whose destination already existed
                                        // lands in both the success list and this replace list,
                                        // while a fresh destination lands only in the success
                                        // list.
                                        fileCopyListSuccessReplace.Add(new FileDTO(dto.FileID, dto.SourceFilePath, dto.DestinationFilePath));
                                    }
                                }
                                else
                                {
                                    fileCopyListFail.Add(new FileDTO(dto.FileID, dto.SourceFilePath, dto.DestinationFilePath));
                                }

                            }
                            catch (Exception ex)
                            {
                                // Exceptions from the copy are logged with their type name and the
                                // entry is recorded as failed, so the remaining entries are still
                                // processed.
                                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                                m_nlog.Error("Could not copy file {0}.", dto.SourceFilePath);
                                fileCopyListFail.Add(new FileDTO(dto.FileID, dto.SourceFilePath, dto.DestinationFilePath));
                            }

                        }
                        else
                        {
                            m_nlog.Error("Could not copy non-existing file: {0}.", dto.SourceFilePath);
                            fileCopyListFail.Add(new FileDTO(dto.FileID, dto.SourceFilePath, dto.DestinationFilePath));
                        }
                        #endregion

                    }

                    string fileCopyXMLResultFile = strDeployPackageContentAbsolutePath + @"\copyfiles_result.xml";
                    FileDTOXmlWriter fileCopyXMLResultFileWriter = new FileDTOXmlWriter(fileCopyXMLResultFile);
                    // Failures come first, then all successes, then the replacements, which are
                    // also contained in the success list.
                    fileCopyXMLResultFileWriter.WriteFileCopyResultXml(fileCopyListFail, fileCopyListSuccess, fileCopyListSuccessReplace);
                }
                else
                {
                    m_nlog.Info("The file copyfiles.xml did not exist, skipping file copy.");
                }

            }
            finally
            {

                if (fileCopyXMLUploadResultXmlReader != null)
                {
                    fileCopyXMLUploadResultXmlReader.DeleteXmlFile();
                }
            }
        }

        /// <summary>
        /// Decides whether and how to rewrite binding redirects. The AutomaticAssemblyBindingUpdate
        /// app setting can turn it off; when the setting is absent, the update runs. If the core
        /// assembly is missing from the base directory, nothing happens. If the service config has
        /// dependentAssembly entries, both config files go to UpdateExistingAssemblyBindings.
        /// Otherwise both get new entries from AddNewAssemblyBindings, but only when the running
        /// assembly's version is lower than the core version.
        /// </summary>
        public void UpdateConfigAssemblyBindings()
        {
            m_nlog.Trace("Enter");

            bool enabled = true; // Default is that the automatic update is on
            string autoUpdateValue = ConfigurationManager.AppSettings["AutomaticAssemblyBindingUpdate"];
            if(autoUpdateValue != null)
            {
                // automatic update has a value in the config, try to convert it to bool
                enabled = bool.Parse(autoUpdateValue);
            }

            if(enabled)
            {
                m_nlog.Info("Checking for new version of core assemblys");

                // Privitix.dll is looked up in the application base directory, not in the deploy
                // folder.
                string strProgramFilesAbsolutePath = AppDomain.CurrentDomain.BaseDirectory;

                // Get the old core assembly version number
                Version coreAssemblyVersion = GetAssemblyVersion(Path.Combine(strProgramFilesAbsolutePath, "Privitix.dll"));

                // A null version means Privitix.dll was not found there, and the whole binding
                // update is skipped.
                if(coreAssemblyVersion != null)
                {
                    m_nlog.Info("Existing core assembly version: {0}", coreAssemblyVersion.ToString());

					var nmeaServiceAssemblys = new []{"Privitix", "WelmeRel.Online", "Jayrock.Json"};
	                // Every name in this group is written with the public key token read from
	                // Privitix.dll, the first entry. If that file is missing, the token is an
	                // empty string.
	                string nmeaServiceAssemblyPublicKeyToken = GetAssemblyPublicKeyToken(Path.Combine(strProgramFilesAbsolutePath, nmeaServiceAssemblys[0] + ".dll"));
                    m_nlog.Trace("New assembly PublicKeyToken:{0}", nmeaServiceAssemblyPublicKeyToken);

                    var iisAssemblys = new []{"Privitix.IO", "Privitix.Configuration"};
                    // This group uses the token of Privitix.IO.dll, the first entry of its array.
                    string iisAssemblyPublicKeyToken = GetAssemblyPublicKeyToken(Path.Combine(strProgramFilesAbsolutePath, iisAssemblys[0] + ".dll"));
                    m_nlog.Trace("Old assembly PublicKeyToken:{0}", iisAssemblyPublicKeyToken);

                    // The service's own config is the configuration file the current AppDomain was
                    // started with.
                    string configFilePath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                    DirectoryInfo iisBinDirInfo = new DirectoryInfo(ServerConfiguration.IISBinAbsolutePath);
                    // Web.Config is taken from the parent of the configured IIS bin folder; for
                    // example, a bin path ending in site\bin gives site\Web.Config.
                    string iisRootPath = iisBinDirInfo.Parent.FullName;
                    string iisConfigFilePath = Path.Combine(iisRootPath, "Web.Config");                
                    
                    // 1 NMEA Service, CallaVex, Check if any bindings already exist in the config file
                    // Update both NMEA service and IIS Web config
                    bool bHasBindings = HasDependentAssemblyElements(configFilePath);

                    // Only the service config is inspected, and its answer picks the branch for
                    // the IIS Web.Config as well, whether or not that file has entries of its own.
                    if (bHasBindings == true)
                    {
                        // Old/existing assemblys were found, update the existing to reflect any core assembly upgrades
                        m_nlog.Trace("Config file has existing assembly bindings. Updating the existing ones in NMEA Service config and IIS Web config");
                        // Both calls receive the same core version. Each file is loaded,
                        // rewritten, backed up and saved independently, and a missing file only
                        // logs an error.
                        UpdateExistingAssemblyBindings(configFilePath, coreAssemblyVersion);
                        UpdateExistingAssemblyBindings(iisConfigFilePath, coreAssemblyVersion);
                    }
                    else
                    {
                        // This can occur if the service service have not been installed, or if it is an upgrade from a version
                        // that don't have this functionality
                        
						Assembly thisRunningAssembly = System.Reflection.Assembly.GetExecutingAssembly();
						// This is the version of the assembly running this code, compared below
						// with the core version read from disk.
						AssemblyName thisRunningAssemblyName = thisRunningAssembly.GetName();

						// Check so that the Bootstrap DLL is older than the Privitix DLL version
						if(thisRunningAssemblyName.Version < coreAssemblyVersion)
						{
                        	// Config file did not have any assembly bindings and the Bootstrap process is newer
                        	// than 1.0.0.1477 (the version that introduced the new automatic assembly bindings)
							// This indicates that an upgrade has taken place and we need to add new assembly bindings	
							m_nlog.Info("Config file did not have any assembly bindings and the Bootstrap dll is lower than the core Privitix.dll." +
								"Assuming that an upgrade has taken place and will add new assembly bindings to NMEA Service config and IIS Web config");
							// The running Core assembly version will be the "newer" version, the Bootstrap process is loaded into the 
							// old resident core assembly but will not be overwritten until it exits.
                        	AddNewAssemblyBindings(configFilePath, nmeaServiceAssemblys, nmeaServiceAssemblyPublicKeyToken, 
                            	iisAssemblys, iisAssemblyPublicKeyToken, coreAssemblyVersion, thisRunningAssemblyName.Version);
                        	// The IIS Web.Config gets the same two groups, tokens and versions as
                        	// the service config.
                        	AddNewAssemblyBindings(iisConfigFilePath, nmeaServiceAssemblys, nmeaServiceAssemblyPublicKeyToken, 
                            	iisAssemblys, iisAssemblyPublicKeyToken, coreAssemblyVersion, thisRunningAssemblyName.Version);
						}
						else
						{
							// Equal versions also take this branch, so when the running assembly
							// and the core file match, neither config is changed.
							m_nlog.Trace("The currently executing assembly having display name {0} is not older than the core Privitix.dll {1}. Assuming no upgrade has been done.", 
								thisRunningAssemblyName.FullName, coreAssemblyVersion);
						}
                    }



                }
                else
                {
                    m_nlog.Info("Existing core assembly not found at expected location {0}. Skipping UpdateConfigAssemblyBindings.", Path.Combine(strProgramFilesAbsolutePath, "Privitix.dll"));
                }
            }
            
        }

        /// <summary>
        /// Returns true when at least one dependentAssembly element in the asm.v1 namespace appears
        /// anywhere in the file. Unlike the update methods, it does not check that the file exists
        /// first, so XmlDocument.Load throws for a missing or malformed file.
        /// </summary>
        public bool HasDependentAssemblyElements(string strConfigFilePath)
        {
            bool bHasElements = false;
            
            XmlDocument doc = new XmlDocument();
            // Clearing the resolver stops the load from fetching external resources, such as a DTD
            // the file refers to.
            doc.XmlResolver = null;
            doc.Load(strConfigFilePath);            

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            // The prefix exists only for this query. Matching is by namespace URI, so it does not
            // matter how the config itself declares that namespace.
            nsmgr.AddNamespace("bindings", "urn:schemas-microsoft-com:asm.v1");
            
            XmlNodeList nodes = doc.SelectNodes(@"//bindings:dependentAssembly", nsmgr);

            // If it has a single binding element
            if(nodes.Count > 0)
            {
                bHasElements = true;
            }

            return bHasElements;
        }

        /// <summary>
        /// Rewrites each qualifying dependentAssembly entry against the given core version. It then
        /// copies the file to .bak, overwriting any earlier backup, and saves. An entry qualifies
        /// only with exactly two child nodes, read as identity then redirect, and with name,
        /// oldVersion and newVersion present; other entries are left as they are. The file is saved
        /// whenever any entry exists, even if none changed.
        /// </summary>
        public void UpdateExistingAssemblyBindings(string strConfigFilePath, Version existingCoreAssemblyVersion)
        {
            m_nlog.Info("Updating config file {0} using existing core assembly version: {1}", strConfigFilePath, existingCoreAssemblyVersion.ToString());

            FileInfo fi = new FileInfo(strConfigFilePath);

            if(fi.Exists == true)
            {

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
			    doc.Load(strConfigFilePath);

			    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                string bindingsNs = @"urn:schemas-microsoft-com:asm.v1";
			    nsmgr.AddNamespace("bindings", bindingsNs);
			
			    // we iterate existing assembly bindings in the config
			    XmlNodeList nodes = doc.SelectNodes(@"//bindings:dependentAssembly", nsmgr);
                if(nodes.Count > 0)
                {
                    m_nlog.Info("Updating existing assembly bindings");
				    for (int i = 0; i < nodes.Count; i++)
				    {
					    XmlNode node = nodes[i];
					    XmlNodeList children = node.ChildNodes;
					    // Comments or other extra child nodes change this count, so such an entry
					    // is skipped. Whitespace is not counted, because the document is loaded
					    // without preserving it.
					    if (children != null && children.Count == 2)
					    {
						    XmlNode bindingElement = children[0];
						    XmlNode bindingRedirectElement = children[1];
	                    
	                        string bindingAssemblyName = null;
	                        string bindingPublicKeyToken = null;
						    string bindingMajor = null;
						    string bindingMinor = null;
						    string bindingOldVersion = null;
						    string bindingNewVersion = null;
		                    
		                    if(bindingElement.Attributes["name"] != null)
							{
								bindingAssemblyName = bindingElement.Attributes["name"].Value;
							}

							if(bindingElement.Attributes["publicKeyToken"] != null)
							{
								bindingPublicKeyToken = bindingElement.Attributes["publicKeyToken"].Value;
							}

							if(bindingRedirectElement.Attributes["oldVersion"] != null)
							{
								bindingOldVersion = bindingRedirectElement.Attributes["oldVersion"].Value;
							}

							if(bindingRedirectElement.Attributes["newVersion"] != null)
							{
								bindingNewVersion = bindingRedirectElement.Attributes["newVersion"].Value;
							}

							// The public key token is optional; without it, the rebuilt identity
							// element simply has no token attribute.
							if(bindingAssemblyName != null && bindingOldVersion != null && bindingNewVersion != null)
							{
							    // IIS Web App: If the assembly binding is ours, we update it to the new core assembly version
		                        Version bindingNewVersionObj = new Version(bindingNewVersion);
                                // Parsing newVersion above, or oldVersion below, throws on
                                // malformed text and leaves the method before anything is saved.
                                Version bindingOldVersionObj = null;

		                        string bindingNewOldVersionConcat = null;
		                        string[] oldVersions = null;
		                        // Test if the binding version number is concatenated. If it is we need to handle it different
		                        
		                        if (bindingOldVersion.Contains("-"))
		                        {
		                            // Concatenated binding version
		                            oldVersions = bindingOldVersion.Split(new char[] { '-' });
                                    // For a range such as 1.0.0.1405-1.0.0.1410, bindingMajor gets
                                    // 1.0.0.1405 and bindingMinor 1.0.0.1410. The upper end is the
                                    // version compared below, and the lower end is kept for any
                                    // rewritten range. Only the first two hyphen-separated parts
                                    // are read.
                                    bindingMajor = oldVersions[0];
                                    bindingMinor = oldVersions[1];
                            		bindingOldVersionObj = new Version(bindingMinor);
                            		// The default rewrite keeps the lower end and stretches the
                            		// range up to the core version; for example, 1.0.0.1405 with
                            		// core 1.0.0.1430 gives 1.0.0.1405-1.0.0.1430.
                            		bindingNewOldVersionConcat = bindingMajor + "-" + existingCoreAssemblyVersion;
                           		}
                        		else
                        		{
									// A single version becomes the lower end of a new range that
									// ends at the core version.
									bindingOldVersionObj = new Version(bindingOldVersion);
									bindingNewOldVersionConcat = bindingOldVersion + "-" + existingCoreAssemblyVersion;
								}

								// The first case applies when the redirect target is below the old
								// version, or below the upper end of a range. For example,
								// oldVersion 1.0.0.1420, newVersion 1.0.0.1400 and core 1.0.0.1430
								// give oldVersion 1.0.0.1420-1.0.0.1430, with newVersion still
								// 1.0.0.1400. With core 1.0.0.1420, the single version 1.0.0.1420
								// is kept as it is.
								if(bindingNewVersionObj < bindingOldVersionObj)
		                        {
		                            // New Privitix core assembly version is larger than the wanted version in the binding
		                            // replace this binding with a version number that is concatenated 

									// Check if the node is a concatenated one ex: 1.0.0.1466-1.0.0.1457
									if(!bindingOldVersion.Contains("-"))
									{
										// Does the current version match a regular non concatenated binding
										if(existingCoreAssemblyVersion == bindingOldVersionObj)
										{
											// The version was a regular binding, we want to keep it that way and set it back to the
											// same for this assembly still, as we are not worried about any additions that might take
											// place. Could happen if the service have been installed, or the user have added a new assembly
											// that the service did not had any bindings for either when it was installed.
											bindingNewOldVersionConcat = bindingOldVersion;
										}
									}

		                            // A fresh element replaces the old one instead of the
		                            // attributes being edited, so any other attributes or children
		                            // of the old entry are dropped.
		                            XmlElement bindingElementNew = doc.CreateElement("dependentAssembly", bindingsNs);
		                            XmlElement bindingIdentityElement = doc.CreateElement("assemblyIdentity", bindingsNs);
		                            XmlElement bindingRedirectElementNew = doc.CreateElement("bindingRedirect", bindingsNs);
		                        
		                            bindingIdentityElement.SetAttribute("name", bindingAssemblyName);

		                            if(bindingPublicKeyToken != null)
		                            {
		                                bindingIdentityElement.SetAttribute("publicKeyToken", bindingPublicKeyToken);
		                            }

		                            // In this case newVersion is copied unchanged and only the
		                            // oldVersion range moves.
		                            bindingRedirectElementNew.SetAttribute("oldVersion", bindingNewOldVersionConcat);
		                            bindingRedirectElementNew.SetAttribute("newVersion", bindingNewVersion);
		    
                                    bindingElementNew.AppendChild(bindingIdentityElement);
                                    bindingElementNew.AppendChild(bindingRedirectElementNew);

                                    node.ParentNode.ReplaceChild(bindingElementNew, node);
		                        }
		                        else if(existingCoreAssemblyVersion > bindingNewVersionObj)
		                        {
		                            // We already have a concatenated binding
		                            // Existing binding will span from 1.0.0.1405-(existing core version)/1.0.0.1405-1.0.0.1420

		                            // Set the new old version to concatenated 
		                            if (bindingOldVersion.Contains("-"))
		                            {
		                                // Concatenated binding version
		                                bindingNewOldVersionConcat = bindingMajor + "-" + bindingNewVersion;

		                            }
		                            else
		                            {
		                                // If it's a single version it's an old version
		                                bindingNewOldVersionConcat = bindingOldVersion + "-" + bindingNewVersion;
		                            }

		                            // The second case applies when the core version is above the
		                            // redirect target, which then moves up to the core version
		                            // while the old target joins the range. For example,
		                            // oldVersion 1.0.0.1405, newVersion 1.0.0.1410 and core
		                            // 1.0.0.1420 give 1.0.0.1405-1.0.0.1410 redirected to
		                            // 1.0.0.1420. A range 1.0.0.1405-1.0.0.1410 with newVersion
		                            // 1.0.0.1410 gives the same result. When neither case applies,
		                            // the entry is left untouched.
		                            XmlElement bindingElementNew = doc.CreateElement("dependentAssembly", bindingsNs);
		                            XmlElement bindingIdentityElement = doc.CreateElement("assemblyIdentity", bindingsNs);
		                            XmlElement bindingRedirectElementNew = doc.CreateElement("bindingRedirect", bindingsNs);
		                        
		                            bindingIdentityElement.SetAttribute("name", bindingAssemblyName);

		                            if(bindingPublicKeyToken != null)
		                            {
		                                bindingIdentityElement.SetAttribute("publicKeyToken", bindingPublicKeyToken);
		                            }

		                            bindingRedirectElementNew.SetAttribute("oldVersion", bindingNewOldVersionConcat);
		                            // Unlike the first case, the redirect target is replaced by
		                            // the core version.
		                            bindingRedirectElementNew.SetAttribute("newVersion", existingCoreAssemblyVersion.ToString());
		    
                                    bindingElementNew.AppendChild(bindingIdentityElement);
                                    bindingElementNew.AppendChild(bindingRedirectElementNew);

                                    node.ParentNode.ReplaceChild(bindingElementNew, node);
                                }
							}
						}
					}
                    
                    m_nlog.Trace("Backing up old config file");
                    string backupFilePath = strConfigFilePath + ".bak";
                    // The backup copies the file as it is on disk before the save, and overwriting
                    // is allowed, so .bak holds only the state before the latest run.
                    fi.CopyTo(backupFilePath, true);

                    m_nlog.Trace("Saving config file");
			        doc.Save(strConfigFilePath);
                
                
                }
                else
                {
                   m_nlog.Trace("No ExistingAssemblyBindings were found");
                }



            }
            else
            {
                m_nlog.Error("The provided config file path {0} does not exist.", strConfigFilePath);
            }
            
        }

        /// <summary>
        /// Creates a runtime and assemblyBinding section when none exists, then appends one
        /// dependentAssembly per name in each group, without checking for existing entries. The
        /// first group redirects the running version to the core version and uses the first token.
        /// The second group redirects the core version back to the running version and uses the
        /// second token. For example, running 1.0.0.1400 and core 1.0.0.1420 give 1.0.0.1400 to
        /// 1.0.0.1420 for the first group and 1.0.0.1420 to 1.0.0.1400 for the second.
        /// </summary>
        public void AddNewAssemblyBindings(string strConfigFilePath, string[] arrDependentOnNewAssemblyNames, string strNewAssemblyPublicKeyToken, 
                    string[] arrDependentOnOldAssemblyNames, string strOldAssemblyPublicKeyToken, Version existingCoreAssemblyVersion, Version dependentOnOldAssemblyVersion)
        {
            m_nlog.Info("Adding new assembly bindings to config file path {0}", strConfigFilePath);
            m_nlog.Info("ExistingCoreAssemblyVersion: {0}", existingCoreAssemblyVersion.ToString());
            m_nlog.Info("DependentOnOldAssemblyVersion: {0}", dependentOnOldAssemblyVersion.ToString());

            FileInfo fi = new FileInfo(strConfigFilePath);
            if(fi.Exists == true)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
			    doc.Load(strConfigFilePath);

			    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                string bindingsNs = @"urn:schemas-microsoft-com:asm.v1";
			    nsmgr.AddNamespace("bindings", bindingsNs);
			
                XmlElement runtimeElement = null;
                XmlElement assemblyBindingElement = null;
                

                // The configuration root must exist whenever runtime is missing, because the new
                // runtime element is appended to it.
                XmlNode configurationNode = doc.SelectSingleNode(@"/configuration");
                XmlNode runtimeNode = doc.SelectSingleNode(@"/configuration/runtime");
                // assemblyBinding is searched anywhere in the document, while runtime is searched
                // only directly under the root. The new entries therefore go into the first
                // assemblyBinding found, wherever it sits.
                XmlNode assemblyBindingNode = doc.SelectSingleNode(@"//bindings:assemblyBinding", nsmgr);

                if(runtimeNode == null)
                {
                    // The new runtime element is created without a namespace, unlike the binding
                    // elements inside it.
                    runtimeElement = doc.CreateElement("runtime");
                }
                else
                {
                    runtimeElement = runtimeNode as XmlElement;
                }

                if(assemblyBindingNode == null)
                {
                    assemblyBindingElement = doc.CreateElement("assemblyBinding", bindingsNs);    
                }
                else
                {
                    assemblyBindingElement = assemblyBindingNode as XmlElement;
                }
                
                // An xmlns attribute for the asm.v1 namespace is set on the binding section
                // whether it was found or created.
                assemblyBindingElement.SetAttribute("xmlns", bindingsNs);

                // Create bind records for assemblys dependent on the new assembly
                foreach (string assemblyName in arrDependentOnNewAssemblyNames)
                {
		            XmlElement bindingElement = doc.CreateElement("dependentAssembly", bindingsNs);
		            XmlElement bindingIdentityElement = doc.CreateElement("assemblyIdentity", bindingsNs);
		            XmlElement bindingRedirectElement = doc.CreateElement("bindingRedirect", bindingsNs);
                    
		            bindingIdentityElement.SetAttribute("name", assemblyName);
		            bindingIdentityElement.SetAttribute("publicKeyToken", strNewAssemblyPublicKeyToken);

		            bindingRedirectElement.SetAttribute("oldVersion", dependentOnOldAssemblyVersion.ToString());
		            bindingRedirectElement.SetAttribute("newVersion", existingCoreAssemblyVersion.ToString());
    
                    bindingElement.AppendChild(bindingIdentityElement);
                    bindingElement.AppendChild(bindingRedirectElement);

                    assemblyBindingElement.AppendChild(bindingElement);

                    // The section and runtime elements are attached inside the loop. On later
                    // passes AppendChild finds the node already under that parent; since it first
                    // removes a node from its current parent, the node ends up there once.
                    if(assemblyBindingNode == null)
                    {
                        runtimeElement.AppendChild(assemblyBindingElement);
                    }

                    if(runtimeNode == null)
                    {
                        configurationNode.AppendChild(runtimeElement);
                    }

                }

                // Create bind records for assemblys depended on by the new assembly
                foreach (string assemblyName in arrDependentOnOldAssemblyNames)
                {
		            XmlElement bindingElement = doc.CreateElement("dependentAssembly", bindingsNs);
		            XmlElement bindingIdentityElement = doc.CreateElement("assemblyIdentity", bindingsNs);
		            XmlElement bindingRedirectElement = doc.CreateElement("bindingRedirect", bindingsNs);
                    
		            bindingIdentityElement.SetAttribute("name", assemblyName);
		            bindingIdentityElement.SetAttribute("publicKeyToken", strOldAssemblyPublicKeyToken);

		            bindingRedirectElement.SetAttribute("oldVersion", existingCoreAssemblyVersion.ToString());
		            bindingRedirectElement.SetAttribute("newVersion", dependentOnOldAssemblyVersion.ToString());
    
                    bindingElement.AppendChild(bindingIdentityElement);
                    bindingElement.AppendChild(bindingRedirectElement);

                    assemblyBindingElement.AppendChild(bindingElement);

                    // The attach step is repeated here so that a new section is still attached
                    // when the first group is empty. If both groups are empty, a newly created
                    // section is never attached.
                    if(assemblyBindingNode == null)
                    {
                        runtimeElement.AppendChild(assemblyBindingElement);
                    }

                    if(runtimeNode == null)
                    {
                        configurationNode.AppendChild(runtimeElement);
                    }

                }

                // The previous file is kept as .bak, overwriting any earlier backup, before the
                // document is saved over it.
                fi.CopyTo(strConfigFilePath + ".bak", true);
			    doc.Save(strConfigFilePath);

            }
            else
            {
                m_nlog.Error("The provided config file path {0} does not exist.", strConfigFilePath);
            }

        }

        /// <summary>
        /// Returns true at the first dependentAssembly whose first child has a name equal to
        /// strAssemblyName, using an ordinal, case-sensitive comparison. A null path falls back to
        /// the current AppDomain's config file. As in UpdateExistingAssemblyBindings, entries
        /// without exactly two child nodes are ignored.
        /// </summary>
        public bool HasAssemblyBinding(string strAssemblyName, string strConfigFilePath)
        {
            bool bMatch = false;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            string configFilePath = strConfigFilePath == null ? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile : strConfigFilePath;
            doc.Load(configFilePath);            

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("bindings", "urn:schemas-microsoft-com:asm.v1");
            
            XmlNodeList nodes = doc.SelectNodes(@"//bindings:dependentAssembly", nsmgr);

            for(int i = 0; i < nodes.Count; i++)
            {
                XmlNode node = nodes[i];
                XmlNodeList children = node.ChildNodes;
                if (children != null && children.Count == 2)
                {
                    XmlNode bindingElement = children[0];
                    if(bindingElement.Attributes["name"] != null)
					{
                        if(bindingElement.Attributes["name"].Value.Equals(strAssemblyName))
                        {
                            m_nlog.Info("Found assembly binding for assembly name: {0}", bindingElement.Attributes["name"].Value);
                            bMatch = true;
                            break;
                        }
                    }

                }
            }


            return bMatch;
        }
        

        /// <summary>
        /// Reads the version from the file's manifest with AssemblyName.GetAssemblyName, which does
        /// not load the assembly into the current AppDomain. A file that is not an assembly makes
        /// that call throw. A missing file returns null, which callers use to skip the binding
        /// update.
        /// </summary>
        private Version GetAssemblyVersion(string strAssemblyFileFullPath)
        {
            Version assemblyVersion = null;
            FileInfo fi = new FileInfo(strAssemblyFileFullPath);
            if(fi.Exists == true)
            {
			    AssemblyName an = AssemblyName.GetAssemblyName(strAssemblyFileFullPath);
                assemblyVersion = an.Version;
                
            }

            return assemblyVersion;
        }

        /// <summary>
        /// Returns the public key token as lowercase hex with two digits per byte; for example,
        /// bytes 0x0A and 0xFF give 0aff. A missing file returns an empty string rather than null.
        /// </summary>
        private string GetAssemblyPublicKeyToken(string strAssemblyFileFullPath)
        {
            StringBuilder sb = new StringBuilder();
            byte[] pk = null;

            FileInfo fi = new FileInfo(strAssemblyFileFullPath);
            if(fi.Exists == true)
            {
			    AssemblyName an = AssemblyName.GetAssemblyName(strAssemblyFileFullPath);
			    pk = an.GetPublicKeyToken();
			    foreach (byte b in pk)
			    {
				    sb.Append(b.ToString("x2"));
			    }
            }

            return sb.ToString();
        }
    }
}
