using Privitix.Nmea;
using WelmeRel.Deploy.Operation;

namespace WelmeRel.Deploy.Command
{
	/// <summary>
	/// Base class for commands that execute deploy operations.
	/// </summary>
	public abstract class ExecuteDeployOperationsCmdBaseBuilder : Privitix.Nmea.FRCMD
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="route">Route to use when sending the commmand.</param>
		/// <param name="iDeployPackageID">Deploy package ID.</param>
		/// <param name="strCommandName">Name of the command.</param>
		public ExecuteDeployOperationsCmdBaseBuilder(Privitix.Nmea.ROUTE route, int iDeployPackageID,
			string strCommandName) : base ( // FRCMD constructor call
			null/*command parameters*/, strCommandName, Privitix.Nmea.ParameterType.Nmea, 0/*resends == retry attempts*/, null/*receivers*/ )
		{
			//Set the route.
			SetRoute(route);

			//Add the deploy package identifier.
			AddSentence( new FRVAL( "DeployPackageID", iDeployPackageID ) );
		}
	}
}
