/*
 * Lists, creates, edits, deletes and reorders SMS route providers by supplying SMS-specific
 * commands and row conversion to the generic RouteProviderControlBase. On the first, non-postback
 * load it asks the server for an active legacy SMS or proxy provider and shows a warning panel
 * naming it. For create and edit it loads BaseSmsProviderControl, tells it whether the selected
 * provider type supports incoming messages, nests the type's own details control inside it and
 * places it in PanelEditProvider. Edit then fills the form from the stored bag.
 * ConvertRowToProviderBag turns each result row into an SmsRouteProviderBag.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privitix.Nmea;
using WelmeRel.Online.Net.Providers;
using WelmeRel.Online.Net.Providers.Command;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Command;

using WelmeRel.WebControls.Providers;
using Privitix.Nmea.Command;

namespace WelmeRel.WebControls.Providers.Controls
{
    public class SmsRoutes : RouteProviderControlBase<SmsRouteProviderBag>
    {
        protected Panel PanelLegacyProviderWarning;
        protected Label LabelLegacyProviderName;
        protected HtmlAnchor LinkWelmeRelSMS;

        public override void OnLoaded( bool bIsPostBack )
        {
            // The base class runs first, so its loading happens before the legacy check.
            base.OnLoaded( bIsPostBack );

            try
            {
                // The legacy check runs only on the initial request. On postbacks the panel's
                // visibility and text are left to whatever state the page restores.
                if( !bIsPostBack )
                {
                    //check legacy SMS/Proxy message providers and display warning on admin interface page
                    string legacyProviderName = CheckActiveLegacyProvider();
                    if( !string.IsNullOrEmpty( legacyProviderName ) )
                    {
                        PanelLegacyProviderWarning.Visible = true;
                        LabelLegacyProviderName.Text = legacyProviderName;
                    }
                }
            }
            catch( Exception errEx )
            {
                // A failure in the legacy check is logged, shown to the user through ShowError,
                // and does not stop the rest of this method.
                nlog.ErrorException( errEx.GetType().ToString(), errEx );
                nlog.Error( "Error loading the page. Message: {0}", errEx.Message );
                ShowError( errEx );
            }
            
            // The link is set outside the try block, so it is filled even when the legacy check
            // fails.
            LinkWelmeRelSMS.HRef = Lang.Server["SMSPROXYCONTROL_SMS_INFO_HTTPLINK"];
            LinkWelmeRelSMS.InnerText = Lang.Server["SMSPROXYCONTROL_SMS_INFO_HTTPLINKNAME"];
        }

        protected virtual string CheckActiveLegacyProvider()
        {
            CheckLegacySmsProvidersCmdBuilder cmd = new CheckLegacySmsProvidersCmdBuilder();

            GenericCmd pRes = ExecuteCmd( cmd );

            // Returns the first command parameter as the legacy provider name, or null when the
            // command returned no parameters, which leaves the warning hidden.
            return pRes.ParameterCount > 0 ? pRes.GetParameter( 0 ) : null;
        }

        protected override Privitix.Nmea.FRCMD GetProvidersTypesCommand()
        {
            // The base class uses the returned types to fill the provider type choices, limited
            // here to SMS provider types.
            return new GetProviderTypesCmdBuilder( ProviderKind.SmsProvider );
        }

        protected override Privitix.Nmea.FRCMD GetSelectProvidersCommand()
        {
            return new WelmeRel.Online.Net.Providers.Command.SelectSmsRouteProvidersCmdBuilder();
        }

        protected override Privitix.Nmea.FRCMD GetSaveProviderCommand( SmsRouteProviderBag pBag )
        {
            return new UpdateSmsRouteProviderCmdBuilder( pBag );
        }

        protected override Privitix.Nmea.FRCMD GetDeleteProviderCommand( int iProviderID )
        {
            return new DeleteSmsRouteProviderCmdBuilder( iProviderID );
        }

        protected override Privitix.Nmea.FRCMD GetMoveDownProviderCommand( int iProviderID )
        {
            // The "MoveDown" and "MoveUp" strings tell the shared swap command which way to move
            // the provider in the execution order.
            return new WelmeRel.Online.Net.Providers.Command.SwapSmsRouteProvidersCmdBuilder( iProviderID, "MoveDown" );
        }

        protected override Privitix.Nmea.FRCMD GetMoveUpProviderCommand( int iProviderID )
        {
            return new WelmeRel.Online.Net.Providers.Command.SwapSmsRouteProvidersCmdBuilder( iProviderID, "MoveUp" );
        }

        protected override SmsRouteProviderBag ConvertRowToProviderBag( Privitix.Nmea.FRROW frRow )
        {
            int[] arrApplicationIDs = null;

            // Application tags arrive as one semicolon-separated string. Empty entries are
            // dropped, so "3;;7" becomes {3, 7}, while a non-integer entry makes int.Parse throw
            // and aborts the conversion of the row.
            string strApplicationTags = frRow.GetField( "ApplicationTags" );

            if( !string.IsNullOrEmpty( strApplicationTags ) )
            {
                arrApplicationIDs = Array.ConvertAll(
                    strApplicationTags.Split( new string[] { ";" },
                        StringSplitOptions.RemoveEmptyEntries ), s => int.Parse( s ) );

            }

            // This stays null when the row has no phone numbers, and ViewPhoneNumbers displays
            // that case as "All".
            string[] arrPhoneNumbers = null;

            string strPhoneNumbers = frRow.GetField( "PhoneNumbers" );

            if( !string.IsNullOrEmpty( strPhoneNumbers ) )
            {
                arrPhoneNumbers = strPhoneNumbers.Split( new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries );
            }

            // Created is not read from the row and is always set to DateTime.MinValue. The other
            // values come from same-named row fields through the base class helpers.
            return new SmsRouteProviderBag( new ProviderBag( GetRowIntegerValue( frRow, "ProviderID" ), // ID
                                                             frRow.GetField( "BOType" ), // BOType
                                                             frRow.GetField( "Name" ), // Name
                                                             GetRowBooleanValue( frRow, "Enabled" ), // Enabled
                                                             GetRowIntegerValue( frRow, "TypeID" ), // TypeID
                                                             DateTime.MinValue, // Created
                                                             frRow.GetField( "Url" ), // Url
                                                             frRow.GetField( "Username" ), // Username
                                                             frRow.GetField( "Password" ), // Password
                                                             GetRowIntegerValue( frRow, "CallInterval" ), // CallInterval
                                                             GetRowLongValue( frRow, "CustomLong" ), // CustomLong
                                                             frRow.GetField( "CustomString" ), // CustomString
                                                             GetRowIntegerValue( frRow, "CallTimeout" ), // CallTimeout
                                                             frRow.GetField( "RouteLabel" ), // RouteLabel
                                                             GetRowBooleanValue( frRow, "DefaultProvider" ),  //DefaultProvider
                                                             GetRowBooleanValue( frRow, "IsStarted" ) ), //IsStarted
                                                             GetRowIntegerValue( frRow, "ExecutionOrder" ), // ExecutionOrder
                                                             arrApplicationIDs, // ApplicationTags
                                                             arrPhoneNumbers, // PhoneNumbers
                                                             GetRowMSISDNValue( frRow, "MSISDN" ),
                                                             GetRowBooleanValue( frRow, "SupportsIncoming" ),
                                                             frRow.GetField("ListenerURL"), // Listener URL
                                                             frRow.GetField( "VirtualASCXFilePath" ) // VirtualASCXFilePath
            );
        }

        /// <summary>
        /// Joins the numbers for display. For example, {"+1", "+2"} gives "+1; +2", while null or
        /// an empty array gives "All".
        /// </summary>
        protected string ViewPhoneNumbers( string[] arrPhoneNumbers )
        {
            string strText = string.Empty;

            if( arrPhoneNumbers != null )
            {
                strText = string.Join( "; ", arrPhoneNumbers );
            }

            return string.IsNullOrEmpty( strText ) ? "All" : strText;
        }

        protected override void AppendCreateProviderForm( int iTypeID, string strTypeName, string strVPathProviderDetails )
        {
            PanelEditProvider.Controls.Clear();

            // Basic sms control
            string strAscxProviderControl = ResolveUrl( "BaseSmsProviderControl.ascx" );
            // The loaded control must derive from BaseSmsProviderControl, or the cast throws an
            // InvalidCastException.
            BaseSmsProviderControl pMessageProvider = (BaseSmsProviderControl)LoadProviderForm( strAscxProviderControl );

            // Support for incoming messages is looked up from the type selected in
            // DropDownListProvider, not from iTypeID. An empty selection makes int.Parse throw.
            int iMessageProviderTypeID = int.Parse( DropDownListProvider.SelectedValue );
            pMessageProvider.SetForceSenderID( m_GetProviderSupportsIncoming( iMessageProviderTypeID ) );

            // IDs derived from the details path give the dynamically loaded controls the same IDs
            // on every request that loads the same type.
            pMessageProvider.ID = strVPathProviderDetails;

            if( !string.IsNullOrEmpty( strVPathProviderDetails ) )
            {
                // Detail sms control
                DetailsControlBase pDetailsControl = (DetailsControlBase)LoadProviderForm( strVPathProviderDetails );
                pDetailsControl.ID = strVPathProviderDetails + "_details";

                pMessageProvider.LoadDetailsControl( pDetailsControl );
            }

            // Only the create form is initialised with the type ID and name. The edit form is
            // filled from the stored bag instead.
            pMessageProvider.InitControls( iTypeID, strTypeName );

            PanelEditProvider.Controls.Add( pMessageProvider );
        }

        protected override void AppendEditProviderForm( string strVPathProviderDetails, ProviderBag pBag )
        {
            PanelEditProvider.Controls.Clear();

            // Basic sms control
            string strAscxProviderControl = ResolveUrl( "BaseSmsProviderControl.ascx" );
            // This builds the same control and details pairing as AppendCreateProviderForm, and
            // then fills it with existing values.
            BaseSmsProviderControl pMessageProvider = (BaseSmsProviderControl)LoadProviderForm( strAscxProviderControl );

            int iMessageProviderTypeID = int.Parse( DropDownListProvider.SelectedValue );
            pMessageProvider.SetForceSenderID( m_GetProviderSupportsIncoming( iMessageProviderTypeID ) );

            pMessageProvider.ID = strVPathProviderDetails;

            if( !string.IsNullOrEmpty( strVPathProviderDetails ) )
            {
                // Detail sms control
                DetailsControlBase pDetailsControl = (DetailsControlBase)LoadProviderForm( strVPathProviderDetails );
                pDetailsControl.ID = strVPathProviderDetails + "_details";

                pMessageProvider.LoadDetailsControl( pDetailsControl );
            }

            PanelEditProvider.Controls.Add( pMessageProvider );

            // A bag that is not an SmsRouteProviderBag leaves the added form unfilled.
            SmsRouteProviderBag pMessageProviderBag = pBag as SmsRouteProviderBag;

            if( pMessageProviderBag != null )
            {
                pMessageProvider.FromProvider( pMessageProviderBag );
            }
        }

        private bool m_GetProviderSupportsIncoming( int iMessageProviderTypeID )
        {
            bool bSupportsIncoming = false;

            // An unknown type, for which GetProviderType returns null, counts as not supporting
            // incoming messages.
            SmsRouteProviderBag pBag = GetProviderType( iMessageProviderTypeID );

            if( pBag != null )
            {
                bSupportsIncoming = pBag.SupportsIncoming;
            }

            return bSupportsIncoming;
        }
    }
}
