/*
 * SOAP web service for POI locations and categories. Every web method starts a profiling section,
 * logs the call with the session ID masked, and forwards the call to a facade built from the
 * encrypted session ID. The result, or any exception, is turned into an XmlResponse document.
 * Exceptions are logged and returned as XML rather than leaving the method. Dispose ends the
 * session round trip.
 */
using System;
using System.IO;
using System.Xml;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;

using NLog;

using Privitix.Geo;
using Privitix.Directory;
using Privitix.Serialization;
using Privitix.Web.Services.Soap;
using Privitix.DAO;
using Privitix.Profiling;
using WelmeRel.CustomFields;

namespace WelmeRel.PointsOfInterest.Service.soap
{
	[WebService(Namespace="http://poi-services.example/services/")]
	[WebServiceBinding(ConformsTo= WsiProfiles.BasicProfile1_1)]
	public class PointsOfInterest : System.Web.Services.WebService
	{
		/// <summary>
		/// Created on the first GetPOIService call and reused for the rest of this service
		/// instance's life.
		/// </summary>
		private PointsOfInterestFacade m_PointsOfInterestBase;
		
		#region class Profile
		
		/// <summary>
		/// The constructor opens a profiling section named PointsOfInterest plus the label on the
		/// Soap channel, and Dispose closes it, so each using block times one web method.
		/// </summary>
		private class Profile : IDisposable
		{
			public Profile(string strLabel)
			{
				ProfilerManager.Profile(_strChannel, "PointsOfInterest." + strLabel);
			}
			public void Dispose()
			{
				ProfilerManager.EndProfile(_strChannel);
			}
			/// <summary>
			/// Field initializers run before the constructor body, so the channel is already set
			/// when the constructor calls Profile.
			/// </summary>
			private string _strChannel = "Soap";
		}
		
		#endregion
		
		protected override void Dispose( bool disposing )
		{
			// The session round trip is ended only on explicit disposal, before the base class
			// releases its resources.
			if( disposing )
			{
				Privitix.Directory.Session.EndSessionRoundTrip();
			}
			base.Dispose( disposing );
		}
		protected PointsOfInterestFacade GetPOIService(string strEncSessionID)
		{
			// The first call's session ID decides the facade; later calls on the same instance
			// reuse it whatever session ID they pass.
			if (m_PointsOfInterestBase == null)
			{
				m_PointsOfInterestBase = new SoapPointsOfInterestFacade(strEncSessionID);
			}
			return m_PointsOfInterestBase;
		}
		[ WebMethod ]
		public XmlDocument GetLocations( string strSessionID, int iApplicationID, int iCategoryID)
		{
			using (new Profile("GetLocations"))
			{
				m_nlog.Info("SOAP.GetLocations(strSessionID: {0}, iApplicationID: {1}, iCategoryID: {2})", "***", iApplicationID, iCategoryID);
				
				XmlResponse response;
				
				try
				{
					// The single category ID is wrapped in an array because the facade takes an
					// int array of categories.
					response = XmlResponse.Create(GetPOIService( strSessionID ).GetLocations(iApplicationID, new int[]{iCategoryID}));
				}
				catch (System.Exception ex)
				{
					m_nlog.ErrorException(ex.GetType().FullName, ex);
					m_nlog.Error(ex.Message);
					// The exception becomes the error document returned to the client instead of
					// propagating out of the web method.
					response = XmlResponse.Create(ex);
				}
				return( response.ResponseXml );
			}
		}

		[ WebMethod ]
		public XmlDocument SaveLocation( string strSessionID, int iApplicationID, long iLocationID, double dblLatitude, double dblLongitude, string strName, string strDescription, int iCategoryID )
		{
			using (new Profile("SaveLocation"))
			{
				m_nlog.Info("SOAP.SaveLocation(strSessionID: {0}, iApplicationID: {1}, iLocationID: {2}, dblLatitude: {3}, dblLongitude: {4}, strName: {5}, strDescription: {6}, iCategoryID: {7})",
				            "***", iApplicationID, iLocationID, dblLatitude, dblLongitude, strName, strDescription, iCategoryID);
				
				XmlResponse response;
				
				try
				{
					// Position takes longitude before latitude; strName fills two constructor
					// slots and most other slots are null.
					Privitix.Geo.Location  location = new Privitix.Geo.Location(iLocationID, new Privitix.Geo.Position(dblLongitude, dblLatitude), null, null, null, null, null, null, strName, null, null, strName, strDescription, iCategoryID);
					SerializationWrapper locationWrp = GetPOIService(strSessionID).SaveLocation(iApplicationID, location, string.Empty);
					
					Privitix.Geo.Location locationBag = (Privitix.Geo.Location)locationWrp.ObjSerialize;
					// Copies ID, position, name, description and category of the saved location
					// into a LocationBag; the last two arguments are fixed.
					PointsOfInterestFacade.LocationBag res = new PointsOfInterestFacade.LocationBag(locationBag.ID, locationBag.Position, locationBag.PointOfInterest, locationBag.Description, locationBag.CategoryID, false, null);
					
					// The bag is serialized under the name "result".
					response = XmlResponse.Create(new SerializationWrapper(res, "result"));
				}
				catch (System.Exception ex)
				{
					m_nlog.ErrorException(ex.GetType().FullName, ex);
					m_nlog.Error(ex.Message);
					response = XmlResponse.Create(ex);
				}
				return( response.ResponseXml );
			}
		}

