using System;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// An error of the reporting engine that is reported to the user as it is.
	/// </summary>
	[Serializable]
	public class ReportingException : Exception
	{
		public ReportingException()
		{
		}

		public ReportingException(string strMessage)
			: base(strMessage)
		{
		}

		public ReportingException(string strMessage, Exception innerException)
			: base(strMessage, innerException)
		{
		}
	}

	/// <summary>
	/// A query or definition cannot be changed or removed because others depend on it.
	/// </summary>
	[Serializable]
	public class ReportingDependencyException : ReportingException
	{
		public ReportingDependencyException(string strMessage)
			: base(strMessage)
		{
		}
	}

	/// <summary>
	/// Processing of report data failed. Fatal errors stop the whole job; others (some users
	/// failed) leave the rest of the data processed.
	/// </summary>
	[Serializable]
	public class ReportingProcessException : ReportingException
	{
		private readonly bool m_bFatal;

		public ReportingProcessException(string strMessage, bool bFatal, Exception innerException)
			: base(strMessage, innerException)
		{
			m_bFatal = bFatal;
		}

		public bool Fatal
		{
			get { return m_bFatal; }
		}
	}

	/// <summary>
	/// A report is to be mailed but no e-mail address was given.
	/// </summary>
	[Serializable]
	public class ReportingNoEmailException : ReportingException
	{
		public ReportingNoEmailException()
			: base("No e-mail address")
		{
		}

		public ReportingNoEmailException(string strMessage)
			: base(strMessage)
		{
		}
	}
}
