/*
 * Builds the _AddOrUpdateDevice command as a list of FRVAL name/value sentences that describe one
 * device. The shorter constructors chain into the longest one and fill the missing arguments with
 * 0, null, false or an empty one-wire list, so all sentence building happens in one place. Each
 * field becomes one sentence in a fixed order. The mapper, definition and mobile network IDs are
 * added only when above 0, and one extra sentence is appended for each one-wire variable.
 */
using System.Collections.Generic;
using Privitix.Nmea;
using WelmeRel.Online.Command;
using Privitix.Directory;
using Privitix.Nmea.Command;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Net.Http.Push;
using WelmeRel.Online.Directory.Net;

namespace WelmeRel.Online.Directory.Command
{
    public class UpdateDeviceCmdBuilder : FRCMD
    {
        /// <summary>
        /// Takes no mapper, definition or network IDs; they default to 0 and are therefore left out
        /// of the command.
        /// </summary>
        public UpdateDeviceCmdBuilder(int iDeviceId, string strDeviceName, string strIMEI, Privitix.Message.MSISDN msisdn, string strEmail, string strStaticIP, int iStaticPort,
                                        string strAPN, string strGRPSUsername, string strGPRSPassword, string strProtocolId)
            : this(iDeviceId, strDeviceName, strIMEI, msisdn, strEmail, strStaticIP, iStaticPort, strAPN, strGRPSUsername, strGPRSPassword, strProtocolId, 0,0,0)
        {
        }

        /// <summary>
        /// Passes a null device password, which the final constructor sends as the text "null".
        /// </summary>
        public UpdateDeviceCmdBuilder(int iDeviceId, string strDeviceName, string strIMEI, Privitix.Message.MSISDN msisdn, string strEmail, string strStaticIP, int iStaticPort,
                                        string strAPN, string strGRPSUsername, string strGPRSPassword, string strProtocolId, int iDeviceMapperID, int iDeviceDefinitionID, int iMobileNetworkID)
            : this(iDeviceId, strDeviceName, strIMEI, msisdn, strEmail, strStaticIP, iStaticPort, strAPN, strGRPSUsername, strGPRSPassword, strProtocolId, iDeviceMapperID, iDeviceDefinitionID, iMobileNetworkID, null)
        {
        }

        /// <summary>
        /// Inserts a profile ID of 0 before the mapper ID in the chained call, so the later
        /// arguments shift one position.
        /// </summary>
        public UpdateDeviceCmdBuilder(int iDeviceId, string strDeviceName, string strIMEI, Privitix.Message.MSISDN msisdn, string strEmail, string strStaticIP, int iStaticPort,
                                        string strAPN, string strGRPSUsername, string strGPRSPassword, string strProtocolId, int iDeviceMapperID, int iDeviceDefinitionID, int iMobileNetworkID, string strDevicePassword)
            : this(iDeviceId, strDeviceName, strIMEI, msisdn, strEmail, strStaticIP, iStaticPort, strAPN, strGRPSUsername, strGPRSPassword, strProtocolId, 0, iDeviceMapperID, iDeviceDefinitionID, iMobileNetworkID, strDevicePassword)
        {
        }

        /// <summary>
        /// HidePosition defaults to false and the one-wire list to an empty list, so no OneWire
        /// sentences are added.
        /// </summary>
        public UpdateDeviceCmdBuilder(int iDeviceId, string strDeviceName, string strIMEI, Privitix.Message.MSISDN msisdn, string strEmail, string strStaticIP, int iStaticPort,
                                        string strAPN, string strGRPSUsername, string strGPRSPassword, string strProtocolId, int intProfileId, int iDeviceMapperID, int iDeviceDefinitionID, int iMobileNetworkID, string strDevicePassword)
            : this(iDeviceId, strDeviceName, strIMEI, msisdn, strEmail, strStaticIP, iStaticPort, strAPN, strGRPSUsername, strGPRSPassword, strProtocolId, intProfileId, iDeviceMapperID, iDeviceDefinitionID, iMobileNetworkID, strDevicePassword, false, new List<OneWireBag>())
        { }

