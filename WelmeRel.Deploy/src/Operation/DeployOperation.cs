namespace WelmeRel.Deploy.Operation
{
    using System;
    using System.Collections.Generic;
    using Privitix.Reflection;
    using Privitix.Configuration;
    using Privitix;
    using Privitix.Collections;

    /// <summary>
    /// Base type of a deploy package deployment operation.
    /// </summary>
    [BaseType(Description = "Base type of a deploy package deployment operation")]
    public abstract class DeployOperation : ILoadable
    {
        /// <summary>
        /// The name of this deploy operation. The name is unique within all deploy operation types in this application.
        /// </summary>
        public abstract string Name
        {
            get;
        }

        /// <summary>
        /// Use this method to execute the deploy operation. Executes once.
        /// </summary>
        /// <param name="lstParameters">The list of custom made parameters. The deploy package author can not control which parameters are sent to this method. He can only add key-value types to the deploy package database. Empty list if no parameters.</param>
        public abstract void Execute(List<DeployOperationParameter> lstParameters);
        /// <summary>
        /// Validates that the deploy package installer parameter key names exist.
        /// </summary>
        protected void ValidateParameterNotMissing(List<DeployOperationParameter> lstParameters, params string[] arrKeys)
        {
            // Throws on the first missing key and names only that key. Keys are matched by exact,
            // case-sensitive comparison.
            foreach (string strKey in arrKeys)
            {
                bool bExists = lstParameters.Exists(delegate(DeployOperationParameter param)
                {
                    return param.Key == strKey;
                });
                if (!bExists)
                {
                    throw new DeployOperationException(WelmeRelDeployException.PredefinedLangKeys.EX_DEPLOY_OPERATION_PARAMETER_MISSING + WelmeRelDeployException.EXCEPTION_KEY_SEPARATOR + strKey);
                }
            }
        }

        /// <summary>
        /// Returns the value of the first parameter with this key, or null when no parameter has
        /// it. Throws if any parameter earlier in the list has a null Key.
        /// </summary>
        protected string GetValue(List<DeployOperationParameter> lstParameters, string strKey)
        {
            string strValue = null;
            foreach (DeployOperationParameter param in lstParameters)
            {
                if (param.Key.Equals(strKey))
                {
                    strValue = param.Value;
                    break;
                }
            }
            return strValue;
        }

        /// <summary>
        /// Description of a deploy package deployment operation.
        /// Can not be null.
        /// </summary>
        public virtual string Description
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Returns true if the command is done when executed.
        /// False if an event will signal that the deploy package execution is done.
        /// If deploy command is executed by restarter client. 
        /// Returns true here and the DeployPackageOperationExecuter process is finished when the command has been issued.
        /// If false the DeployPackageOperationExecuter process must calls OnEvent().
        /// </summary>
        public virtual bool FinishedWhenExecuted
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Method will stop NMEA service.
        /// If return true, method executor must make sure that the command executer is not destroyed while the operation executes.
        /// </summary>
        public virtual bool StopsNMEAService
        {
            get
            {
                return false;
            }
        }

        #region ILoadable Members

        /// <summary>
        /// Notification that this object has been loaded by the loader. The loader first creates an instance of the class,
        /// then sets all property values and then calls this method for notification that all parameters have been applied.
        /// </summary>
        /// <param name="loadableType">Declaration of this loadable type</param>
        public virtual void Load(LoadableType loadableType)
        {
        }

        /// <summary>
        /// Notification that this type is about to be installed in the loader.
        /// </summary>
        /// <param name="loadableType">Declaration of this loadable type</param>
        public virtual void Install(LoadableType loadableType)
        {
        }

        /// <summary>
        /// Notification that this type is about to be upgraded in the loader. The object has been installed and loaded from an older version of the loader.
        /// </summary>
        /// <param name="loadableType">Declaration of this loadable type</param>
        public virtual void Upgrade(LoadableType loadableType)
        {
        }

        /// <summary>
        /// Gets the collection of type dependencies for this loadable type.
        /// </summary>
        public virtual List<Type> Dependencies
        {
            get
            {
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Subclasses declare their required keys in Parameters, and Execute validates them before
    /// calling DoExecute.
    /// </summary>
    public abstract class DeployOperationBase : DeployOperation
    {
        protected abstract string[] Parameters { get; }
        protected abstract void DoExecute(IEnumerable<DeployOperationParameter> parameters);

	    public override void Execute(List<DeployOperationParameter> lstParameters)
	    {
		    ValidateParameterNotMissing(lstParameters, Parameters);
		    DoExecute(lstParameters);
	    }

	    public override string Name
	    {
		    // For example, a type named FooOperation yields the name "Foo". Every "Operation"
		    // substring in the type name is removed.
		    get { return GetType().Name.Replace("Operation", string.Empty); }
	    }

        /// <summary>
        /// Get local path for filename.
        /// </summary>
        protected string GetFilename(IEnumerable<DeployOperationParameter> parameters, string strParameterWithFilename)
        {
            DeployOperationParameter deployPackageIdParam = Enumerable.FindIf<DeployOperationParameter>(parameters, delegate(DeployOperationParameter parameter) { return parameter.Key == "DeployPackageID"; });
            if (deployPackageIdParam == null)
                throw new WelmeRelDeployException("DeployPackageID does not exist.");
            int iDeployPackageId = 0;
            if (!int.TryParse(deployPackageIdParam.Value, out iDeployPackageId))
                throw new WelmeRelDeployException(string.Format("Failed to parse deploy package id: '{0}'", deployPackageIdParam.Value));
            DeployPackageManager deployPackageManager = new DeployPackageManager();
            DeployPackageBag deployPackageBag = deployPackageManager.GetDeployPackage(iDeployPackageId, false);
            if (deployPackageBag.ConfigFilePath == null)
                throw new WelmeRelDeployException("Deploy package config file was null.");
            // A relative config path is resolved against the installation root.
            string strConfigFilePath = System.IO.Path.IsPathRooted(deployPackageBag.ConfigFilePath) ? deployPackageBag.ConfigFilePath : System.IO.Path.Combine(ServerConfiguration.InstallationRootAbsolutePath, deployPackageBag.ConfigFilePath);
            if (!System.IO.File.Exists(strConfigFilePath))
                throw new WelmeRelDeployException("Deploy package config file does not exist.");
            DeployOperationParameter parameterWithFilename = Enumerable.FindIf<DeployOperationParameter>(parameters, delegate(DeployOperationParameter parameter) { return parameter.Key == strParameterWithFilename; });
            if (parameterWithFilename == null)
                throw new WelmeRelDeployException(string.Format("Deploy parameter {0} with file name was not found.", strParameterWithFilename));
            // Only the file name part of the parameter value is used, so any directory in that
            // value is dropped. The file is looked up next to the config file.
            string strFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(strConfigFilePath), System.IO.Path.GetFileName(parameterWithFilename.Value));
            return strFilePath;
        }
    }
}
