// Stands in for the old Jint 0.9 API (JintException); hands the work to Jint 2.10.4.
using System;

namespace Jint
{
	/// <summary>
	/// A script could not be parsed or run: a syntax error, an uncaught script error, the step
	/// limit, or an exception of .NET code the script called (kept as the inner exception).
	/// </summary>
	[Serializable]
	public class JintException : Exception
	{
		public JintException(string strMessage)
			: base(strMessage)
		{
		}

		public JintException(string strMessage, Exception innerException)
			: base(strMessage, innerException)
		{
		}

		protected JintException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}
}
