/*
 * Turns an exception into a SOAP fault whose code comes from a SoapFaultCodeAttribute on the
 * exception's type, falling back to the server fault code when none is found.
 */
using System;
using System.Web;
using System.Net.Mail;
using System.Xml;
using System.IO;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Reflection;

namespace Privitix.DAO
{
	/// <summary>
	/// The constructor is private, so instances come only from Create.
	/// </summary>
	public class SoapExceptionFactory : SoapException
	{
		/// <summary> 
		/// Create a new SoapExceptionFactory instance
		/// </summary>
    private SoapExceptionFactory(string strMessage, XmlQualifiedName SoapFaultCode, string strActor, Exception exInnerException) 
      : base(strMessage, SoapFaultCode, strActor, exInnerException) 
    {
		}

    public static SoapExceptionFactory Create(Exception exGeneric)
    {
      MemberInfo MI = exGeneric.GetType();
      // The false argument searches only the exact runtime type, so an attribute placed on a base
      // exception class is not found and the server fault code is used.
      object[] oAttributes = MI.GetCustomAttributes(typeof(SoapFaultCodeAttribute), false);
      XmlQualifiedName xqnFaultCode = (oAttributes.Length != 0) ? 
        ((SoapFaultCodeAttribute)oAttributes[0]).SoapFaultCode : 
        SoapException.ServerFaultCode;
      // The actor is the current request path, so Create needs a live HttpContext; the original
      // exception is kept as the inner exception.
      return new SoapExceptionFactory(exGeneric.Message, xqnFaultCode, HttpContext.Current.Request.Path, exGeneric);
    }	
  }


  public class SoapFaultCodeAttribute : Attribute
  {
	
    private XmlQualifiedName m_SoapFaultCode;
	
    /// <summary> 
    /// Constructor for SoapFaultCodeAttribute
    /// </summary>
    public SoapFaultCodeAttribute(SoapFaultCode SoapFaultCode)
    {
      m_SoapFaultCode = new XmlQualifiedName(SoapFaultCode.ToString());
    }

    /// <summary> 
    /// Get the SoapFaultCode
    /// </summary>
    public XmlQualifiedName SoapFaultCode
    {
      get { return m_SoapFaultCode;}
    }		
  }

}
