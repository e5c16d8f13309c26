/*
 * An abstract protocol whose StringID, and therefore its default Name, is "Plain".
 */
namespace WelmeRel.Online.Net
{
    public abstract class PlainProtocol : Protocol
    {
        public PlainProtocol(NmeaConnection conn) : base(conn)
        { }

        public override string StringID
        {
            get { return "Plain"; }
        }
    }
}
