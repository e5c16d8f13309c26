using System;
using System.Net.Sockets;
using System.Globalization;

using Privitix.Nmea;

using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Fendavo
{
    /// <summary>
    /// Represents a connection with an Fendavo device via TCP/IP
    /// </summary>
    public class FendavoTcpConnection : TcpPoolConnection
    {
        public FendavoTcpConnection(Socket socket)
            : base(socket)
        {
        }

        protected override Protocol CreateProtocol()
        {
            return new FendavoProtocol(this);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns> true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            bool bEquals = false;
            if (obj != null && typeof(String) == obj.GetType() && Device != null && Device.IMEI != null)
            {
                bEquals = String.Compare(obj.ToString(), Device.IMEI.ToString(), true, CultureInfo.InvariantCulture) == 0;
            }
            else
            {
                bEquals = base.Equals(obj);
            }
            return bEquals;
        }

        /// <summary>
        /// Serves as a hash function for the current object.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes on the IMEI to stay consistent with Equals once a device is attached.
            return (Device != null && Device.IMEI != null) ? Device.IMEI.GetHashCode() : base.GetHashCode();
        }
    }
}
