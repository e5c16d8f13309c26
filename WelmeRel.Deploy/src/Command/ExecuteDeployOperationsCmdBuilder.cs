using System;
using System.Collections.Generic;

using Privitix.Nmea;
using WelmeRel.Deploy.Operation;

namespace WelmeRel.Deploy.Command
{
	/// <summary>
	/// This command executes a series of generic deploy operations.
	/// </summary>
	public class ExecuteDeployOperationsCmdBuilder : ExecuteDeployOperationsCmdBaseBuilder
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="route">Route to use when sending the commmand.</param>
		/// <param name="iDeployPackageID">Deploy package ID.</param>
		public ExecuteDeployOperationsCmdBuilder(Privitix.Nmea.ROUTE route, int iDeployPackageID)
			: base ( route/*route*/, iDeployPackageID /*deploy package ID*/, "_ExecuteDeployOperations"/*command name*/ )
		{}

		/// <summary>
		/// Sets the deploy package action.
		/// </summary>
		/// <param name="strDeployAction">Deploy action. Must be one of DeployAction.Install etc.</param>
		public void SetDeployAction(string strDeployAction)
		{
			// The value is sent unchecked; the executing side keeps it as the deploy action, and a
			// later DeployAction sentence replaces an earlier one.
			AddSentence( new FRVAL( "DeployAction", strDeployAction) );
		}

		/// <summary>
		/// Adds a deploy step.
		/// </summary>
		/// <param name="deployStep">Deploy step containing the operation name and its optional parameters.</param>
		public void AddDeployStep(DeployStepBag deployStep)
		{
			if(deployStep == null)
			{
				throw new ArgumentException("deployStep can not be null or empty.");
			}

			// The receiver starts a new step on each DeployOperationName and collects the key and
			// value pairs that follow it, so the name must be sent before its parameters.
			AddSentence( new FRVAL("DeployOperationName", deployStep.Name));

			// Check if there are any deploy operation parameters. Some must always be sent.
			if (deployStep.Parameters != null)
            {
                foreach (var parameter in deployStep.Parameters)
                {
                    // Key must precede Value: the receiver starts a new parameter on each
                    // ParameterKey and adds it to the current step only when ParameterValue
                    // arrives.
                    AddSentence(new FRVAL("ParameterKey", parameter.Key));
                    AddSentence(new FRVAL("ParameterValue", parameter.Value));
                }
            }
		}
		
		/// <summary>
		/// Adds a collection of deploy steps.
		/// </summary>
		public void AddDeploySteps(List<DeployStepBag> lstDeploySteps)
		{
			// An empty list is rejected, so every command built through this method carries at
			// least one step.
			if(lstDeploySteps == null || lstDeploySteps.Count == 0)
			{
				throw new ArgumentException("lstDeploySteps can not be null or empty.");
			}

			foreach(DeployStepBag deployStep in lstDeploySteps)
			{
				AddDeployStep(deployStep);
			}
		}
	}
}
