namespace Privitix
{
	/// <summary>
	/// Passive observer for BOs with execution functionality, such as BOActivity and BOCalc.
	/// </summary>
	public interface IWorkObserver
	{
		/// <summary>
		/// One of the observed object sender is about to call iWork.Execute.
		/// Always wrapped around a call to OnEndExecuteWork.
		/// </summary>
		/// <param name="sender">BO that is about to start its execution.</param>
        /// <param name="work">Work we are executing (if it supportsit)</param>
        void OnBeginExecuteWork(object sender, IWork work);

        /// <summary>
        /// One of the observed object sender has finsihed execution.
        /// </summary>
        /// <param name="sender">Observer (normally a BO).</param>
        /// <param name="work">The work that was executing (if it supports it)</param>
        void OnEndExecuteWork( object sender, IWork work );

        /// <summary>
        /// One of the observed object sender has finsihed execution but in failure state.
        /// </summary>
        /// <param name="sender">The observed object that has finished with the IWork.</param>
        /// <param name="work">The work that has finished with failure.</param>
        void OnFailureExecuteWork( object sender, IWork work );
	}
}
