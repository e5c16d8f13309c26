/*
 * Exposes directory operations as SOAP web methods: login, users, groups, tags, templates,
 * devices, device command queues and accumulators. Nearly every method runs inside a Profile
 * scope, logs its arguments through NLog, gets a service facade for the caller's encrypted session
 * id, calls one facade method and returns the result. Most methods wrap the result in an
 * XmlResponse and turn any exception into an error XmlResponse. Methods that return typed objects
 * or an int let exceptions escape as SOAP faults. The facades are created lazily and cached in
 * instance fields, so every call on one service instance shares them, and Dispose ends the session
 * round trip when the instance is disposed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Xml;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Directory.Activity;
using Privitix.Serialization;
using Privitix.Web.Services.Soap;
using Privitix.Profiling;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.Directory.Service.soap.views;
using WelmeRel.Online.Services.Directory;
using WelmeRel.VehicleTracker;
using TagFacade = WelmeRel.Online.Services.Directory.TagFacade;

namespace WelmeRel.Directory.Service.soap
{
	/// <summary>
	/// Summary description for Directory
	/// </summary>
	[WebService(Namespace = "http://welmerel.com/services/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	public class Directory : Privitix.Web.Services.Soap.SoapServiceBase
	{
	    /// <summary>
	    /// One logger per class. Each web method writes an Info line with its arguments, except the
	    /// password arguments, which are replaced by the text "not logged".
	    /// </summary>
	    private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Cached directory facade, created by the first GetDirectoryService call on this instance
		/// and returned by every later call. Most user, group, device and gate methods go through
		/// it.
		/// </summary>
		private DirectoryFacade m_DirectoryBase = null;
        /// <summary>
        /// Cached command facade, created by the first GetCommandService call. Only the device
        /// command-queue methods use it.
        /// </summary>
        private CommandFacade m_CommandBase = null;

        /// <summary>
        /// Cached accumulator facade, built from the decrypted numeric session id on first use.
        /// </summary>
        private AccumulatorFacade _accumulatorFacade = null;
        /// <summary>
        /// Cached tag facade, built the same way as the accumulator facade; SaveTag is its only
        /// user.
        /// </summary>
        private TagFacade _tagFacade = null;

        /// <summary>
        /// Ends the directory session round trip only on an explicit dispose, not from a finalizer,
        /// and does so before the base class releases its own resources.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                Privitix.Directory.Session.EndSessionRoundTrip();
            }
            base.Dispose (disposing);
        }

        #region Start webmethods
		/// <summary>
		/// Authenticates the caller and returns the new session's id in encrypted form under the
		/// element "sessionId". Clients pass that string as strSessionID to every other method. A
		/// failed login comes back as an error document, not a SOAP fault.
		/// </summary>
		[WebMethod]
		public XmlDocument Login( string strUsername, string strPassword, int iApplicationID )
		{
			using (new Profile("Login"))
			{
				// The password is deliberately kept out of the log line.
				m_nlog.Info("SOAP.Login(strUsername: {0}, strPassword: not logged, iApplicationID: {1})", strUsername, iApplicationID);
				XmlResponse oResponse = null;
				
				try
				{
					Session oSession = null;
					
					// Only a positive application id authenticates against a specific application
					// and records a login activity. Zero or a negative id authenticates without an
					// application, and no activity is registered.
					if( iApplicationID > 0 )
					{
                        Session tmp = new AuthenticationManager().Authenticate( strUsername, strPassword, Context.Request.UserHostAddress, iApplicationID );
                        // Runs only after Authenticate has returned a session. If Register throws,
                        // the catch below sends back an error document even though authentication
                        // itself succeeded.
                        new ActivityManager().Register( InterfaceType.Soap, ActivityOptions.Login, tmp );

						oSession = tmp;
					}
					else
					{
						oSession = new AuthenticationManager().Authenticate( strUsername, strPassword, Context.Request.UserHostAddress );
					}

					// The raw numeric id never leaves the service. GetAccumulatorService and
					// GetTagService reverse this step with DecryptID, while the directory and
					// command facades receive the encrypted string as is.
					string strSessionID = DAOBase.EncryptID( oSession.ID );
					oResponse = XmlResponse.Create( strSessionID, "sessionId" );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				// Both the try and catch branches assign oResponse, so it is set by the time this
				// line runs.
				return oResponse.ResponseXml;
			}
		}

		/// <summary>
		/// Unlike its neighbours, this method writes no Info log line. The license status is
		/// wrapped in a SerializationWrapper so it is serialized under an element named "result".
		/// </summary>
		[WebMethod]
		public XmlDocument GetLicenseStatus( string strSessionID )
		{
			using (new Profile("GetLicenseStatus"))
			{
				XmlResponse oResponse = null;

				try
				{
					oResponse = XmlResponse.Create( new SerializationWrapper( GetDirectoryService( strSessionID ).GetLicenseStaus(), "result" ) );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
		}
        
		/// <summary>
		/// Passes the time range and the start and stop indexes through unchanged. The dates are
		/// not converted to UTC, unlike dtSince in GetUpdatedUsersInGroup.
		/// </summary>
		[WebMethod]
		public XmlDocument GetGateMessagesByTrackInfoId(string strSessionID, int iApplicationID, int iTrackInfoID, DateTime dtStart, DateTime dtEnd, int iStartIndex, int iStopIndex, bool bFilterNoneValid, string[] arrFields)
		{
			using (new Profile("GetGateMessagesByTrackInfoId"))
			{
				m_nlog.Info("SOAP.GetGateMessagesByTrackInfoId(strSessionID: {0}, iApplicationID: {1}, iTrackInfoID, {2}, dtStart: {3}, dtEnd: {4}, iStartIndex: {5}, iStopIndex: {6}, bFilterNoneValid: {7}, arrFields: {8})", strSessionID, iApplicationID, iTrackInfoID, dtStart, dtEnd, iStartIndex, iStopIndex, bFilterNoneValid, arrFields);
				XmlResponse oResponse = null;

				try
				{
					// arrFields is handed to the facade as received, including null.
					oResponse = XmlResponse.Create( GetDirectoryService(strSessionID).GetGateMessagesByTrackInfoId( iApplicationID, iTrackInfoID, dtStart, dtEnd, iStartIndex, iStopIndex, bFilterNoneValid, arrFields ) );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
		}

		/// <summary>
		/// Returns the latest gate records for one user. bFilterNotUsed goes to the facade
		/// unchanged.
		/// </summary>
		[WebMethod]
        public XmlDocument GetLatestGateRecords( string strSessionID, int iApplicationID, int iUserID, bool bFilterNotUsed)
        {
			using (new Profile("GetLatestGateRecords"))
			{
				m_nlog.Info("SOAP.GetLatestGateRecords(strSessionID: {0}, iApplicationID: {1}, iUserID: {2}, bFilterNotUsed: {3})", strSessionID, iApplicationID, iUserID, bFilterNotUsed);
				XmlResponse oResponse = null;

				try
				{
					oResponse = XmlResponse.Create( GetDirectoryService(strSessionID).GetLatestGateRecords( iApplicationID, iUserID, bFilterNotUsed ) );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
        }

		/// <summary>
		/// Returns the users in a named group that changed since dtSince, within the given index
		/// window and view.
		/// </summary>
		[WebMethod]
		public XmlDocument GetUpdatedUsersInGroup( string strSessionID, int iApplicationID, string strGroupName, int iStartIndex, int iStopIndex, int iViewID, DateTime dtSince )
        {
			using (new Profile("GetUpdatedUsersInGroup"))
			{
				m_nlog.Info("SOAP.GetUpdatedUsersInGroup(strSessionID: {0}, iApplicationID: {1}, strGroupName: {2}, iStartIndex: {3}, iStopIndex: {4}, iViewID: {5}, dtSince: {6})", strSessionID, iApplicationID, strGroupName, iStartIndex, iStopIndex, iViewID, dtSince);
				XmlResponse oResponse = null;

				try
				{
					// dtSince is converted to UTC here. A value with Kind Local or Unspecified is
					// shifted by the server's time zone offset, and a value already marked Utc
					// passes through unchanged.
					oResponse = XmlResponse.Create( GetDirectoryService( strSessionID ).GetUpdatedUsersInGroup( iApplicationID, strGroupName, iStartIndex, iStopIndex, iViewID, dtSince.ToUniversalTime() ) );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
        }

		/// <summary>
		/// Returns the users in a named group, shaped by the given view id.
		/// </summary>
		[WebMethod]
		public XmlDocument GetUsersInGroup( string strSessionID, int iApplicationID, string strGroupName, int iViewID )
		{
			using (new Profile("GetUsersInGroup"))
			{
				m_nlog.Info("SOAP.GetUsersInGroup(strSessionID: {0}, iApplicationID: {1}, strGroupName: {2}, iViewID: {3})", strSessionID, iApplicationID, strGroupName, iViewID);
				XmlResponse oResponse;

				try
				{
					oResponse = XmlResponse.Create( GetDirectoryService( strSessionID ).GetUsersInGroup( iApplicationID, strGroupName, iViewID ) );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
		}

		/// <summary>
		/// The log line below uses the label "GetUsersInTag", not the method name, so search the
		/// log for that label.
		/// </summary>
		[WebMethod]
		public XmlDocument GetUsersInUserTag( string strSessionID, int iApplicationID, string strTagName )
		{
			using (new Profile("GetUsersInUserTag"))
			{
				m_nlog.Info("SOAP.GetUsersInTag(strSessionID: {0}, iApplicationID: {1}, strTagName: {2})", strSessionID, iApplicationID, strTagName);
				XmlResponse oResponse;

				try
				{
					// The tag is looked up by name through the directory facade, not through the
					// tag facade that SaveTag uses.
					oResponse = XmlResponse.Create(GetDirectoryService(strSessionID).GetUsersInUserTag(iApplicationID, strTagName));
				}
				catch (Exception oException)
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create(oException);
				}

				return oResponse.ResponseXml;
			}
		}

		/// <summary>
		/// Adapts a single template id to the facade's multi-template query by wrapping it in a
		/// one-element array, e.g. 7 becomes new[] {7}.
		/// </summary>
		[WebMethod]
		public XmlDocument GetUsersInUserTemplate( string strSessionID, int iApplicationID, int iUserTemplateID )
		{
			using (new Profile("GetUsersInUserTemplate"))
			{
				m_nlog.Info("SOAP.GetUsersInUserTemplate(strSessionID: {0}, iApplicationID: {1}, iUserTemplateID: {2})", strSessionID, iApplicationID, iUserTemplateID);
				XmlResponse oResponse;

				try
				{
					oResponse = XmlResponse.Create( GetDirectoryService( strSessionID ).GetUsersInUserTypes(iApplicationID, new[] {iUserTemplateID}) );
                }
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
		}

		/// <summary>
		/// Returns the applications for the session. iApplicationID is passed through to the
		/// facade.
		/// </summary>
		[WebMethod]
		public XmlDocument GetCurrentApplications( string strSessionID, int iApplicationID)
		{
			using (new Profile("GetCurrentApplications"))
			{
				m_nlog.Info("SOAP.GetCurrentApplications(strSessionID: {0}, iApplicationID: {1})", strSessionID, iApplicationID);
				XmlResponse oResponse;

				try
				{
					oResponse = XmlResponse.Create( GetDirectoryService( strSessionID ).GetCurrentApplications( iApplicationID ) );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
        }

		/// <summary>
		/// On success the reply holds the value "OK" under an element named "result". The log line
		/// uses the label "ChangeUserMarkerColor".
		/// </summary>
		[WebMethod]
		public XmlDocument SetUserMarkerColor( string strSessionID, int iApplicationID, int iUserID, string strMarkerColor)
        {
			using (new Profile("SetUserMarkerColor"))
			{
				m_nlog.Info("SOAP.ChangeUserMarkerColor(strSessionID: {0}, iApplicationID: {1}, iUserID: {2}, strMarkerColor: {3})", strSessionID, iApplicationID, iUserID, strMarkerColor);
				XmlResponse oResponse;

				try
				{
					// The colour string is forwarded unvalidated; any rejection surfaces as an
					// exception that the catch turns into an error document.
					GetDirectoryService( strSessionID ).SetUserMarkerColor( iApplicationID, iUserID, strMarkerColor );
					oResponse = XmlResponse.Create( "OK", "result" );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
        }

		/// <summary>
		/// Follows the same pattern as SetUserMarkerColor: the value is forwarded as is and success
		/// returns "OK" under "result".
		/// </summary>
		[WebMethod]
		public XmlDocument SetUserExpectedFuelConsumption( string strSessionID, int iApplicationID, int iUserID, double dExpectedFuelConsumption)
        {
			using (new Profile("SetUserExpectedFuelConsumption"))
			{
				m_nlog.Info("SOAP.SetUserExpectedFuelConsumption(strSessionID: {0}, iApplicationID: {1}, iUserID: {2}, dExpectedFuelConsumption: {3})", strSessionID, iApplicationID, iUserID, dExpectedFuelConsumption);
				XmlResponse oResponse;

				try
				{
					GetDirectoryService(strSessionID).SetUserExpectedFuelConsumption(iApplicationID, iUserID, dExpectedFuelConsumption);
					oResponse = XmlResponse.Create("OK", "result");
				}
				catch (Exception oException)
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create(oException);
				}

				return oResponse.ResponseXml;
			}
        }

		/// <summary>
		/// On success the reply uses "OK" as both the value and the element name, unlike the
		/// "result" element used by the setter methods above.
		/// </summary>
		[WebMethod]
		public XmlDocument RemoveUser( string strSessionID, int iApplicationID, int iUserID )
		{
			using (new Profile("RemoveUser"))
			{
				m_nlog.Info("SOAP.RemoveUser(strSessionID: {0}, iApplicationID: {1}, iUserID: {2})", strSessionID, iApplicationID, iUserID);
				XmlResponse oResponse;

				try
				{
					GetDirectoryService( strSessionID ).RemoveUser( iApplicationID, iUserID);
					oResponse = XmlResponse.Create( "OK", "OK" );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
		}

		/// <summary>
		/// The new password is left out of the log line, which uses the label "ChangeUserPassword".
		/// Success returns "OK" under an element also named "OK".
		/// </summary>
		[WebMethod]
		public XmlDocument SetUserPassword(string strSessionID, int iApplicationID, int iUserID, string strNewPassword)
		{
			using (new Profile("SetUserPassword"))
			{
				m_nlog.Info("SOAP.ChangeUserPassword(strSessionID: {0}, iApplicationID: {1}, iUserID: {2}, strNewPassword: not logged)", strSessionID, iApplicationID, iUserID);
				XmlResponse oResponse;

				try
				{
					GetDirectoryService(strSessionID).SetPassword(iApplicationID, iUserID, strNewPassword);
					oResponse = XmlResponse.Create("OK", "OK");
				}
				catch (Exception oException)
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create(oException);
				}

				return oResponse.ResponseXml;
			}
		}

        /// <summary>
        /// Lists the views of the application. Their ids are what the user listing methods accept
        /// as iViewID.
        /// </summary>
        [WebMethod]
        public XmlDocument GetViews(string strSessionID, int iApplicationID)
        {
			using (new Profile("GetViews"))
			{
				m_nlog.Info("SOAP.GetViews(strSessionID: {0}, iApplicationID: {1})", strSessionID, iApplicationID);
				XmlResponse oResponse;

				try
				{
					oResponse = XmlResponse.Create( GetDirectoryService( strSessionID ).GetViews(iApplicationID) );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
        }

		/// <summary>
		/// Lists the tags of the application through the directory facade.
		/// </summary>
		[WebMethod]
		public XmlDocument GetTagsInApplication(string strSessionID, int iApplicationID)
		{
			using (new Profile("GetTagsInApplication"))
			{ 
				m_nlog.Info("SOAP.GetTagsInApplication(strSessionID: {0}, iApplicationID: {1})", strSessionID, iApplicationID);
				XmlResponse oResponse;

				try
				{
					oResponse = XmlResponse.Create( GetDirectoryService( strSessionID ).GetTagsInApplication(iApplicationID) );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
		}

		/// <summary>
		/// Creates or updates a tag through the tag facade. That facade is built from the decrypted
		/// numeric session id rather than the encrypted string. The id returned by SaveTag is sent
		/// back under the element "iTagID".
		/// </summary>
		[WebMethod]
		public XmlDocument SaveTag(string strSessionID, int iApplicationID, int iTagID, string strName, string strDescription, int[] arrUserIDs)
		{
			using (new Profile("SaveTag"))
			{
				// Only the session and application ids are logged; the tag name, description and
				// user ids are not.
				m_nlog.Info("SOAP.SaveTag(strSessionID: {0}, iApplicationID: {1})", strSessionID, iApplicationID);
				XmlResponse oResponse;

				try
				{
					TagFacade oTagService = GetTagService( strSessionID );
					int iApplicationIDX = iApplicationID;
					// The bag carries the caller's values unchanged, including a null arrUserIDs.
					TagBag oTagBag = new TagBag();
					oTagBag.ID = iTagID;
					oTagBag.Name = strName;
					oTagBag.Description = strDescription;
					oTagBag.UserIDs = arrUserIDs;

					int iUserTagID = oTagService.SaveTag( iApplicationIDX, oTagBag);
					oResponse = XmlResponse.Create(iUserTagID, "iTagID");
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
		}

		/// <summary>
		/// Lists the devices owned by one user through the directory facade.
		/// </summary>
		[WebMethod]
		public XmlDocument GetDevicesByUser(string strSessionID, int iApplicationID, int iUserID)
		{
			using (new Profile("GetDevicesByUser"))
			{
				m_nlog.Info("SOAP.GetDevicesByUser(strSessionID: {0}, iApplicationID: {1}, iUserID: {2})", strSessionID, iApplicationID, iUserID);
				XmlResponse oResponse;
				try
				{
					oResponse = XmlResponse.Create( GetDirectoryService( strSessionID ).GetDevicesByUser(iApplicationID, iUserID) );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
		}

		/// <summary>
		/// Reads a device's command-queue status through the command facade and serializes it under
		/// the element "cmdQueueStatus". The third argument is always true here.
		/// </summary>
		[WebMethod]
		public XmlDocument GetDeviceCommandStatus(string strSessionID, int iApplicationID, int iDeviceID)
		{
			using (new Profile("GetDeviceCommandStatus"))
			{
				m_nlog.Info("SOAP.GetDeviceCommandStatus(strSessionID: {0}, iApplicationID: {1}, iDeviceID: {2})", strSessionID, iApplicationID, iDeviceID);
				XmlResponse oResponse;
				try
				{
					oResponse = XmlResponse.Create(new SerializationWrapper(GetCommandService(strSessionID).GetDeviceCommandStatus(iApplicationID, iDeviceID, true), "cmdQueueStatus"));
				}
				catch (Exception oException)
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create(oException);
				}

				return oResponse.ResponseXml;
			}
		}

        /// <summary>
        /// Clears a device's command queue through the command facade, always passing true as the
        /// third argument. Success returns "OK" under an element named "OK".
        /// </summary>
        [WebMethod]
        public XmlDocument ResetCommandQueue(string strSessionID, int iApplicationID, int iDeviceID)
        {
			using (new Profile("ResetCommandQueue"))
			{
				m_nlog.Info("SOAP.ResetCommandQueue(strSessionID: {0}, iApplicationID: {1}, iDeviceID: {2})", strSessionID, iApplicationID, iDeviceID);
				XmlResponse oResponse;
				
				try
				{
					GetCommandService( strSessionID ).ResetCommandQueue( iApplicationID, iDeviceID, true);
					oResponse = XmlResponse.Create( "OK", "OK" );
				}
				catch( Exception oException )
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create( oException );
				}

				return oResponse.ResponseXml;
			}
        }


		/// <summary>
		/// Returns a typed list instead of an XmlDocument, so an exception is logged and rethrown
		/// and reaches the client as a SOAP fault. AddDevice applies the same filter and points
		/// clients to this method in its error message, so keep the two filters identical.
		/// </summary>
		[WebMethod]
		public List<SoapDeviceDefinition> GetManageableDeviceDefinitions(string strSessionID, int iApplicationID)
		{
			using (new Profile("GetManageableDeviceDefinitions"))
			{
				m_nlog.Info("SOAP.GetManageableDeviceDefinitions(strSessionID: {0}, iApplicationID: {1})", strSessionID, iApplicationID);

			    try
			    {
			        List<DeviceDefinition> lstDDefs = new List<DeviceDefinition>(GetDirectoryService(strSessionID).GetDeviceDefinitions(iApplicationID));
			        // Keeps only definitions with SupportDeviceMapper set and a non-null
			        // RequireGuiInput. For example, a definition with SupportDeviceMapper true but
			        // RequireGuiInput null is dropped.
			        lstDDefs.RemoveAll(dd => !dd.SupportDeviceMapper || dd.RequireGuiInput == null);

			        List<SoapDeviceDefinition> lstOut = new List<SoapDeviceDefinition>();
			        foreach (DeviceDefinition def in lstDDefs)
			        {
			            var item = new SoapDeviceDefinition();
			            item.ID = def.ID;
			            item.Name = def.Name;
			            item.Description = def.Description;
			            // The output takes the wrapper properties for namespace and protocol id,
			            // not any other form the definition may expose.
			            item.NamespaceName = def.NamespaceNameWrapper;
			            item.ProtocolID = def.ProtocolIDWrapper;
			            item.DeviceIdentifierLabel = def.DeviceIdentifierLabel;

			            lstOut.Add(item);
			        }
			        return lstOut;
			    }
			    catch (Exception oException)
			    {
			        m_nlog.ErrorException(oException.GetType().FullName, oException);
			        m_nlog.Error(oException.Message);
			        throw;
			    }
			}
		}

		/// <summary>
		/// Converts each template bag into its SOAP shape and rethrows any exception as a SOAP
		/// fault after logging it.
		/// </summary>
		[WebMethod]
		public List<SoapUserTemplate> GetUserTemplates( string strSessionID, int iApplicationID )
		{
			using (new Profile("GetUserTemplates"))
			{
				m_nlog.Info("SOAP.GetUserTemplates(strSessionID: {0}, iApplicationID: {1})", strSessionID, iApplicationID);

				try
				{
					List<UserTemplateBag> lstDDefs = new List<UserTemplateBag>(GetDirectoryService(strSessionID).GetUserTemplates(iApplicationID));

					List<SoapUserTemplate> lstOut = new List<SoapUserTemplate>();
					foreach (UserTemplateBag bag in lstDDefs)
					{
						SoapUserTemplate item = new SoapUserTemplate();
						item.ID = bag.ID;
						item.Name = bag.Name;
						// When a bag has no Items, the SOAP item's Items is never assigned by this
						// method.
						if (bag.Items != null)
						{
							item.Items = new List<SoapUserTemplateItem>();
							// The dictionary's keys become FieldID values, so the output lists
							// items in the dictionary's enumeration order.
							foreach (string fieldId in bag.Items.Keys)
							{
								UserTemplateItemBag itemBag = bag.Items[fieldId];

								SoapUserTemplateItem tmp = new SoapUserTemplateItem();
								tmp.FieldID = fieldId;
								tmp.Required = itemBag.Required;
								tmp.Visible = itemBag.Visible;

								item.Items.Add(tmp);
							}
						}
						
						lstOut.Add(item);
					}
					return lstOut;
				}
				catch (Exception oException)
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					throw;
				}
			}
		}

		/// <summary>
		/// Creates a user from a template and returns the new user id as a plain int. A failure is
		/// logged and rethrown, so the client sees a SOAP fault rather than an error document.
		/// </summary>
		[WebMethod]
		public int AddUserWithUserTemplate(string strSessionID, int iApplicationID, int iUserTemplateID,
			string strUsername, string strName, string strPassword, string strDescription)
		{
			using (new Profile("AddUserWithUserTemplate"))
			{
				// The password is replaced by "not logged"; the username, name and description are
				// logged.
				m_nlog.Info("SOAP.AddUserWithUserTemplate(strSessionID: {0}, iApplicationID: {1}, iUserTemplateID: {2}, strUsername: {3}, strName: {4}, strPassword: not logged, strDescription: {5})",
					strSessionID, iApplicationID, iUserTemplateID, strUsername, strName, strDescription);

				try
				{
					int iUserID = GetDirectoryService(strSessionID).AddUserWithUserTemplate(iApplicationID, iUserTemplateID, strUsername, strName, strPassword, strDescription);
					return iUserID;
				}
				catch (Exception oException)
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					throw;
				}
			}
		}

		/// <summary>
		/// This method can only handle devices which are manageable in the directory.
		/// </summary>
		[WebMethod]
		public XmlDocument AddDevice(string strSessionID, int iApplicationID, int iOwnerID,
			string strDeviceName, string strIMEI, string strMSISDN, string strEmail, string strIP, string strPort, string strAPN,
			string strGPRSUsername, string strGPRSPassword, int iDeviceDefinitionID, int iMobileNetworkID, string strDevicePassword,
			List<OneWireBag> lstOneWireVariables)
		{
			// Validates that the device definition is manageable, works out which message mapper
			// template to use, then adds the device through the directory facade. The new device
			// result is returned under the element "result", and any failure becomes an error
			// document.
			using (new Profile("AddDevice"))
			{
				m_nlog.Info("SOAP.AddDevice(strSessionID: {0}, iApplicationID: {1}, iOwnerID: {2}, strDeviceName {3}, strIMEI: {4}, strMSISDN: {5} ...)",
					strSessionID, iApplicationID, iOwnerID, strDeviceName, strIMEI, strMSISDN);

				XmlResponse oResponse;
				try
				{
				    // Uses the same filter as GetManageableDeviceDefinitions, so a definition id
				    // the client got from that method passes this check.
				    List<DeviceDefinition> lstDDefs = new List<DeviceDefinition>(GetDirectoryService(strSessionID).GetDeviceDefinitions(iApplicationID));
				    lstDDefs.RemoveAll(ddef => !ddef.SupportDeviceMapper || ddef.RequireGuiInput == null);

                    // Throws before any other lookup or write happens. The catch below turns the
                    // ArgumentException into an error document carrying its message.
                    if (!lstDDefs.Exists(ddef => ddef.ID == iDeviceDefinitionID))
				    {
				        throw new ArgumentException("The provided device definition is not manageable in the application. Please use web method GetManageableDeviceDefinitions to get manageable device definitions.");
				    }

					// The device definition contains information about protocol and namespace
					DeviceDefinitionReader oDeviceDefinitionReader = new DeviceDefinitionReader();
					// Reads the definition again by id through a separate reader, not from the
					// filtered list. A null result stops the call with NotFoundException.
					DeviceDefinition oDeviceDefinition = oDeviceDefinitionReader.GetByID(iDeviceDefinitionID);
					if (oDeviceDefinition == null)
						throw new NotFoundException(string.Format("Device type with ID {0} not found", iDeviceDefinitionID));
					// Starts with the definition's own mapper template id as the default.
					int iDeviceMessageMapperTemplateID = oDeviceDefinition.DeviceMessageMapperTemplateID;

				    // Find which device message mapper that the application had for the definition.
                    // Use the static one as defult if no definition is found.
					VehicleTrackerApplication oApplication = new VehicleTrackerApplication();
					// Loads the application so its own mappers can override the default.
					oApplication.LoadByID( iApplicationID );
				    foreach (WelmeRel.Online.Message.DeviceDefinitionMapper def in oApplication.FieldDictionaries)
				    {
				        if (def.DeviceDefinitionId == iDeviceDefinitionID)
				        {
				            // The first mapper bound to this definition wins, and its own ID
				            // replaces the default. If none matches, the definition's template id
				            // is kept.
				            iDeviceMessageMapperTemplateID = def.ID;
				            break;
				        }
				    }


				    // The protocol id comes from the definition read above, not from any client
				    // argument.
				    oResponse = XmlResponse.Create( GetDirectoryService( strSessionID ).AddDevice( iApplicationID,
									iOwnerID, strDeviceName, strIMEI, strMSISDN, strEmail, strIP,
									strPort, strAPN, strGPRSUsername,
									strGPRSPassword, oDeviceDefinition.ProtocolIDWrapper,
									iDeviceMessageMapperTemplateID, iDeviceDefinitionID,
									iMobileNetworkID, strDevicePassword, lstOneWireVariables ), "result");
				}
				catch (Exception oException)
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create(oException);
				}

				return oResponse.ResponseXml;
			}
		}


		/// <summary>
		/// Changes both the username and the display name. Only the username is written to the log
		/// line.
		/// </summary>
		[WebMethod]
		public XmlDocument ChangeUsername(string strSessionID, int iApplicationID, int iUserID, string strUsername, string strName)
		{
			using (new Profile("ChangeUsername"))
			{
				m_nlog.Info("SOAP.ChangeUsername(strSessionID: {0}, iApplicationID: {1}, iUserID: {2}, strUsername {3})",
					strSessionID, iApplicationID, iUserID, strUsername);

				XmlResponse oResponse;
				try
				{
					GetDirectoryService(strSessionID).ChangeUsername(iApplicationID, iUserID, strUsername, strName);
					oResponse = XmlResponse.Create("OK", "OK");
				}
				catch (Exception oException)
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create(oException);
				}

				return oResponse.ResponseXml;
			}
		}

		/// <summary>
		/// Replaces the user's description. The description text itself is not logged.
		/// </summary>
		[WebMethod]
		public XmlDocument ChangeUserDescription(string strSessionID, int iApplicationID, int iUserID, string strDescription)
		{
			using (new Profile("ChangeUserDescription"))
			{
				m_nlog.Info("SOAP.ChangeUserDescription(strSessionID: {0}, iApplicationID: {1}, iUserID: {2})",
					strSessionID, iApplicationID, iUserID);

				XmlResponse oResponse;
				try
				{
					GetDirectoryService(strSessionID).ChangeUserDescription(iApplicationID, iUserID, strDescription);
					oResponse = XmlResponse.Create("OK", "OK");
				}
				catch (Exception oException)
				{
					m_nlog.ErrorException(oException.GetType().FullName, oException);
					m_nlog.Error(oException.Message);
					oResponse = XmlResponse.Create(oException);
				}

				return oResponse.ResponseXml;
			}
		}
		#endregion

		#region Accumulator web methods
        /// <summary>
        /// Get the specified accumulator
        /// </summary>
        /// <param name="strSessionID">Session id for application and user</param>
        /// <param name="iApplicationID">Tenant id</param>
        /// <param name="iUserID">Owner id of accumulator</param>
        /// <param name="strName">Accumulator name</param>
        /// <returns>Accumulator including data</returns>
        [WebMethod]
        public SoapAccumulator GetAccumulator(string strSessionID, int iApplicationID, int iUserID, string strName)
        {
            // There is no logging or try/catch here, so a facade exception propagates as a SOAP
            // fault. The facade's accumulator is wrapped in a SoapAccumulator for serialization.
            using (new Profile("GetAccumulator"))
            {
                WelmeRel.Online.Accumulator.Accumulator accumulator = GetAccumulatorService(strSessionID).GetAccumulator(iApplicationID, iUserID, strName);

                return new SoapAccumulator(accumulator);
            }
        }

        /// <summary>
        /// Get accumulators for a certain user
        /// </summary>
        /// <param name="strSessionID">Session id for application and user</param>
        /// <param name="iApplicationID">Tenant id</param>
        /// <param name="iUserID">Owner id of accumulators</param>
        /// <returns>A list with all accumulators for that user</returns>
        [WebMethod]
        public XmlDocument GetAccumulators(string strSessionID, int iApplicationID, int iUserID)
        {
            using (new Profile("GetAccumulators"))
            {
                m_nlog.Info("SOAP.GetAccumulators(strSessionID: {0}, iApplicationID: {1}, iUserID: {2})", strSessionID, iApplicationID, iUserID);
                XmlResponse oResponse;

                try
                {
                    // Unlike the neighbouring accumulator methods, this one returns an XmlResponse
                    // and reports failures as an error document.
                    oResponse = XmlResponse.Create(GetAccumulatorService(strSessionID).GetAccumulators(iApplicationID, iUserID));
                }
                catch (Exception oException)
                {
                    m_nlog.ErrorException(oException.GetType().FullName, oException);
                    m_nlog.Error(oException.Message);
                    oResponse = XmlResponse.Create(oException);
                }

                return oResponse.ResponseXml;
            }
        }

        /// <summary>
        /// Get accumulator value for a certain accumulator at a certain time
        /// </summary>
        /// <param name="strSessionID">Session id for application and user</param>
        /// <param name="iApplicationID">Tenant id</param>
        /// <param name="iAccumulatorID">Accumulator id</param>
        /// <param name="dtTime">Time of data</param>
        [WebMethod]
        public SoapAccumulatorData GetAccumulatorValue(string strSessionID, int iApplicationID, int iAccumulatorID, DateTime dtTime)
        {
            using (new Profile("GetAccumulatorValue"))
            {
                // dtTime is converted to UTC before the lookup, which shifts Local or Unspecified
                // values by the server's offset. SetAccumulatorValue, by contrast, passes its time
                // through unconverted.
                WelmeRel.Online.Accumulator.AccumulatorData data = GetAccumulatorService(strSessionID).GetAccumulatorValue(iApplicationID, iAccumulatorID, dtTime.ToUniversalTime());

                return new SoapAccumulatorData(data);
            }
        }

        /// <summary>
        /// Get latest accumulator value for a certain accumulator
        /// </summary>
        /// <param name="strSessionID">Session id for application and user</param>
        /// <param name="iApplicationID">Tenant id</param>
        /// <param name="iAccumulatorID">Accumulator id</param>
        [WebMethod]
        public SoapAccumulatorData GetLatestAccumulatorValue(string strSessionID, int iApplicationID, int iAccumulatorID)
        {
            using (new Profile("GetLatestAccumulatorValue"))
            {
                // No time argument is involved; the facade picks the latest value. An exception
                // propagates as a SOAP fault.
                WelmeRel.Online.Accumulator.AccumulatorData data = GetAccumulatorService(strSessionID).GetLatestAccumulatorValue(iApplicationID, iAccumulatorID);

                return new SoapAccumulatorData(data);
            }
        }

        /// <summary>
        /// Set accumulator value and time
        /// </summary>
        /// <param name="strSessionID">Session id for application and user</param>
        /// <param name="iApplicationID">Tenant id</param>
        /// <param name="iAccumulatorID">Accumulator id</param>
        /// <param name="dblValue">Accumulator value</param>
        /// <param name="dtTimeOfValue">Time of data</param>
        [WebMethod]
        public void SetAccumulatorValue(string strSessionID, int iApplicationID, int iAccumulatorID, double dblValue, DateTime dtTimeOfValue)
        {
            using (new Profile("SetAccumulatorValue"))
            {
                // dtTimeOfValue reaches the facade exactly as received, with no ToUniversalTime
                // call, and the method returns nothing on success.
                GetAccumulatorService(strSessionID).SetAccumulatorValue(iApplicationID, iAccumulatorID, dblValue, dtTimeOfValue);
            }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// Convenience methods for creating accumulator service facade object
        /// </summary>
        /// <param name="strEncSessionID">Encrypted session id</param>
        /// <returns>Accumulator service facade object</returns>
        protected AccumulatorFacade GetAccumulatorService(string strEncSessionID)
        {
            // Decrypts and builds the facade only on the first call. Later calls on the same
            // instance return the cached facade and ignore their argument.
            if (_accumulatorFacade == null)
            {
                int iSessionId = Privitix.DAO.DAOBase.DecryptID(strEncSessionID);
                _accumulatorFacade = new AccumulatorFacade(iSessionId);
            }

            return _accumulatorFacade;
        }

		/// <summary>
		/// Convenience methods for creating directory service facade object
		/// </summary>
		/// <param name="strEncSessionID">Encrypted session id</param>
		/// <returns>Directory service facade object</returns>
		protected DirectoryFacade GetDirectoryService(string strEncSessionID)
		{
			// The first call fixes the facade for the instance's lifetime. It is a
			// SoapDirectoryFacade given the still-encrypted string, unlike the accumulator and tag
			// facades, which get the decrypted id.
			if (m_DirectoryBase == null)
            {
            	// Bug 1949 - Use a different facade to be able to control logging
				m_DirectoryBase = new SoapDirectoryFacade(strEncSessionID);
			}

			return m_DirectoryBase;
		}

        /// <summary>
        /// Convenience methods for creating command service facade object
        /// </summary>
        /// <param name="strEncSessionID">Encrypted session id</param>
        /// <returns>Command service facade object</returns>
        protected CommandFacade GetCommandService(string strEncSessionID)
        {
            // Follows the same caching rule as GetDirectoryService: a SoapCommandFacade is built
            // once from the first encrypted session id seen.
            if (m_CommandBase == null)
            {
                // Bug 1949 - Use a different facade to be able to control logging
                m_CommandBase = new SoapCommandFacade(strEncSessionID);
            }

            return m_CommandBase;
        }
        #endregion

		#region User tags
		/// <summary>
		/// Convenience methods for creating tag service facade object
		/// </summary>
		/// <param name="strEncSessionID">Encrypted session id</param>
		/// <returns>Tag service facade object</returns>
		protected TagFacade GetTagService(string strEncSessionID)
		{
			// Decrypts on first use only, so every later call on this instance reuses the facade
			// built from the first session id.
			if (_tagFacade == null)
			{
				int iSessionId = DAOBase.DecryptID(strEncSessionID);
				_tagFacade = new TagFacade(iSessionId);
			}

			return _tagFacade;
		}
		#endregion

        #region Nested class Profile
        /// <summary>
        /// Brackets a web method's work in a profiler section. The constructor opens the section
        /// and Dispose closes it. Because the web methods create it in a using block, the section
        /// is closed even when the body throws.
        /// </summary>
        private class Profile : IDisposable
        {
            /// <summary>
            /// The same channel name is passed to both Profile and EndProfile, so the open and
            /// close calls pair up on "Soap".
            /// </summary>
            private string _strChannel = "Soap";
            public Profile(string strLabel)
            {
                // Labels are prefixed with "Directory.", so the Login method is profiled as
                // "Directory.Login".
                ProfilerManager.Profile(_strChannel, "Directory." + strLabel);
            }

            #region IDisposable Members

            public void Dispose()
            {
                // Ends the section on the channel only; the label given at construction is not
                // passed again.
                ProfilerManager.EndProfile(_strChannel);
            }

            #endregion
        }
        #endregion
    }
}
