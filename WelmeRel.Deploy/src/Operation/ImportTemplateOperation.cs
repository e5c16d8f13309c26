/*
 * Deploy operation that imports a template from a file. DoExecute resolves the TemplateFile
 * parameter to a file name, opens the file read-only and passes the stream to
 * TemplateImporter.Import. The using block closes the stream whether the import succeeds or
 * throws.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NLog;

using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Templating;

namespace WelmeRel.Deploy.Operation
{
    [Privitix.Reflection.Loadable(Installable = true)]
    public class ImportTemplateOperation : DeployOperationBase
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Declares the parameter names TemplateFile and DeployPackageID; each access builds a new
        /// array.
        /// </summary>
        protected override string[] Parameters
        {
            get { return new String[] { "TemplateFile", "DeployPackageID" }; }
        }
        
        protected override void DoExecute(IEnumerable<DeployOperationParameter> parameters)
        {
            try
            {
                String filename = GetFilename(parameters, "TemplateFile");
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    new TemplateImporter().Import(fs);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from resolving the name, opening the file or importing, is logged
                // and rethrown as a WelmeRelDeployException with the original kept as the inner
                // exception.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw new WelmeRelDeployException("Failed to import template.", ex);
            }
        }
    }
}
