using WelmeRel.Deploy.Operation;

namespace WelmeRel.Deploy
{
	/// <summary>
	/// Event handler for event DeployOperationCompleted.
	/// </summary>
    public delegate void DeployOperationCompletedEventHandler(object sender, DeployOperationCompletedEventArgs e);
}
