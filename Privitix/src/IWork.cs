namespace Privitix
{
	/// <summary>
	/// A piece of work that can be queued in a dispatcher.
	/// 
	/// Subclasses need to use an appropriate mechanism for synronisation 
	/// when accessing members, such as lock or Monitor.
	/// </summary>
	public interface IWork
	{
		/// <summary>
		/// Implementations must synchronise member access, because queued work runs through a
		/// dispatcher.
		/// </summary>
		void Execute();
	}
}
