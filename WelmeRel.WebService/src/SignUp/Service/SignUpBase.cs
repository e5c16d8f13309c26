/*
 * Static helpers behind the sign-up JSON service. Each call builds what it needs, either a
 * SignUpApplication loaded by ID or a MobileNetworkReader. The result is wrapped in a
 * SerializationWrapper tagged with a fixed name: "deviceDefinitions", "countries",
 * "mobileNetworks" or "exceptions".
 */
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Serialization;
using WelmeRel.SignUp.Application;
using WelmeRel.Online.Directory;
using Privitix.Web;

namespace WelmeRel.SignUp.Service
{
  public static class SignUpBase
  {
    
    public static SerializationWrapper GetDevices( int iApplicationID )
    {
      SignUpApplication app = new SignUpApplication();
      // LoadByID has to run before SupportedDevices is read.
      app.LoadByID( iApplicationID );
     
      return new SerializationWrapper( app.SupportedDevices, "deviceDefinitions" );
    }
    public static SerializationWrapper GetOperatorCountries()
    {
	  MobileNetworkReader query = new MobileNetworkReader();
      return new Privitix.Serialization.SerializationWrapper( query.GetAvailableCountries(), "countries" );
    }

	public static SerializationWrapper GetNetworksInCountry( string strCountry )
    {
        MobileNetworkReader query = new MobileNetworkReader();              
        return new Privitix.Serialization.SerializationWrapper( query.GetByCountry( strCountry ), "mobileNetworks" );
    }

	/// <summary>
	/// strServerUrl comes from the caller. The JSON endpoint resolves it from the current request.
	/// </summary>
	public static SerializationWrapper CommitSignUp( int appId, string strUsername, string strEmail, int iDeviceDefinitionID, string strIMEI, string strMSISDN, string strAPN, string strGPRSUname, string strGPRSPwd, string strServerUrl, int iMobileNetworkId )
	{
		SignUpApplication app = new WelmeRel.SignUp.Application.SignUpApplication();
		app.LoadByID( appId );

		// Arguments pass through in the same order. Problems come back as a list of
		// SignUpException, which is wrapped and returned as is.
		List<SignUpException> lstExceptions = app.CommitSignUp( strUsername, strEmail, iDeviceDefinitionID, strIMEI, strMSISDN, strAPN, strGPRSUname, strGPRSPwd, strServerUrl, iMobileNetworkId );
		return new SerializationWrapper( lstExceptions, "exceptions" );
	}
    
  }
}
