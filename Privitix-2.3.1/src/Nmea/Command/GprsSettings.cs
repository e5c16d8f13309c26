/*
 * Builds a "_GprsSettings" command that sends GPRS connection settings along a given route as
 * named-value sentences. The route and APN are required. Every other setting becomes one FRVAL
 * sentence only when supplied, in a fixed order: IMEI, phone number, APN, username, password,
 * hostname, port, then SMS proxy number.
 */
using System;

namespace Privitix.Nmea.Command
{
	public class GprsSettings : FRCMD 
	{
        /// <summary>
        /// A null string argument leaves that setting out, and a port of 0 leaves the port out. The
        /// base is given a null first argument and the command name.
        /// </summary>
        public GprsSettings(ROUTE route, string strDeviceImei, string strDevicePhoneNumber, string strGprsApn, string strGprsUsername, string strGprsPassword, string strProtocolHostname, int iProtocolPort, string strSmsProxyPhoneNumber) : base(null, "_GprsSettings") {
            // Both required checks run before SetRoute. A missing APN or route throws
            // InvalidOperationException before any sentence is added.
            if(strGprsApn == null)
                throw new InvalidOperationException("APN must be specified.");
            if(route == null)
                throw new InvalidOperationException("ROUTE must be specified");

            // Set route
            this.SetRoute(route);

            // Fill fields

            // Device IMEI
            if(strDeviceImei != null)
                this.AddSentence(new FRVAL("DeviceImei", strDeviceImei).ToSentence());

            // Device Phone Number
            if(strDevicePhoneNumber != null)
                this.AddSentence(new FRVAL("DevicePhoneNumber", strDevicePhoneNumber).ToSentence());

            // GPRS APN
            if(strGprsApn != null)
                this.AddSentence(new FRVAL("GprsApn", strGprsApn).ToSentence());

            // GPRS Username
            if(strGprsUsername != null)
                this.AddSentence(new FRVAL("GprsUsername", strGprsUsername).ToSentence());

            // GPRS Password
            if(strGprsPassword != null)
                this.AddSentence(new FRVAL("GprsPassword", strGprsPassword).ToSentence());

            // Protocol Hostname
            if(strProtocolHostname != null)
                this.AddSentence(new FRVAL("ProtocolHostname", strProtocolHostname).ToSentence());

            // Protocol Port
            if(iProtocolPort != 0)
                this.AddSentence(new FRVAL("ProtocolPort", iProtocolPort).ToSentence());

            // SMS proxy phone number
            if(strSmsProxyPhoneNumber != null)
                this.AddSentence(new FRVAL("SmsProxyPhoneNumber", strSmsProxyPhoneNumber).ToSentence());
        }
	}
}