		[ WebMethod ]
		public XmlDocument RemoveLocation(string strSessionID, int iApplicationID, long iLocationID )
		{
			using (new Profile("RemoveLocation"))
			{
				m_nlog.Info("SOAP.RemoveLocation(strSessionID: {0}, iApplicationID: {1}, iLocationID: {2})", "***", iApplicationID, iLocationID);
				
				XmlResponse response;
				
				try
				{
					GetPOIService( strSessionID ).RemoveLocation(iApplicationID, iLocationID);
					// A plain OK response is returned once the facade call completes without
					// throwing.
					response = XmlResponse.Create("OK", "OK");
					
				}
				catch (System.Exception ex)
				{
					m_nlog.ErrorException(ex.GetType().FullName, ex);
					m_nlog.Error(ex.Message);
					response = XmlResponse.Create(ex);
				}
				return( response.ResponseXml );
			}
		}

		[ WebMethod ]
		public XmlDocument GetCategories( string strSessionID, int iApplicationID )
		{
			using (new Profile("GetCategories"))
			{
				m_nlog.Info("SOAP.GetCategories(strSessionID: {0}, iApplicationID: {1})", "***", iApplicationID);
				
				XmlResponse response;
				
				try
				{
					response = XmlResponse.Create(GetPOIService( strSessionID ).GetCategories(iApplicationID));
				}
				catch (System.Exception ex)
				{
					m_nlog.ErrorException(ex.GetType().FullName, ex);
					m_nlog.Error(ex.Message);
					response = XmlResponse.Create(ex);
				}
				return( response.ResponseXml );
			}
		}

		[ WebMethod ]
		public XmlDocument SaveCategory( string strSessionID, int iApplicationID, int iCategoryID, string strCategoryName)
		{
			using (new Profile("SaveCategory"))
			{
				m_nlog.Info("SOAP.SaveCategory(strSessionID: {0}, iApplicationID: {1}, iCategoryID: {2}, strCategoryName: {3})",
				            "***", iApplicationID, iCategoryID, strCategoryName);
				
				XmlResponse response;
				
				try
				{
					// SOAP clients can only set the ID and the name; every other category field
					// gets a fixed value and no custom field template (0).
					LocationCategoryBag category = new LocationCategoryBag(iCategoryID, strCategoryName, 3, 0, null, null, 0, -1, -1, 0);
					// Whatever the facade returns for the saved category is serialized directly.
					response = XmlResponse.Create(GetPOIService( strSessionID ).SaveCategory(iApplicationID, category));
				}
				catch (System.Exception ex)
				{
					m_nlog.ErrorException(ex.GetType().FullName, ex);
					m_nlog.Error(ex.Message);
					response = XmlResponse.Create(ex);
				}
				return( response.ResponseXml );
			}
		}
		

		[ WebMethod ]
		public XmlDocument RemoveCategory(string strSessionID, int iApplicationID, int iCategoryID)
		{
			using (new Profile("RemoveCategory"))
			{
				m_nlog.Info("SOAP.RemoveCategory(strSessionID: {0}, iApplicationID: {1}, iCategoryID: {2})", "***", iApplicationID, iCategoryID);
				
				XmlResponse response;
				
				try
				{
					GetPOIService( strSessionID ).RemoveCategory(iApplicationID, iCategoryID);
					response = XmlResponse.Create("OK", "OK");
				}
				catch (System.Exception ex)
				{
					m_nlog.ErrorException(ex.GetType().FullName, ex);
					m_nlog.Error(ex.Message);
					response = XmlResponse.Create(ex);
				}
				return( response.ResponseXml );
			}
		}
				
		/// <summary>
		/// A single static logger is shared by every instance of the service.
		/// </summary>
		static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

	}
}
