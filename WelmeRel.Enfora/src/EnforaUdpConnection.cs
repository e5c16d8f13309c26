/*
 * Enfora pooled UDP connection whose send path mirrors the TCP one, re-encoding AT text as a
 * binary AT frame before passing it to the base send.
 */
namespace WelmeRel.Enfora
{
using WelmeRel.Online.Net.Udp;
    using Privitix.Serialization;
    using Privitix.Nmea;
    using NLog;
    using Privitix.Collections;
    using WelmeRel.Online;
    using WelmeRel.Online.Net;
    using WelmeRel.Online.Directory;


    public class EnforaUdpConnection : UdpPoolConnection
    {
        public EnforaUdpConnection(UdpClientWrapper wrapper)
            : base(wrapper)
        { }

        /// <summary>
        /// Each connection gets its own EnforaProtocol bound to it.
        /// </summary>
        protected override Protocol CreateProtocol()
        {
            return new EnforaProtocol(this);
        }

        protected override void DoProtocolToDevice(byte[] arrData)
        {
            // make sure we have a binary AT command (see page 125)
            byte[] arrDataModified = arrData;
            // Only data beginning with ASCII "AT" is converted; the raw-data event fires only when
            // the conversion changes the length.
            if (arrData != null && arrData[0] == 0x41 /*A*/ && arrData[1] == 0x54 /*T*/)
            {
                EnforaBinaryAT binAT = new EnforaBinaryAT(arrData);
                arrDataModified = binAT.ToByteArray();
            }

            // send RawDataWrite if any changes were made to the data
            if (arrDataModified.Length != arrData.Length)
                TriggerRawDataToDevice(arrDataModified);

            base.DoProtocolToDevice(arrDataModified);
        }
    }
}
