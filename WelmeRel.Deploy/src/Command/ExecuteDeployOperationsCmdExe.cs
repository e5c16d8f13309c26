using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Security.Principal;
using Privitix.Nmea;
using Privitix.Message;
using Privitix.DAO;
using Privitix.Reflection;

using WelmeRel.Deploy.Operation;
using NLog;
using Ionic.Zip;

namespace WelmeRel.Deploy.Command
{
	/// <summary>
	/// This command executes a series of generic deploy operations.
	/// </summary>
	[Loadable(Installable = true, Description = "Executes a series of deploy operations.")]
	public class ExecuteDeployOperationsCmdExe : ExecuteDeployOperationsCmdBase
	{
		protected string m_strDeployAction;

		public override string Name
		{
			get { return "_ExecuteDeployOperations"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}

		public override Privitix.Message.QueueExecuteMode QueueExecuteMode
		{
			get { return Privitix.Message.QueueExecuteMode.DoNotCare; }
		}

	    protected override void DoProcessSentence(Privitix.Nmea.Sentence sentence)
		{
			if(FRVAL.IsFRVAL(sentence))
			{
				try
				{
					var val = new FRVAL(sentence);

					// The package ID is expected first; receiving it replaces any steps gathered
					// so far with a fresh, empty collection.
					if(val.IsName("DeployPackageID"))
					{
						int iDeployPackageID = Int32.Parse(val.Value);

						SetCurrentCommandDeployPackageID(iDeployPackageID);

						// Create a DeployPackageDeploySteps and add it to DeploySteps. Later more DeployStepBag can be added.
						m_deployPackageDeploySteps = new DeployPackageDeploySteps();
						m_deployPackageDeploySteps.DeployPackageID = iDeployPackageID;
					}
					else if(val.IsName("DeployAction"))
					{
						m_strDeployAction = val.Value;
					}
					else if(val.IsName("DeployOperationName"))
					{
						// Add previous deploy step if there is one being built.
						if(m_deployStepBuilder != null)
						{
							// A step is only added to the list once the next step's name arrives
							// or the data ends, because parameters may still follow its name.
							m_deployPackageDeploySteps.DeploySteps.Add(m_deployStepBuilder.ToBag());
						}

						// Prepare the new DeployStepBuilder.
						m_deployStepBuilder = new DeployStepBuilder();
						// A new builder per step keeps a ParameterValue that arrives without a
						// preceding key from reusing the previous step's key.
						m_deployOperationParameterBuilder = new DeployOperationParameterBuilder();

						// Set the deploy operation name.
						m_deployStepBuilder.Name =  val.Value;
					}
					else if(val.IsName("ParameterKey"))
					{
						// Prepare the new DeployOperationParameterBuilder.
						m_deployOperationParameterBuilder = new DeployOperationParameterBuilder();

						// Set the parameter Key.
						m_deployOperationParameterBuilder.Key = val.Value;
					}
					else if(val.IsName("ParameterValue"))
					{
						// Set the parameter Value.
						if(m_deployOperationParameterBuilder != null)
						{
							m_deployOperationParameterBuilder.Value = val.Value;
						}

						// Add the parameter to the DeployStepBuilder.
						if(m_deployStepBuilder != null)
						{
							// A parameter is added only on its value, so a ParameterKey with no
							// following ParameterValue is dropped.
							m_deployStepBuilder.Parameters.Add(m_deployOperationParameterBuilder.ToBag());
						}
					}
				}
				catch(Exception e)
				{
					// A failed parse is logged and the sentence skipped; the rest of the command
					// is still processed.
					m_nlog.Error("Could not parse FRVAL from sentence. Error message: {0}",
					    e.Message == null ? "" : e.Message);
				}
			}

			// Once no more data is expected, the last step under construction is added, since no
			// following name will add it.
			if(!MoreDataNeeded)
			{
				// Add the last deploy step.
				if(m_deployStepBuilder != null)
				{
					if(m_deployPackageDeploySteps != null)
					{
						m_deployPackageDeploySteps.DeploySteps.Add(m_deployStepBuilder.ToBag());
					}
				}
			}
		}

		protected override List<DeployPackageDeploySteps> CreateDeployPackagesDeploySteps()
		{
			var deployPackagesDeploySteps = new List<DeployPackageDeploySteps>();

			DeployStepBag checkDeploymentDeployStep = CreateValidateDeploymentStateStep();

			// Add the step to check deployment state to the first of our deploy steps.
			if (m_deployPackageDeploySteps != null && m_deployPackageDeploySteps.DeploySteps != null)
            {
                // The deployment state check is put first so it runs before any of the received
                // steps.
                m_deployPackageDeploySteps.DeploySteps.Insert(0, checkDeploymentDeployStep);
                deployPackagesDeploySteps.Add(m_deployPackageDeploySteps);
			}

			return deployPackagesDeploySteps;
		}

		public override void Commit()
		{
			base.Commit ();
		}

		public override bool PendingCommit(object oDeviceData, string strCustomState)
		{
			return base.PendingCommit (oDeviceData, strCustomState);
		}

		/// <summary>
		/// Signal to clients that the route command is final and should not be resent.
		/// </summary>
		public override bool RequiresAck
		{
			get
			{
				return true;
			}
		}

		protected override string GetDeployAction()
		{
			return m_strDeployAction;
		}

		private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		private DeployPackageDeploySteps m_deployPackageDeploySteps = new DeployPackageDeploySteps();
		private DeployStepBuilder m_deployStepBuilder = null;
		private DeployOperationParameterBuilder m_deployOperationParameterBuilder = null;
	}
}
