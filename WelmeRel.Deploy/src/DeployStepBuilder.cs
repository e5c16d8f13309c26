using System;
using System.Collections.Generic;
using WelmeRel.Deploy.Operation;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Builder object, ONLY to be used as parts of the deployment recipe, and ONLY in association withl DeploySteps.
    /// </summary>
    public class DeployStepBuilder
    {
        /// <summary>
        /// Name must match the Name of a DeployOperation type for the built bag to convert in
        /// ToDeployOperation.
        /// </summary>
        private string m_strName;
        private string m_strDescription;
        private List<DeployOperationParameter> m_lstParameters = new List<DeployOperationParameter>();

        public DeployStepBuilder()
        {
        }

        /// <summary>
        /// The name of the operation, this field is used to identify the operation.
        /// </summary>
        public String Name
        {
            get { return this.m_strName; }
            set { this.m_strName = value; }
        }

        /// <summary>
        /// Description of the operation
        /// </summary>
        public String Description
        {
            get { return this.m_strDescription; }
            set { this.m_strDescription = value; }
        }


        public List<DeployOperationParameter> Parameters
        {
            get { return m_lstParameters; }
            set { m_lstParameters = value; }
        }


        /// <summary>
        /// The bag gets this builder's list, not a copy, so later changes to the builder's
        /// Parameters also change the bag.
        /// </summary>
        public DeployStepBag ToBag()
        {
            return new DeployStepBag(Name, Description, Parameters);
        }
    }
}
