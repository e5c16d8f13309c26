using Privitix.Serialization;
using Privitix.Validation.Client;
using Privitix.Web.Services.Json;
using System.Collections.Generic;

namespace WelmeRel.Directory.Service.ViewBags
{
    // <remarks>
    // Business Object update form viewbag representation. Used for serializing/deserializing from JSON format.
    // </remarks>
    [Serialize()]
    public class CommandTagBag : JsonSerializationBase
    {
        /// <summary>
        /// ID is serialized as "id".
        /// </summary>
        [Serialize("id")]
        public int ID { get; set; }

        /// <summary>
        /// Name is the only field marked Required for validation. Description and CommandIDs may be
        /// left out.
        /// </summary>
        [Serialize, Required]
        public string Name { get; set; }

        [Serialize]
        public string Description { get; set; }

        [Serialize]
        public List<int> CommandIDs { get; set; }
    }
}
