/*
 * Base page that brackets each request with DAO and session round trips, lazily creates the
 * application context, and registers client scripts that pass the session, privileges and locale
 * to the browser. Session exceptions raised while the context is created go to OnSessionException,
 * which asks a MasterPageBase master whether it handled them; unhandled ones are rethrown. User
 * controls get their context and language module name from OnUserControlRequestContext.
 */
namespace Privitix.Web.UI
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using NLog;
	using Privitix;
	using Privitix.Directory;
	using Privitix.Directory.Security;
	using Privitix.Web.Application;

	public class PageBase : Page, IPageBase
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		protected override void OnPreInit( EventArgs e )
		{
			// The round trip starts before base.OnPreInit, so any data access during page
			// initialisation already runs inside it.
			Privitix.DAO.DAOFactory.StartRoundTrip();
			base.OnPreInit( e );
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );
		}

		protected override void OnUnload( EventArgs e )
		{
			base.OnUnload( e );
			// Runs after base.OnUnload so controls can still reach data while unloading. The
			// session round trip is closed before the DAO round trip.
			Privitix.Directory.Session.EndSessionRoundTrip();
			Privitix.DAO.DAOFactory.EndRoundTrip( String.Empty );
		}

		protected virtual void Page_Error( object sender, EventArgs args )
		{
			// This is the place to intercept any unhandled exceptions from the web site pages
			Exception exUnhandled = Server.GetLastError();

			// Expired or missing sessions are not logged, and every other exception is logged with
			// the page. Unlike in MasterPageBase, the error is not cleared here.
			if( exUnhandled is SessionDoesNotExistException ) {
				// Ignore since it is normal
			} else if( exUnhandled is SessionExpiredException ) {
				// Ignore since it is normal
			} else {
				m_nlog.ErrorException( string.Format( "Unhandled error In {0}", Page ), exUnhandled );
			}
		}

		public virtual Boolean OnSessionException( Exception ex )
		{
			Boolean bHandled = false;

			m_nlog.WarnException( ex.GetType().FullName, ex );

			// Only a MasterPageBase master is asked. With any other master, or with none, the
			// exception counts as unhandled.
			if( Master is MasterPageBase )
				bHandled = ( Master as MasterPageBase ).OnSessionException( ex );

			return bHandled;
		}

		private ApplicationContext m_Context;

		public virtual ApplicationContext WebContext
		{
			get
			{
				try {
					if( m_Context == null ) {
						m_Context = CreateWebContext();
					}
				} catch( SessionExpiredException e ) {
					// Rethrows unless OnSessionException reports the exception as handled. When it
					// is handled, m_Context stays null and null is returned.
					if( !OnSessionException( e ) )
						throw e;
				} catch( SessionDoesNotExistException e ) {
					if( !OnSessionException( e ) )
						throw e;
				}
				return m_Context;
			}
		}

		/// <summary>
		/// Override this to supply a different context. WebContext calls it only while no context
		/// is cached.
		/// </summary>
		protected virtual WebApplicationContext CreateWebContext()
		{
			return WebApplicationContext.Create();
		}

		public virtual void OnUserControlRequestContext( UserControlBase ctrl, out ApplicationContext context, out String strLanguageModuleName )
		{
			context = WebContext;
			// Every user control on this page gets the same cached context and this fixed language
			// module name.
			strLanguageModuleName = "GenericComponents";
		}

		/// <summary>
		/// Builds the protocol, server name and port of the current request, without a trailing slash.
		/// </summary>
		/// <returns>Sites root path.</returns>
		public static String GetSiteRoot()
		{
			String strPort = HttpContext.Current.Request.ServerVariables[ "SERVER_PORT" ];
			if( strPort == null || strPort == "80" || strPort == "443" )
				strPort = "";
			else
				strPort = ":" + strPort;

			String strProtocol = HttpContext.Current.Request.ServerVariables[ "SERVER_PORT_SECURE" ];
			if( strProtocol == null || strProtocol == "0" )
				strProtocol = "http://";
			else
				strProtocol = "https://";

			String strSiteRoot = strProtocol + HttpContext.Current.Request.ServerVariables[ "SERVER_NAME" ] + strPort;

			if( strSiteRoot.EndsWith( "/" ) )
				strSiteRoot = strSiteRoot.Substring( 0, strSiteRoot.Length - 1 );

			return strSiteRoot;
		}

		public virtual void AddClientContextScript()
		{
			// Checking the "CORE" include key means the whole registration runs only once per
			// page, even if the method is called again.
			if( !Page.ClientScript.IsClientScriptIncludeRegistered( "CORE" ) ) {

				bool uncompressedScript = Convert.ToBoolean( SettingsManager.GetSiteSettings().GetValue( SettingsKeys.SCRIPT_COMPRESSION, null, typeof( Boolean ), true ) );

				string scriptBasePath = System.Web.VirtualPathUtility.ToAbsolute( "~/" );
				string serviceBasePath = scriptBasePath + "Services";
				string commonScriptsBasePath = scriptBasePath + "CommonScripts";

				Page.ClientScript.RegisterClientScriptInclude( "CORE", String.Format( "{0}/core.ashx?debug=" + ( uncompressedScript ? "false" : "true" ) + "&deps=true&v={1}", serviceBasePath, "4.0.0.5211" ) );

				// From here on the method reads the session user and the application from
				// WebContext.
				int iUserID = WebContext.Session.User.ID;
				string strUsername = WebContext.Session.User.Username;
				// The user's name and password hash go through CryptoHelper and are then
				// URL-encoded before being placed in a quoted script string.
				string strPtHash = System.Web.HttpContext.Current.Server.UrlEncode( CryptoHelper.EncryptUsernamePassword( WebContext.Session.User.Username, WebContext.Session.User.Credentials.PasswordHash ) );
				// The username goes through JavaScriptStringEncode before it is placed between
				// quotes. The numeric IDs are inserted without quoting.
				string context =
					"Context.Session.ApplicationId = " + WebContext.Application.ID + ";\r\n" +
					"Context.Session.UserId = " + iUserID + ";\r\n" +
					"Context.Session.Hash = \"" + strPtHash + "\";\r\n" +
					"Context.Session.UserName = \"" + HttpUtility.JavaScriptStringEncode( strUsername ) + "\";\r\n" +
					"Context.Server.ApplicationBasePath = \"" + GetSiteRoot() + scriptBasePath + "\";\r\n\n";

				Page.ClientScript.RegisterClientScriptBlock( this.GetType(), "context", context, true );

				StringBuilder privileges = new StringBuilder();
				IDictionary<String, Privilege> dict = new Dictionary<String, Privilege>();
				// Keys privileges by name to form the JSON object. Dictionary.Add throws
				// ArgumentException if two privileges share a name.
				foreach( Privilege p in WebContext.Session.GetApplicationPrivileges() )
					dict.Add( p.Name, p );


				privileges.Append( "Context.Privileges = " );
				using( TextWriter jtr = new StringWriter( privileges ) ) {
					using( Jayrock.Json.JsonWriter jsonWriter = new Jayrock.Json.JsonTextWriter( jtr ) ) {
						// Produces "Context.Privileges = " followed by the JSON. The closing
						// semicolon is added when the blocks are joined below.
						Privitix.Serialization.Json.Serialize( new Privitix.Serialization.SerializationWrapper( dict, "app" ), jsonWriter );
					}
				}

				StringBuilder wrapperBuilder = new StringBuilder();
				wrapperBuilder.Append( "Context.Locale = " );
				using( TextWriter jtr = new StringWriter( wrapperBuilder ) ) {
					using( Jayrock.Json.JsonWriter jw = new Jayrock.Json.JsonTextWriter( jtr ) ) {
						Privitix.Serialization.Json.Serialize( new Privitix.Serialization.SerializationWrapper( WebContext.Locale.TimeZone, "_tzData" ), jw );
					}
				}
				wrapperBuilder.AppendLine( ";" );

				wrapperBuilder.AppendLine( string.Format( "Context.Locale.Language = \"{0}\";", WebContext.Locale.Lang.DisplayName.ToLowerInvariant() ) );
				// The invariant culture is sent as en-US, and the same fallback picks the culture
				// script file below.
				wrapperBuilder.AppendLine( string.Format( "Context.Locale.Culture = \"{0}\";", WebContext.Locale.CultureInfo == System.Globalization.CultureInfo.InvariantCulture ? "en-US" : WebContext.Locale.CultureInfo.IetfLanguageTag ) );

				string toScript = privileges + ";\n\n" + wrapperBuilder + "\n";

				Page.ClientScript.RegisterClientScriptBlock( this.GetType(), "Privileges", toScript, true );

				// Load globalization scripts

				Page.ClientScript.RegisterClientScriptBlock( this.GetType(), "globalization", "goog.require('Globalization');\n", true );
				System.Globalization.CultureInfo c = ( WebContext.Locale.CultureInfo == System.Globalization.CultureInfo.InvariantCulture ? System.Globalization.CultureInfo.GetCultureInfoByIetfLanguageTag( "en-US" ) : WebContext.Locale.CultureInfo );

				string sCulture = c.IetfLanguageTag;
				Page.ClientScript.RegisterClientScriptInclude( "globalization_culture", string.Format( "{0}/globalization/globinfo/Globalization.{1}{2}.js?v={3}", commonScriptsBasePath, sCulture, uncompressedScript ? ".min" : "", "4.0.0.5211" ) );
				// On the client, the culture falls back to the 'default' entry when the loaded
				// file registered no culture under this tag.
				Page.ClientScript.RegisterClientScriptBlock( this.GetType(), "globalization_default_culture", "glob.culture = glob.cultures['" + sCulture + "'] || glob.cultures['default'];\n", true );
			}
		}

	}
}
