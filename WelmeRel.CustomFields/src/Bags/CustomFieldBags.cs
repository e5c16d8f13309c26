/*
 * Carries custom field data for serialization. CustomFieldUpdateBag pairs an object name and id
 * with a string-to-string dictionary of custom fields. BatchUpdateCustomFieldResult hands back the
 * bags and labels that a batch update rejected.
 */
using System.Collections.Generic;
using Privitix.Serialization;
using NLog;

namespace WelmeRel.CustomFields.Bags
{
    [Serialize]
    public class CustomFieldUpdateBag
    {
        [Serialize]
        public string Objectname
        {
            get; set;
        }

        /// <summary>
        /// Unlike Objectname, this property has no Serialize attribute of its own.
        /// </summary>
        public int ObjectID
        {
            get; set;
        }

        /// <summary>
        /// The dictionary is created once and exposed without a setter, so callers add or change
        /// entries in place rather than replacing it.
        /// </summary>
        private readonly Dictionary<string, string> _cf = new Dictionary<string, string>();
        public Dictionary<string, string> CustomFields => _cf;
    }

    [Serialize]
    public struct BatchUpdateCustomFieldResult
    {
        readonly List<CustomFieldUpdateBag> _lstRejectedCustomFields;
        readonly List<string> _lstRejectedLabels;

        /// <summary>
        /// The lists are stored as given, not copied, and a default instance of this struct has
        /// both lists null.
        /// </summary>
        public BatchUpdateCustomFieldResult(List<CustomFieldUpdateBag> lstRejectedCustomFields, List<string> lstRejectedLabels)
        {
            _lstRejectedCustomFields = lstRejectedCustomFields;
            _lstRejectedLabels = lstRejectedLabels;
        }

        [Serialize]
        public List<CustomFieldUpdateBag> RejectedCustomFields => _lstRejectedCustomFields;

        [Serialize]
        public List<string> RejectedLabels => _lstRejectedLabels;
    }
}
