using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
    /// <summary>
    /// Mapping between a device definition and its fields, shown as a JSON list item.
    /// </summary>
    [Serialize]
    public class DeviceMapperBag : ViewBag
    {
        public DeviceMapperBag()
        {
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public int DeviceDefinitionID { get; set; }

        /// <summary>
        /// Does the mapper have a odometer accumulator that is mapped, i.e. in group "normal" (can also have other accumulators mapped in group "maintenance").
        /// </summary>
        [Serialize]
        public bool OdometerAccMapped { get; set; }
    }
}
