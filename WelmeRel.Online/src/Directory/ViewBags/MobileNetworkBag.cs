/*
 * Serializable mobile network record holding an operator, a country, an APN (serialized as "apn")
 * and a GPRS username and password; ID is serialized as "id".
 */
using Privitix.Web;
using Privitix.Serialization;

using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class MobileNetworkBag : ViewBag
    {
		public MobileNetworkBag()
        {
		}

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public string Operator { get; set; }

        [Serialize("apn")]
        public string APN { get; set; }

        [Serialize]
        public string GprsUsername { get; set; }

        [Serialize]
        public string GprsPassword { get; set; }

        [Serialize]
        public string Country { get; set; }
    }
}
