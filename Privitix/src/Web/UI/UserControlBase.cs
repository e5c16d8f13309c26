using System;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using NLog;

using Privitix;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Localization;
using Privitix.Web.UI;
using Privitix.Web.Application;


namespace Privitix.Web.UI {
	/// <summary>
	/// Base for user controls. It gets its context and language module from the hosting PageBase
	/// and routes status messages to DisplayMessage.
	/// </summary>
	public abstract class UserControlBase : UserControl, IUserControl {


		private const string m_strServiceDir = "../Services";
		private const string m_strCommonScriptBaseDir = "../CommonScripts";
		private const string m_strCallaVexScriptBaseDir = "../CallaVexScripts";


		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		protected enum StatusType
		{
			Error,
			Notice,
			Info,
			Success
		}

		protected virtual void Page_Load( object sender, EventArgs e )
		{
			// The try is empty, so none of these handlers runs in this base method.
			try {

			} catch( SessionExpiredException ex ) {
				string strMessage = String.Format( "Exception loading UserControlType = {0}, Message = {1}", this.GetType().ToString(), ex.Message );
				if( m_nlog.IsInfoEnabled ) {
					m_nlog.InfoException( ex.GetType().ToString(), ex );
					m_nlog.Info( strMessage );
				}
				OnError( strMessage, ex );
			} catch( SessionDoesNotExistException ex ) {
				string strMessage = String.Format( "Exception loading UserControlType = {0}, Message = {1}", this.GetType().ToString(), ex.Message );
				if( m_nlog.IsInfoEnabled ) {
					m_nlog.InfoException( ex.GetType().ToString(), ex );
					m_nlog.Info( strMessage );
				}
				OnError( strMessage, ex );
			} catch( Exception ex ) {
				string strMessage = String.Format( "Exception loading UserControlType = {0}, Message = {1}", this.GetType().ToString(), ex.Message );
				m_nlog.ErrorException( ex.GetType().ToString(), ex );
				m_nlog.Error( strMessage );
				OnError( strMessage, ex );
			}
		}

		private bool m_bEnabled = true;
		private ApplicationContext m_Context;
		private string m_strLanguageModule;

		/// <summary>
		/// Throws if the control is not hosted on a PageBase, because WebContext is then null.
		/// </summary>
		public Language.Module Lang
		{
			get
			{
				return this.WebContext.Locale.Lang[ this.LanguageModuleName ];
			}
		}

		public virtual ApplicationContext WebContext
		{
			get
			{
				if( m_Context == null ) {
					if( Page is PageBase )
						( Page as PageBase ).OnUserControlRequestContext( this, out this.m_Context, out this.m_strLanguageModule );
				}
				return this.m_Context;
			}
		}

		public virtual string LanguageModuleName
		{
			get
			{
				return m_strLanguageModule;
			}
		}

		/// <summary>
		/// The client services a control uses. Nothing registers them any more (ScriptManager does
		/// nothing); the markup includes its scripts itself.
		/// </summary>
		protected virtual ServiceIncludes ServiceIncludes
		{
			get
			{
				return ServiceIncludes.None;
			}
		}


		/// <summary>
		/// Enables or disables all web controls on this control.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return m_bEnabled;
			}
			set
			{
				m_bEnabled = value;
				// Only direct child WebControls are changed; nested ones are left as they are.
				foreach( Control ctrl in Controls ) {
					if( ctrl is WebControl )
						( ctrl as WebControl ).Enabled = m_bEnabled;
				}
			}
		}

		protected virtual void OnError( string strMessage, Exception ex )
		{
			// Override this function in the control if you want to display any error information using any DisplayMessage(), TriggerSuccess() TriggerError() TriggerInfo() SetStatus() function.
		}

		protected void TriggerSuccess( string strMessage )
		{
			SetStatus( strMessage, UserControlBase.StatusType.Success );
		}

		protected void TriggerError( string strMessage )
		{
			SetStatus( strMessage, UserControlBase.StatusType.Error );
		}

		protected void TriggerInfo( string strMessage )
		{
			SetStatus( strMessage, UserControlBase.StatusType.Info );
		}

		protected void SetStatus( string strMessage, UserControlBase.StatusType type )
		{
			String strCssClass = String.Empty;
			switch( type ) {
				case StatusType.Error:
					strCssClass = "error";
					break;
				case StatusType.Notice:
					strCssClass = "notice";
					break;
				case StatusType.Info:
					strCssClass = "info";
					break;
				case StatusType.Success:
					strCssClass = "success";
					break;
			}
			DisplayMessage( strMessage, strCssClass );
		}


		/// <summary>
		/// Override this function to display a status message.
		/// To set a status message use TriggerSuccess(), TriggerError(), TriggerInfo() or SetStatus().
		/// </summary>
		/// <param name="strMessage">The status message.</param>
		/// <param name="strCssClass">The CSS class, determine the message type.</param>
		protected virtual void DisplayMessage( string strMessage, string strCssClass )
		{
		}
	}


}
