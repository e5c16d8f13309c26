/*
 * Runs as a deploy step that turns a deploy package's image files into a new icon category.
 * Package ID, icon GUID base and rotation flag come from the operation parameters, while the
 * category name, description and configuration file path come from the package record. Every image
 * beside the configuration file becomes an icon in a category saved for application 0. Any failure
 * along the way is rethrown as a DeployOperationException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Privitix.Reflection;
using WelmeRel.IconLibrary;

namespace WelmeRel.Deploy.Operation
{
    #region ScanIconFilesOperation

	/// <summary>
    /// Imports the icon files found in the deploy package folder
    /// </summary>
    [LoadableAttribute]
    public class ScanIconFilesOperation : DeployOperation 
    {
        #region Member

        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties

        public override string Name
        {
            get { return "ScanIconFiles"; }
        }

        #endregion
        
	
        #region Methods

        public override void Execute( List<DeployOperationParameter> lstParameters )
        {
            m_nlog.Info( "Execute ScanIconFiles" );

            try
            {

                string strDeployPackageID = base.GetValue( lstParameters, "DeployPackageID");

                string strStepIndex = base.GetValue( lstParameters, "StepIndex" );

                string strGUID = base.GetValue( lstParameters, "GUID" );


                string strRotatable = base.GetValue(lstParameters, "Rotatable");
                // Case-sensitive: only the exact text "true" turns rotation on, so "True" gives
                // false.
                bool bRotatable = strRotatable == "true";
                                
                DeployPackageManager mgr = new DeployPackageManager();

                // int.Parse throws on a missing or non-numeric ID; the catch below wraps that like
                // any other failure.
                DeployPackageBag package = mgr.GetDeployPackage( int.Parse(strDeployPackageID), false );

                string strCategory = package.Category;

                string strDescription = package.Description;

                string strCfgFilePath = package.ConfigFilePath;

                // A relative path is resolved against the installation root, for example
                // "Packages/Icons/package.cfg" becomes that path under the root.
                strCfgFilePath = System.IO.Path.IsPathRooted(strCfgFilePath) ? strCfgFilePath : System.IO.Path.Combine(Privitix.Configuration.ServerConfiguration.InstallationRootAbsolutePath, strCfgFilePath);
                if (strCfgFilePath == null) throw new DeployOperationException("Config file path was null");

                FileInfo cfg = new FileInfo(strCfgFilePath);

                string tPicProp = "";

                // The folder holding the configuration file is scanned, without subfolders; the
                // configuration file itself is skipped unless its path contains one of the image
                // extensions.
                string[] filePaths = Directory.GetFiles(cfg.DirectoryName);

                // No existing category is looked up, so each run saves a category through a fresh
                // writer, which then supplies the ID for every icon.
                IconCategoryWriter catW = new IconCategoryWriter();
                //Saving Catagory Info
                
                catW.ApplicationID = 0;
                catW.Category_Name = strCategory;
                catW.Category_Description = strDescription;
                catW.Update();

                //Saving icons
                Guid baseGuid = new Guid(strGUID);

                for (int n = 0; n < filePaths.Length; n++)
                {
                    // The same ordered substring test as at install time: the first of ".jpg",
                    // ".png" or ".gif" found anywhere in the path sets the type, and other files
                    // are skipped.
                    if (filePaths[n].Contains(".jpg")) tPicProp = ".jpg";
                    else if (filePaths[n].Contains(".png")) tPicProp = ".png";
                    else if (filePaths[n].Contains(".gif")) tPicProp = ".gif";
                    else
                    continue;

                    IconWriter iconW = new IconWriter();
                    iconW.IconCategoryID = catW.ID;
                    // Removing the folder path and the path separator leaves the bare file name, for
                    // example "car.png".
                    iconW.IconName = filePaths[n].Replace(cfg.DirectoryName + System.IO.Path.DirectorySeparatorChar, "");
                    // Unlike at install time, the extension is added to the GUID string, giving 32
                    // hex digits followed by, for example, ".png".
                    iconW.IconGuid = Privitix.Templating.TemplateManager.CreateGuid(baseGuid, iconW.IconName).ToString().Replace("-", "").Replace("{", "").Replace("}", "") + tPicProp;
                    // Icons from packages are anchored at their top-left corner rather than
                    // centred.
                    iconW.IconOffsetX = 0;
                    iconW.IconOffsetY = 0;
                    iconW.File = System.IO.File.ReadAllBytes(filePaths[n]);
                    iconW.FileType = tPicProp;
                    iconW.Rotatable = bRotatable;
                    iconW.Update();
                }

            }
            catch (Exception ex)
            {
                // The new exception's message is a predefined key, the separator and the original
                // message; the original exception object is not passed on.
                throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_INSTALL_DBPACKAGES 
                    + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + ex.Message);
            }
        }

        #endregion
    }
    #endregion
}
