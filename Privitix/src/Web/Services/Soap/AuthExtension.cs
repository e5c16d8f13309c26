/*
 * Hooks into each SOAP call's stages. It records the time before deserialization and logs the
 * elapsed time after serialization. After deserialization it runs security. A method marked with
 * ServiceSecurityAttribute has each attribute's validator run on the named arguments. Any other
 * method needs a session header and an application header, which are authenticated through
 * AuthenticationManager. Any exception in these stages is rethrown through SoapExceptionFactory.
 */
namespace Privitix.Web.Services.Soap
{
	using Privitix.Directory;
	using Privitix.DAO;
	using Privitix.Web.Services.Security;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Web;
	using System.Web.Services.Protocols;
	using NLog;
	
	public class AuthExtension : SoapExtension
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		
		/// <summary>
		/// Instance state. The logged time is correct only if the same instance handles both the
		/// BeforeDeserialize and AfterSerialize stages.
		/// </summary>
		private DateTime m_PageLoadTime = DateTime.UtcNow;

		public override void ProcessMessage(SoapMessage message)
		{
			try 
			{
				if(message.Stage==SoapMessageStage.BeforeDeserialize) 
				{
					m_PageLoadTime = DateTime.UtcNow;
				}
				else 
				if(message.Stage==SoapMessageStage.AfterSerialize) 
				{
					TimeSpan ts = new TimeSpan(DateTime.UtcNow.Ticks - m_PageLoadTime.Ticks);
					logger.Info("LoadTime = {0}MS Method={1}", ts.TotalMilliseconds, message.MethodInfo.Name);
				}
				else 
				if(message.Stage==SoapMessageStage.AfterDeserialize) 
				{
					logger.Info("AfterDeserialize SOAP Method = {0}", message.MethodInfo.Name);

					SessionIDHeader soapSessionId = null;					
					ApplicationIDHeader soapAppId = null;
					
					object[] acServiceSecurity = message.MethodInfo.GetCustomAttributes(typeof(ServiceSecurityAttribute));
					if(acServiceSecurity.Length>0) 
					{
						foreach(Attribute attTmp in acServiceSecurity) 
						{
							ServiceSecurityAttribute serviceSecurityAttr = (ServiceSecurityAttribute)attTmp;
							
							IDictionary dRequestParameters = ParseInParameters(message, serviceSecurityAttr.ValidatorParameters);
							
							// Uses the current HTTP request and only the in-parameters the
							// attribute names.
							serviceSecurityAttr.Validate(HttpContext.Current.Request, dRequestParameters);
						}
					}
					else
					{
					    logger.Info("Old Security Validation for SOAP");
						Session s = null;
						foreach(SoapHeader header in message.Headers) 
						{
							if(header is SessionIDHeader) 
							{
								soapSessionId = (SessionIDHeader)header;
							}
							else 
							if(header is ApplicationIDHeader) 
							{
								soapAppId = (ApplicationIDHeader)header;
							}
						}

						if(soapSessionId==null) 
						{
							// A missing session header stops the call here. The catch block turns
							// this into the thrown SOAP exception.
							throw new AuthenticationException("No session id was provided in the SOAP request");
						}

						string strSoapSource = null;
						// An exact type check, so strSoapSource stays null for any other message
						// type.
						if(typeof(SoapServerMessage).Equals(message.GetType())) 
						{
							SoapServerMessage ssm = (SoapServerMessage)message;
							System.Web.Services.WebService service = (System.Web.Services.WebService)ssm.Server;
							HttpContext ctx = service.Context;
							strSoapSource = ctx.Request.UserHostAddress;
						}

						int iSessionId = DAOBase.DecryptID(soapSessionId.SessionID);
						// If the application header is absent, soapAppId is null and this line
						// throws, which the catch block converts.
						int iAppId     = int.Parse(soapAppId.ApplicationID);
						logger.Debug("New WebRequest: SessionIDHeader = {0} Method = {1}", iSessionId, message.MethodInfo.Name);
						AuthenticationManager am = new AuthenticationManager();
						logger.Info("Try authenticate SessionId = {0} Source = {1}", iSessionId, strSoapSource);
						s = am.Authenticate(iSessionId, strSoapSource, iAppId);

						logger.Info("User authenticated SessionId = {0} Source = {1}, User = {2}", iSessionId, strSoapSource, s.User);
					}
				}
			}
			catch(Exception e) 
			{
				logger.ErrorException("Exception in SOAP Authentication", e);
				throw Privitix.DAO.SoapExceptionFactory.Create(e);
			}
		}

		/// <summary>
		/// Picks the method's in-parameters whose names appear in validatingParams and stores their
		/// values as strings. For method parameters (groupName, appId, query) and validatingParams
		/// { "groupName", "appId", true }, the result is { groupName, appId }. A null argument
		/// value makes ToString throw.
		/// </summary>
		private IDictionary ParseInParameters(SoapMessage message, IList<object> validatingParams) 
		{
			Dictionary<string, string> dRequestParameters = new Dictionary<string, string>();
			foreach(ParameterInfo info in message.MethodInfo.InParameters) 
			{
				if(validatingParams.Contains(info.Name)) 
				{
					dRequestParameters.Add(info.Name, message.GetInParameterValue(info.Position).ToString());
				}
			}

			return dRequestParameters;
		}

		/// <summary>
		/// Returns the extension's type. Initialize ignores the value, so the extension needs no
		/// per-type setup.
		/// </summary>
		public override object GetInitializer(Type type) 
		{
			return this.GetType();
		}
		
		public override object GetInitializer(LogicalMethodInfo info, SoapExtensionAttribute attribute) 
		{
			return null;
		}
		
		public override void Initialize(object initializer) 
		{
		}
	}
}