        /// <summary>
        /// msisdn and lstOneWireVariables must not be null, because msisdn.IsEmpty() and the
        /// foreach dereference them.
        /// </summary>
        public UpdateDeviceCmdBuilder(int iDeviceId, string strDeviceName, string strIMEI, Privitix.Message.MSISDN msisdn, string strEmail, string strStaticIP, int iStaticPort,
                                        string strAPN, string strGRPSUsername, string strGPRSPassword, string strProtocolId, int intProfileId, int iDeviceMapperID, int iDeviceDefinitionID, int iMobileNetworkID, string strDevicePassword, bool bHidePosition, List<OneWireBag> lstOneWireVariables)
            : base(null, "_AddOrUpdateDevice", ParameterType.Nmea)
        {
            FRVAL val = null;
            val = new FRVAL("DeviceID", iDeviceId);
            this.AddSentence(val.ToSentence());
            val = new FRVAL("DeviceName", strDeviceName);
            this.AddSentence(val.ToSentence());
            val = new FRVAL("IMEI", strIMEI);
            this.AddSentence(val.ToSentence());
            // An empty MSISDN is sent as a null value instead of its string form.
            val = new FRVAL("MSISDN", msisdn.IsEmpty() ? null : msisdn.ToString());
            this.AddSentence(val.ToSentence());
            val = new FRVAL("Email", strEmail);
            this.AddSentence(val.ToSentence());
            val = new FRVAL("StaticIP", strStaticIP);
            this.AddSentence(val.ToSentence());
            val = new FRVAL("StaticPort", iStaticPort);
            this.AddSentence(val.ToSentence());
            val = new FRVAL("APN", strAPN);
            this.AddSentence(val.ToSentence());
            val = new FRVAL("GPRSUsername", strGRPSUsername);
            this.AddSentence(val.ToSentence());
            val = new FRVAL("GPRSPassword", strGPRSPassword);
            this.AddSentence(val.ToSentence());
            val = new FRVAL("ProtocolID", strProtocolId);
            this.AddSentence(val.ToSentence());
            val = new FRVAL("ProfileId", intProfileId);
            this.AddSentence(val.ToSentence());
            // A null password is sent as the literal text "null" rather than as a null value,
            // unlike an empty MSISDN above.
            val = new FRVAL("DevicePassword", strDevicePassword == null ? "null" : strDevicePassword);
            this.AddSentence(val.ToSentence());
            // IDs of 0 or below produce no sentence. For example, the iDeviceMapperID of 0 passed
            // by the shorter constructors leaves DeviceMapID out entirely.
            if (iDeviceMapperID > 0)
            {
                val = new FRVAL("DeviceMapID", iDeviceMapperID);
                this.AddSentence(val.ToSentence());
            }
            if (iDeviceDefinitionID > 0)
            {
                val = new FRVAL("DeviceDefinitionID", iDeviceDefinitionID);
                this.AddSentence(val.ToSentence());
            }
            if (iMobileNetworkID > 0)
            {
                val = new FRVAL("MobileNetworkId", iMobileNetworkID);
                this.AddSentence(val.ToSentence());
            }
            // HidePosition is always sent, whether true or false.
            this.AddSentence((new FRVAL("HidePosition", bHidePosition)));
            foreach (OneWireBag bag in lstOneWireVariables)
            {
                // Each one-wire variable becomes its own sentence named "OneWire" followed by the
                // variable name. For example, a VariableName of Temp1 gives the name OneWireTemp1,
                // carrying that bag's OneWireID.
                val = new FRVAL("OneWire" + bag.VariableName, bag.OneWireID);
                this.AddSentence(val.ToSentence());
            }
        }

    }
}
