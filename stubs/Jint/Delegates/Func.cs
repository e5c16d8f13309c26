// Stands in for the old Jint 0.9 API (Jint.Delegates); hands the work to Jint 2.10.4.
namespace Jint.Delegates
{
	/// <summary>
	/// A function of two arguments, set into scripts with JintEngine.SetFunction.
	/// </summary>
	public delegate TResult Func<T1, T2, TResult>(T1 arg1, T2 arg2);

	/// <summary>
	/// A function of three arguments, set into scripts with JintEngine.SetFunction.
	/// </summary>
	public delegate TResult Func<T1, T2, T3, TResult>(T1 arg1, T2 arg2, T3 arg3);
}
