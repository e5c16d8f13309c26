/*
 * Filter that turns data from a device connection, given as raw bytes or as a provider message,
 * into ProtocolFilterData.
 */
namespace WelmeRel.Online.Net
{
    public interface IProtocolFilter
    {
        ProtocolFilterData DataFromDevice(NmeaConnection conn, byte[] arrData);
        ProtocolFilterData DataFromDevice(NmeaConnection conn, Privitix.Message.ProviderMessage msg);
    }
}
