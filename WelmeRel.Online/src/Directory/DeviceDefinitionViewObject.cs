/*
 * Holds one device definition as a flat, serializable data object, marked for both XmlSerializer
 * and the Privitix serializer. The full constructor takes plain arguments and builds the nested
 * LoadableType and MessageFieldDictionary objects from them, while DeviceType derives a combined
 * type string from LoadableType.
 */
using Privitix.Serialization;

using Privitix.Reflection;

using System;
using System.Xml.Serialization;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// The class is marked for both XmlSerializer and the Privitix serializer, so a new field needs
    /// the matching attributes to appear in both.
    /// </summary>
    [Serializable]
    [XmlRoot("DeviceDefinition")]
    [Serialize("DeviceDefinition")]
    public class DeviceDefinitionViewObject
    {
        [Serialize]
        public LoadableTypeViewObject LoadableType;

        /// <summary>
        /// Left out of XmlSerializer output, and the full constructor does not set it, so it stays
        /// 0 unless assigned later.
        /// </summary>
        [XmlIgnore]
        public int ID;

        [Serialize]
        public string Name;
        [Serialize]
        public string Description;
        
        [Serialize]
        public Guid TrackFilterSettingsGuid;
        [Serialize]
        public bool Upgradable;
        [Serialize]
        public Guid Guid;

        [Serialize]
        public MsgFieldDictViewObject MessageFieldDictionary;

        [Serialize]
        public DeviceDefinitionMetaFieldBag[] MetaFields;

        [Serialize]
        public CommandViewObject[] Commands;
        [Serialize]
        public ProfileViewObject[] Profiles;

        [Serialize]
        public MsgFieldDictTripDefinitionViewObject TripDefinition;

        [XmlIgnore]
        public string DeviceType
        {
            get
            {
                // Joins assembly and type with a comma: Assembly "A" and Type "B" give "A,B".
                // Throws NullReferenceException while LoadableType is null, as it is after the
                // parameterless constructor.
                return this.LoadableType.Assembly + "," + this.LoadableType.Type;
            }
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; every field keeps its default
        /// until a serializer or caller fills it.
        /// </summary>
        public DeviceDefinitionViewObject()
        {
        }

        /// <summary>
        /// Constructor. Initializes all properties.
        /// </summary>
        public DeviceDefinitionViewObject(string strAssembly, string strType, string strName, string strDescription, Guid trackFilterTemplateGuid, bool bUpgradable,
                                            Guid guid, string strNamespace,
                                           MsgFieldDictEntryViewObject[] arrMsgFieldDict, CommandViewObject[] arrCommands, ProfileViewObject[] arrProfiles,
                                           MsgFieldDictScriptViewObject[] arrMsgFieldDictScripts, DeviceDefinitionMetaFieldBag[] arrDevDefMetaFields,
                                           MsgFieldDictTripDefinitionViewObject tripDefinition)
        {
            this.LoadableType = new LoadableTypeViewObject(strAssembly, strType);
            this.Name = strName;
            this.Description = strDescription;
            this.TrackFilterSettingsGuid = trackFilterTemplateGuid;
            this.Upgradable = bUpgradable;
            // The namespace has no field of its own; it is stored only inside the message field
            // dictionary, together with the entries and scripts.
            this.MessageFieldDictionary = new MsgFieldDictViewObject(strNamespace, arrMsgFieldDict, arrMsgFieldDictScripts);
            this.Commands = arrCommands;
            this.Profiles = arrProfiles;
            this.Guid = guid;
            this.MetaFields = arrDevDefMetaFields;
            this.TripDefinition = tripDefinition;
        }
    }
}
