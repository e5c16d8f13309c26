/*
 * Builds the "_AddOrUpdateDevice" command that AddOrUpdateDeviceCmdExe parses, as a chain of FRVAL
 * name/value sentences describing one device. Each shorter constructor forwards to the next longer
 * one with a default: zero ids, a null device password, false for hiding the position, or an empty
 * OneWire list. All data therefore reaches the last constructor, which emits the sentences. Owner,
 * name, IMEI, e-mail, protocol id and the hide-position flag are always sent; the other values are
 * sent only when set, so the executor keeps its own defaults for them. No DeviceID value is ever
 * added, so the executor's load-by-id branch is never reached through this builder.
 */
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Message;

namespace WelmeRel.Online.Directory.Command
{
	public class AddDeviceCmdBuilder : FRCMD
	{
		/// <summary>
		/// Passing 0 for the mapper, definition and network ids means none of those three values
		/// are sent, because the last constructor only emits ids greater than zero.
		/// </summary>
		public AddDeviceCmdBuilder( int iOwnerId, string strDeviceName, string strIMEI, MSISDN msisdn
			, string strEmail, string strStaticIP, int iStaticPort, string strAPN, string strGRPSUsername
			, string strGPRSPassword, string strProtocolId )
			: this( iOwnerId, strDeviceName, strIMEI, msisdn, strEmail, strStaticIP, iStaticPort 
			        , strAPN, strGRPSUsername, strGPRSPassword, strProtocolId, 0, 0, 0 )
		{
		}

		/// <summary>
		/// The null device password forwarded here keeps DevicePassword out of the command
		/// entirely.
		/// </summary>
		public AddDeviceCmdBuilder( int iOwnerId, string strDeviceName, string strIMEI, MSISDN msisdn
			, string strEmail, string strStaticIP, int iStaticPort, string strAPN, string strGRPSUsername
			, string strGPRSPassword, string strProtocolId, int iDeviceMapperID, int iDeviceDefinitionID
			, int iMobileNetworkID )
			: this( iOwnerId, strDeviceName, strIMEI, msisdn, strEmail, strStaticIP, iStaticPort, strAPN
			        , strGRPSUsername, strGPRSPassword, strProtocolId, iDeviceMapperID, iDeviceDefinitionID
			        , iMobileNetworkID, null )
		{
		}

		/// <summary>
		/// Inserts profile id 0, which the last constructor treats as no profile and omits.
		/// </summary>
		public AddDeviceCmdBuilder( int iOwnerId, string strDeviceName, string strIMEI, MSISDN msisdn
            , string strEmail, string strStaticIP, int iStaticPort, string strAPN, string strGRPSUsername
            , string strGPRSPassword, string strProtocolId, int iDeviceMapperID, int iDeviceDefinitionID
            , int iMobileNetworkID, string strDevicePassword )
            : this( iOwnerId, strDeviceName, strIMEI, msisdn, strEmail, strStaticIP, iStaticPort, strAPN
                    , strGRPSUsername, strGPRSPassword, strProtocolId, 0, iDeviceMapperID, iDeviceDefinitionID
			        , iMobileNetworkID, strDevicePassword )
        {
        }
        
		/// <summary>
		/// Defaults to showing the position, but HidePosition is still sent, as false.
		/// </summary>
		public AddDeviceCmdBuilder( int iOwnerId, string strDeviceName, string strIMEI, MSISDN msisdn
            , string strEmail, string strStaticIP, int iStaticPort, string strAPN, string strGRPSUsername
            , string strGPRSPassword, string strProtocolId, int profileId
            , int iDeviceMapperID, int iDeviceDefinitionID
            , int iMobileNetworkID, string strDevicePassword )
            : this(iOwnerId, strDeviceName, strIMEI, msisdn, strEmail, strStaticIP, iStaticPort, strAPN
                    , strGRPSUsername, strGPRSPassword, strProtocolId, profileId, iDeviceMapperID, iDeviceDefinitionID
			        , iMobileNetworkID, strDevicePassword, false )
        {
        }

        /// <summary>
        /// Supplies an empty OneWire list, so no OneWire values are emitted.
        /// </summary>
        public AddDeviceCmdBuilder(int iOwnerId, string strDeviceName, string strIMEI, MSISDN msisdn
            , string strEmail, string strStaticIP, int iStaticPort, string strAPN, string strGRPSUsername
            , string strGPRSPassword, string strProtocolId, int profileId
            , int iDeviceMapperID, int iDeviceDefinitionID
            , int iMobileNetworkID, string strDevicePassword
            , bool bHidePosition )
            : this(iOwnerId, strDeviceName, strIMEI, msisdn, strEmail, strStaticIP, iStaticPort, strAPN
                    , strGRPSUsername, strGPRSPassword, strProtocolId, profileId, iDeviceMapperID, iDeviceDefinitionID
			        , iMobileNetworkID, strDevicePassword, bHidePosition, new List<OneWireBag>() )
        {
        }

