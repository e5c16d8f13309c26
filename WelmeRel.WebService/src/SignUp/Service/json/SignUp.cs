/*
 * Exposes sign-up over JSON-RPC and forwards each call to SignUpBase. Every method has a
 * ServiceSecurity attribute with GroupReferrerValidator and the parameters "groupName", "appId",
 * true, so the appId and groupName arguments are there for that validator. GetOperatorCountries
 * and GetNetworksInCountry pass neither on. The three read methods are marked idempotent;
 * CommitSignUp is not.
 */
using Privitix.Json.Rpc;
using Jayrock.JsonRpc;
using Privitix.Web.Services.Security;
using Privitix.Serialization;
using Privitix.Web;
using NLog;

namespace WelmeRel.SignUp.Service.json
{
  public class SignUp : JsonServiceBase
  {
	  private static Logger m_nlog = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// groupName is read only by the validator, while appId also selects the application whose
    /// devices are listed.
    /// </summary>
    [ServiceSecurity( ValidatorType = typeof( GroupReferrerValidator ),
					 ValidatorParameters = new object[] { "groupName", "appId", true } )]

    [JsonRpcMethod( Idempotent = true )]
    public SerializationWrapper GetDevices( int appId, string groupName )
    {
      return SignUpBase.GetDevices( appId );
    }
	  [ServiceSecurity( ValidatorType = typeof( GroupReferrerValidator ),
					 ValidatorParameters = new object[] { "groupName", "appId", true } )]
	  [JsonRpcMethod( Idempotent = true )]
	  public SerializationWrapper GetOperatorCountries( int appId, string groupName )
	  {
		  return SignUpBase.GetOperatorCountries();
	  }


	  [JsonRpcMethod( Idempotent = true )]
	  [ServiceSecurity( ValidatorType = typeof( GroupReferrerValidator ),
					 ValidatorParameters = new object[] { "groupName", "appId", true } )]
	public SerializationWrapper GetNetworksInCountry( int appId, string groupName, string strCountry )
	{
		return SignUpBase.GetNetworksInCountry( strCountry );
	}

	/// <summary>
	/// Left non-idempotent because it commits a sign-up rather than reading data.
	/// </summary>
	[JsonRpcMethod]
	[ServiceSecurity( ValidatorType = typeof( GroupReferrerValidator ),
					 ValidatorParameters = new object[] { "groupName", "appId", true } )]
	public SerializationWrapper CommitSignUp( int appId, string groupName, string strUsername, string strEmail, int iDeviceDefinitionID,
	                                          string strIMEI, string strMSISDN, string strAPN,
	                                          string strGPRSUname, string strGPRSPwd, int iMobileNetworkId )
	{
		// The client never supplies the server URL. It is resolved from HttpContext.Current, so
		// this needs a live HTTP request.
		return SignUpBase.CommitSignUp( appId,
										strUsername, strEmail, iDeviceDefinitionID,
									  strIMEI, strMSISDN, strAPN,
									  strGPRSUname, strGPRSPwd, Url.ResolveApplicationBaseUrl(System.Web.HttpContext.Current), iMobileNetworkId );
	}
  }
}
