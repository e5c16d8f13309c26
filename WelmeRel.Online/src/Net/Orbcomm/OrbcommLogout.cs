/*
 * Reply to a logout request. Only RESULT and EXTEND_DESC are kept, because ParseElement accepts
 * every other element and lets reading go on.
 */
using System.Xml;
using Privitix.DAO;

namespace WelmeRel.Online.Net.Orbcomm
{
    public class OrbcommLogout : OrbcommMessage
   {
        public OrbcommLogout(XmlReader xmlReader)
            : base(xmlReader)
        {
        }

        protected override bool ParseElement(XmlReader xmlReader)
        {
            return true;
        }

    }
}