        /// <summary>
        /// Emits the sentences in a fixed order: the five mandatory values, then each optional
        /// value that passes its check, then HidePosition, then one sentence per OneWire entry.
        /// </summary>
        public AddDeviceCmdBuilder(int iOwnerId, string strDeviceName, string strIMEI, MSISDN msisdn
            , string strEmail, string strStaticIP, int iStaticPort, string strAPN, string strGRPSUsername
            , string strGPRSPassword, string strProtocolId, int profileId
            , int iDeviceMapperID, int iDeviceDefinitionID
            , int iMobileNetworkID, string strDevicePassword
            , bool bHidePosition
            , List<OneWireBag> lstOneWireVariables )
            : base( null, "_AddOrUpdateDevice" )
        {
            FRVAL FRVAL = null;

            // These five are added even when their argument is null or empty; the executor turns
            // an empty value into null, or into 0 for the owner id.
            FRVAL = new FRVAL( "OwnerID", iOwnerId );
            AddSentence( FRVAL.ToSentence() );

            FRVAL = new FRVAL( "DeviceName", strDeviceName );
            AddSentence( FRVAL.ToSentence() );

            FRVAL = new FRVAL( "IMEI", strIMEI );
            AddSentence( FRVAL.ToSentence() );

            FRVAL = new FRVAL( "Email", strEmail );
            AddSentence( FRVAL.ToSentence() );

            FRVAL = new FRVAL( "ProtocolID", strProtocolId );
            AddSentence( FRVAL.ToSentence() );

            // MSISDN is sent in its string form, and only when it is not empty; the executor turns
            // it back into an MSISDN with MSISDN.Parse.
            if( !msisdn.IsEmpty() )
            {
                FRVAL = new FRVAL( "MSISDN", msisdn.ToString() );
                AddSentence( FRVAL.ToSentence() );
            }

            // Strings are skipped when null or empty, so to the executor an omitted field and an
            // empty one look the same.
            if( string.IsNullOrEmpty( strStaticIP ) == false )
            {
                FRVAL = new FRVAL( "StaticIP", strStaticIP );
                AddSentence( FRVAL.ToSentence() );
            }

            // Numeric values are sent only when positive, so a port or id of 0 or -1 is dropped.
            if( iStaticPort > 0 )
            {
                FRVAL = new FRVAL( "StaticPort", iStaticPort );
                AddSentence( FRVAL.ToSentence() );
            }

            if( string.IsNullOrEmpty( strAPN ) == false )
            {
                FRVAL = new FRVAL( "APN", strAPN );
                AddSentence( FRVAL.ToSentence() );
            }

            if( string.IsNullOrEmpty( strGRPSUsername ) == false )
            {
                FRVAL = new FRVAL( "GprsUsername", strGRPSUsername );
                AddSentence( FRVAL.ToSentence() );
            }

            if( string.IsNullOrEmpty( strGPRSPassword ) == false )
            {
                FRVAL = new FRVAL( "GprsPassword", strGPRSPassword );
                AddSentence( FRVAL.ToSentence() );
            }

            if (profileId > 0)
            {
                FRVAL = new FRVAL("ProfileId", profileId);
                AddSentence(FRVAL.ToSentence());
            }

            if( iDeviceMapperID > 0 )
            {
                FRVAL = new FRVAL( "DeviceMapID", iDeviceMapperID );
                AddSentence( FRVAL.ToSentence() );
            }

            if( iDeviceDefinitionID > 0 )
            {
                FRVAL = new FRVAL( "DeviceDefinitionID", iDeviceDefinitionID );
                AddSentence( FRVAL.ToSentence() );
            }

            if( iMobileNetworkID > 0 )
            {
                FRVAL = new FRVAL( "MobileNetworkId", iMobileNetworkID );
                AddSentence( FRVAL.ToSentence() );
            }

            // Only null suppresses the password; an empty string is still sent.
            if( strDevicePassword != null)
            {
                FRVAL = new FRVAL( "DevicePassword", strDevicePassword );
                AddSentence( FRVAL.ToSentence() );
            }

            // HidePosition is sent even when false, so every command built here states it
            // explicitly.
            AddSentence( new FRVAL( "HidePosition", bHidePosition ) );

            // Each entry becomes a value named "OneWire" plus its variable name. For example,
            // variable "Temp1" with id "abc" gives the name "OneWireTemp1" with value "abc", and
            // the executor strips the prefix back off.
            foreach( OneWireBag oneWireBag in lstOneWireVariables )
            {
                FRVAL = new FRVAL( "OneWire" + oneWireBag.VariableName, oneWireBag.OneWireID );
                AddSentence( FRVAL.ToSentence() );
            }
        }
    }
}
