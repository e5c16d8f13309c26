/*
 * Exception types for web services. PermissionDeniedException is serializable and carries the
 * PermissionDenied SoapFaultCode attribute.
 */
namespace Privitix.Web.Services.Soap
{
	using System;
	using Privitix.DAO;

	public class WSException : ApplicationException
	{
		public WSException(string strMessage) : base(strMessage)
		{
		}

		public WSException()
		{
		}
	}

	[Serializable]
	[SoapFaultCode(SoapFaultCode.PermissionDenied)]
	public class PermissionDeniedException : WSException
	{
		public PermissionDeniedException(string strMessage) : base(strMessage)
		{

		}

		public PermissionDeniedException():base()
		{
		
		}
	}
}
