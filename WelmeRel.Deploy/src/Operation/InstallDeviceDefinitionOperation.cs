/*
 * Installs a device definition from a file. DoExecute reads the file named by the DeviceTypeFile
 * parameter as text and lets DeviceDefinitionWrapper.Import turn it into a view object. A wrapper
 * is then built from that object's DeviceType and ID, and Update applies the object, so Import
 * must run before the wrapper is created.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NLog;

using Privitix.Configuration;
using Privitix.DAO;

using WelmeRel.Online.Directory;

namespace WelmeRel.Deploy.Operation
{
    [Privitix.Reflection.Loadable(Installable = true)]
    public class InstallDeviceDefinitionOperation : DeployOperationBase
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected override string[] Parameters
        {
            get { return new String[] { "DeviceTypeFile", "DeployPackageID" }; }
        }
        
        protected override void DoExecute(IEnumerable<DeployOperationParameter> parameters)
        {
            try
            {
                String filename = GetFilename(parameters, "DeviceTypeFile");

                DeviceDefinitionViewObject dto = DeviceDefinitionWrapper.Import(File.ReadAllText(filename));

                DeviceDefinitionWrapper wrapper = new DeviceDefinitionWrapper(dto.DeviceType, dto.ID);
                wrapper.Update(dto);
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown as a WelmeRelDeployException with the
                // original kept as the inner exception.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw new WelmeRelDeployException("Failed to install device.", ex);
            }
        }
    }
}
