/*
 * Declares what an operation needs from its host: sending raw command bytes over a transport,
 * resolving the device, and resolving a position for a time.
 */
using WelmeRel.Online.Directory;

using Privitix.Geo;

namespace WelmeRel.Jalneria.Camera
{
    public interface IOperationExecuter
    {
        void SendOutgoingCmdToDevice( byte[] arrData, string strPreferredTransport, bool bPreferredIsMandatory );

        Device ResolveDevice();

        TrackPoint ResolvePosition( System.DateTime dt );

    }

}
