namespace WelmeRel.Deploy.Audit
{
	/// <summary>
	/// An interface that checks the status of platform components.
	/// </summary>
	public interface IPlatformStatusDashboard
	{
		/// <summary>
		/// Checks the status of a platform component.
		/// </summary>
		/// <param name="strComponent">A platform component specified with a
		/// key that is commonly used throughout the deploy environment,
		/// for example in a prepackage script.</param>
		/// <returns>True if a component is OK, false otherwise.</returns>
		bool AssertComponentStatus(string strComponent);
	}
}
