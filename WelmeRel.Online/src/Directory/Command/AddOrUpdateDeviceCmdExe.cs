/*
 * Receives the "_AddOrUpdateDevice" command and collects its FRVAL values into fields one sentence
 * at a time. On Commit it creates or updates a device record from those fields. DoProcessSentence
 * normalises each value, turning empty values into null or 0 and trimming most strings. Commit
 * checks edit rights on the owners involved and writes the device and its OneWire records inside
 * one transaction. Outside that transaction it sends a settings-profile command when a profile is
 * set. The reply carries the device id, so a caller that created a device learns its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Nmea;
using NLog;
using WelmeRel.Online.Command;
using Privitix.Reflection;
using Privitix.Message;
using Privitix.DAO;
using System.Globalization;

namespace WelmeRel.Online.Directory.Command
{
	[LoadableAttribute( Installable=true, Description="Adds a device to the system." )]
	public class AddOrUpdateDeviceCmdExe : SystemCmd
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Zero means create a new device; a positive id makes Commit load and update that device
        /// instead.
        /// </summary>
        private int m_iDeviceID;
		private int m_iOwnerID;
		private string m_strDeviceName;
		private string m_strIMEI;
		private string m_strMSISDN;
		private string m_strEmail;
		private string m_strStaticIP;
		private int m_iStaticPort;
		private string m_strAPN;
		private string m_strGRPSUsername;
		private string m_strGRPSPassword;
		private string m_strProtocolId;
		private int m_intProfileId;
		private int m_iDeviceMapID;
		private int m_iDeviceDefinitionID;
		private int m_iMobileNetworkID;
		private string m_strDevicePassword = null;
		private bool m_bHidePosition = false;

		/// <summary>
		/// Filled in arrival order by values whose names start with "OneWire"; written only when
		/// the device ends up with a definition id.
		/// </summary>
		List<OneWireBag> m_lstOneWireVariables = new List<OneWireBag>();

		public override void Begin()
		{
		}

		/// <summary>
		/// Sentences that are not FRVALs are ignored; an unrecognised name is logged and otherwise
		/// has no effect.
		/// </summary>
		protected override void DoProcessSentence( Sentence sentence )
		{
			if( FRVAL.IsFRVAL( sentence ) )
			{
				FRVAL fval = new FRVAL( sentence );

                if (fval.IsName("DeviceID"))
                {
                    // An empty value means 0, while int.Parse throws on a non-numeric value, so a
                    // malformed id fails the command.
                    m_iDeviceID = string.IsNullOrEmpty(fval.Value) ? 0 : int.Parse(fval.Value);
                }
                else if( fval.IsName( "OwnerID" ) )
				{
					m_iOwnerID = string.IsNullOrEmpty( fval.Value ) ? 0 : int.Parse( fval.Value );
				}
				else if( fval.IsName( "DeviceName" ) )
				{
					// Text values become null when empty and are trimmed otherwise, e.g. "  Truck
					// 7 " is stored as "Truck 7".
					m_strDeviceName = string.IsNullOrEmpty( fval.Value ) ? null : fval.Value.Trim();
				}
				else if( fval.IsName( "imei" ) )
				{
					m_strIMEI = string.IsNullOrEmpty( fval.Value ) ? null : fval.Value.Trim();
				}
				else if( fval.IsName( "MSISDN" ) )
				{
					m_strMSISDN = string.IsNullOrEmpty( fval.Value ) ? null : fval.Value.Trim();
				}
				else if( fval.IsName( "Email" ) )
				{
					m_strEmail = string.IsNullOrEmpty( fval.Value ) ? null : fval.Value.Trim();
				}
				else if( fval.IsName( "StaticIP" ) )
				{
					m_strStaticIP = string.IsNullOrEmpty( fval.Value ) ? null : fval.Value.Trim();
				}
				else if( fval.IsName( "StaticPort" ) )
				{
					m_iStaticPort = string.IsNullOrEmpty( fval.Value ) ? 0 : int.Parse( fval.Value );
				}
				else if( fval.IsName( "APN" ) )
				{
					m_strAPN = string.IsNullOrEmpty( fval.Value ) ? null : fval.Value.Trim();
				}
				else if( fval.IsName( "GprsUsername" ) )
				{
					m_strGRPSUsername = string.IsNullOrEmpty( fval.Value ) ? null : fval.Value.Trim();
				}
				else if( fval.IsName( "GprsPassword" ) )
				{
					m_strGRPSPassword = string.IsNullOrEmpty( fval.Value ) ? null : fval.Value.Trim();
				}
				else if( fval.IsName( "ProtocolID" ) )
				{
					// Unlike the other strings, the protocol id is kept untrimmed.
					m_strProtocolId = string.IsNullOrEmpty( fval.Value ) ? null : fval.Value;
				}
				else if( fval.IsName( "ProfileId" ) )
				{
					m_intProfileId = string.IsNullOrEmpty( fval.Value ) ? 0 : int.Parse( fval.Value );
				}
				else if( fval.IsName( "DeviceMapID" ) )
				{
					m_iDeviceMapID = string.IsNullOrEmpty( fval.Value ) ? 0 : int.Parse( fval.Value );
				}
				else if( fval.IsName( "DeviceDefinitionID" ) )
				{
					m_iDeviceDefinitionID = string.IsNullOrEmpty( fval.Value ) ? 0 : int.Parse( fval.Value );
				}
				else if( fval.IsName( "MobileNetworkId" ) )
				{
					m_iMobileNetworkID = string.IsNullOrEmpty( fval.Value ) ? 0 : int.Parse( fval.Value );
				}
				else if( fval.IsName( "DevicePassword" ) )
				{
                    // Only the literal text "null" clears the password; any other value is trimmed
                    // and kept.
                    m_strDevicePassword = fval.Value == "null" ? null : fval.Value.Trim();
				}
				else if( fval.IsName( "HidePosition" ) )
				{
					m_bHidePosition = Parser.ParseNmeaBool( fval.Value );
				}
				else if( fval.Name.StartsWith( "OneWire" ) )
				{
					string strOneWireId = fval.Value;
					// The variable name is whatever follows the prefix, e.g. "OneWireTemp1" gives
					// "Temp1". The value is kept untrimmed, and an empty value later deletes the
					// stored record.
					string strVariableName = fval.Name.Substring( "OneWire".Length );

					OneWireBag oneWireBag = new OneWireBag() { VariableName=strVariableName, OneWireID=strOneWireId };
					m_lstOneWireVariables.Add( oneWireBag );
				}
				else
				{
					m_nlog.Error( "Unknown command parameter FRVAL = {0}", fval );
				}
			}
		}
		
		/// <summary>
		/// Committing this command will add or update the device in the database. Before the device is
		/// updated it is checked if the current user has edit privileges to edit
		/// the users.
		/// </summary>
		public override void Commit()
		{
			// Check that the passed in devices belongs to a user that we are
			// allowed to access
			AssertEditUsers( m_iOwnerID, true );

            // Stays at ID 0 unless loaded below; Commit treats ID 0 as a device not yet stored
            // when deciding whether to generate a pairing IMEI.
            Device dev = new Device();
            
            using( AutoTransaction autoTransaction = new AutoTransaction() )
            {
                // Load the device if an id was specified.
                if( m_iDeviceID > 0 )
                {
                    dev.LoadByID( m_iDeviceID );

                    // The current owner of an existing device must be editable as well
                    if( dev.DeviceOwnerID != m_iOwnerID )
                    {
                        // Moving a device to another owner thus needs edit rights over both the
                        // old and the new owner.
                        AssertEditUsers( dev.DeviceOwnerID, true );
                    }
                }

                // Update the device if an owner (userid) was specified.
                if( m_iOwnerID != 0 )
                {
                    // With owner 0, an existing device keeps the owner it was loaded with.
                    dev.DeviceOwnerID = m_iOwnerID;
                }

                // Load the Device Definition (if it was specified)
                DeviceDefinition devDef = null;
                if (m_iDeviceDefinitionID != 0)
                {
                    devDef = (DeviceDefinition)BOItem.CreateBoItem("device_def", "dev_def_id", m_iDeviceDefinitionID);
                    // When a definition is given, its protocol id overrides whatever ProtocolID
                    // value arrived in the command.
                    m_strProtocolId = devDef.ProtocolIDWrapper;
                }

                // If we create a Pairing device, set the imei to a random generated number
                if (dev.ID == 0 && devDef != null && devDef.SupportsPairingService && 
                    string.IsNullOrEmpty(m_strIMEI) && string.IsNullOrEmpty(m_strMSISDN))
                {
                    // Runs only for a new device whose definition supports pairing and that has
                    // neither IMEI nor MSISDN. Random.Next(0, Int32.MaxValue) yields 0 to
                    // Int32.MaxValue - 1, so the IMEI is an underscore plus up to ten digits, e.g.
                    // "_48213".
                    m_strIMEI = "_" + new Random().Next(0, Int32.MaxValue).ToString(CultureInfo.InvariantCulture);
                }


                // Update the device with new data and stick it in the database.
                dev.DeviceName = m_strDeviceName;
                // Every field except the owner is overwritten. On update, any value missing from
                // the command is stored as null, 0 or false rather than keeping the old value.
                dev.IMEI = m_strIMEI;
                dev.ProtocolID = m_strProtocolId;
                dev.MSISDN = MSISDN.Parse( m_strMSISDN );
                dev.Email = m_strEmail;
                dev.StaticIP = m_strStaticIP;
                dev.StaticPort = m_iStaticPort;
                dev.APN = m_strAPN;
                dev.GPRSUsername = m_strGRPSUsername;
                dev.GPRSPassword = m_strGRPSPassword;
                dev.ProfileId = m_intProfileId;
                dev.DeviceMessageMapperID = m_iDeviceMapID;
                dev.DeviceDefinitionID = m_iDeviceDefinitionID;
                dev.MobileNetworkID = m_iMobileNetworkID;
                dev.DevicePassword = m_strDevicePassword;
                dev.HidePosition = m_bHidePosition;
                // The OneWire rows and the reply both use dev.ID as read after this Update.
                dev.Update();

                // Store OneWire data
                if( dev.DeviceDefinitionID > 0 )
                {
                    foreach( OneWireBag oneWireBag in m_lstOneWireVariables )
                    {
                        OneWireWriter oneWireWriter = new OneWireWriter();
                        oneWireWriter.LoadByDevIdDevDefIDVariableName( dev.ID, dev.DeviceDefinitionID, oneWireBag.VariableName );

                        // An empty id removes an existing record and does nothing when there is
                        // none; any other id creates or overwrites the record.
                        if( oneWireBag.OneWireID == string.Empty )
                        {
                            if( !oneWireWriter.IsNew )
                            {
                                // No OneWireID since empty, delete the record
                                oneWireWriter.Remove();
                                oneWireWriter.Update();
                            }
                        }
                        else
                        {
                            oneWireWriter.DeviceID = dev.ID;
                            oneWireWriter.DeviceDefinitionID = dev.DeviceDefinitionID;
                            oneWireWriter.VariableName = oneWireBag.VariableName;
                            oneWireWriter.OneWireID = oneWireBag.OneWireID;
                            oneWireWriter.Update();
                        }             
                    }
                }

                m_nlog.Info( "Adding Device = {0}", dev );

                autoTransaction.Commit();
			}

            // Runs after the transaction has been committed, so the device is already stored when
            // the settings command is sent. The profile is looked up among those belonging to the
            // device's definition.
            if (dev.ProfileId != 0)
            {
                var profiles = new SettingsProfileReader().GetAllForDeviceDefinition(dev.DeviceDefinitionID).ToList();

                if (profiles != null && profiles.Any())
                {
                    var profile = profiles.First(x => x.Id == dev.ProfileId);

                    var cmd = new SendSettingsTemplateQueuedCmdBuilder
                        (dev.ID, profile.Transport, profile.Id);

                    Online.Net.Direct.WelmeRelClientDirect.Execute(cmd);
                }
            }


            // The reply names the gate user and this command, and carries the device id as text,
            // e.g. "42".
            FRRET ret = new FRRET( NmeaConnection.GateUser.Username, FRCMD.Command, dev.ID.ToString() );
            NmeaConnection.WelmeRelToProtocol( ret.ToSentence() );
		}

		public override void Rollback()
		{ 
		}

		#region Properties
		/// <summary>
		/// This is the same command name that AddDeviceCmdBuilder passes to its base.
		/// </summary>
		public override string Name
		{
			get { return "_AddOrUpdateDevice"; }
		}

		public override string Namespace
		{
			get	{ return "WelmeRel"; }
		}

		public override bool Outgoing
		{
			get { return false; }
		}
		#endregion Properties
	}
}
