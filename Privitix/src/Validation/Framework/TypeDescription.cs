using System.Collections.Generic;
using Privitix.Serialization;

namespace Privitix.Validation.Framework
{
    /// <summary>
    /// Used to describe a single type, and properties of that type.
    /// </summary>   
    [Serialize]
    public class TypeDescription
    {
        /// <summary>
        /// Property name as formatted by the describer.
        /// </summary>
        [Serialize]
        public string Path { get; set; }

        /// <summary>
        /// Rule name to rule value; null when the property has no rules.
        /// </summary>
        [Serialize]
        public Dictionary<string, object> Validation { get; set; }

        /// <summary>
        /// Type name, with "[]" for collections.
        /// </summary>
        [Serialize]
        public string Type { get; set; }
    }
}
