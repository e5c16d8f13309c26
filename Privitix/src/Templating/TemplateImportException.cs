using System;

namespace Privitix.Templating
{
	/// <summary>
	/// An object of a template could not be imported, e.g. a privilege or a restricted object missing on this server.
	/// </summary>
	public class TemplateImportException : TemplateException
	{
		private string m_strPrivilegeName;
		private string m_strObjectName;
		private TemplateImportErrorType m_errorType;

		/// <summary>
		/// The message shows the name of errorType.
		/// </summary>
		public TemplateImportException(string strPrivilegeName, TemplateImportErrorType errorType, Exception inner)
			: base(string.Format("Template import failed: {0} '{1}' not found", errorType, strPrivilegeName), inner)
		{
			m_strPrivilegeName = strPrivilegeName;
			// Empty, never null, so ObjectName can be used without a null check.
			m_strObjectName = string.Empty;
			m_errorType = errorType;
		}

		public TemplateImportException(string strPrivilegeName, string strObjectName, Exception inner)
			: base(string.Format("Template import failed: object '{0}' of privilege '{1}' not found", strObjectName, strPrivilegeName), inner)
		{
			m_strPrivilegeName = strPrivilegeName;
			m_strObjectName = strObjectName;
			// This constructor always reports UnknownPrivilegeObject.
			m_errorType = TemplateImportErrorType.UnknownPrivilegeObject;
		}

		public string PrivilegeName { get { return m_strPrivilegeName; } }

		public string ObjectName { get { return m_strObjectName; } }

		public TemplateImportErrorType ErrorType { get { return m_errorType; } }
	}
}
