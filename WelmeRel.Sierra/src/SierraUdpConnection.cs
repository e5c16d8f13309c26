/*
 * A UDP connection that runs the Sierra protocol and can be matched by an IMEI string as well as
 * by base equality.
 */
using WelmeRel.Online.Net.Udp;
using System;
using System.Net.Sockets;
using WelmeRel.Online.Net;
using System.Globalization;


namespace WelmeRel.Sierra
{
    public class SierraUdpConnection : UdpConnection
    {
        public SierraUdpConnection(UdpClientWrapper wrapper) : base(wrapper) { }

        protected override Protocol CreateProtocol()
        {
            return new SierraProtocol(this);
        }

        public override bool Equals(object obj)
        {
            // To be sure we are matching what we want
            // Check str
            bool bEq = false;
            // A string is compared case-insensitively with the device IMEI, but only once the
            // device and its IMEI are set; otherwise base equality applies.
            if (obj != null && obj is string && this.Device != null && this.Device.IMEI != null)
            {
                bEq = (string.Compare(obj.ToString(), this.Device.IMEI, true, CultureInfo.InvariantCulture) == 0);
            }
            else
            {
                bEq = base.Equals(obj);
            }
            return bEq;
        }
        
        public override int GetHashCode()
        {
            // Follows the IMEI once the device has one, and uses the base hash before that.
            return this.Device != null && this.Device.IMEI != null ? this.Device.IMEI.GetHashCode() : base.GetHashCode();

        }
    }
}
