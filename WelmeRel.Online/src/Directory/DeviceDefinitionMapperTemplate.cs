using Privitix.DAO;
using Privitix.Directory;
using Privitix.Message;
using WelmeRel.Online.Message;
using NLog;
using System.Collections.Generic;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Class managing a DeviceDefinitionMapperTemplate that per DeviceDefinition defines a mapping.
    /// </summary>
    public class DeviceDefinitionMapperTemplate : DeviceDefinitionMapper
    {
        static private Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Create a new group specific Mapper based on the template
        /// 
        /// This function should be updated when new child objects are added to the DeviceDefinitionMapper class.
        /// </summary>
        /// <param name="group">Group template should be created under</param>
        /// <returns>Group specific mapper</returns>
        public virtual DeviceDefinitionMapper Create(Group group)
        {
            // Only this template's fields are read; it is not modified or stored here.
            m_nlog.Info("Create new Default From Template Mapper = {0}", this);

            DeviceDefinitionMapper mapperNew = new DeviceDefinitionMapper();

            // The new mapper belongs to the given group but keeps this template's name and device
            // definition, so one template can produce one mapper per group.
            mapperNew.GroupId = group.ID;
            mapperNew.Name = Name;
            mapperNew.DeviceDefinitionId = DeviceDefinitionId;

            // Add FieldEntries
            foreach (MessageFieldDictionaryEntry entry in FieldEntries)
            {
                // Each entry is rebuilt through the new mapper's factory instead of being reused,
                // so the copy owns its entries and none are shared with the template.
                MessageFieldDictionaryEntry entryNew = mapperNew.NewFieldEntry(entry.InMessageField, entry.OutMessageField, entry.Multiplicator, entry.Constant, entry.SaveChangesOnly);
                mapperNew.AddFieldEntry(entryNew);
            }

            // Add Scripts
            foreach (MessageFieldDictionaryScript entry in Scripts)
            {
                MessageFieldDictionaryScript entryNew = mapperNew.NewScript(entry.OutMessageField, entry.Script);
                mapperNew.AddScript(entryNew);
            }

            // Add TripPropertyEntries.
            if (TripDefinition.Type == TripDefinitionType.GpsMovement)
            {
                MessageFieldDictionaryTripDefinition entryNew = mapperNew.NewTripDefinition(null,
                                                                                            TripDefinition.Type,
                                                                                            TripDefinition.ExtendedIdle,
                                                                                            TripDefinition.MinimumIdleTime);
                mapperNew.AddTripDefinition(entryNew);
            }
            else
            {
                MessageFieldDictionaryTripDefinition entryNew = mapperNew.NewTripDefinition(TripDefinition.OutMessageField.Value,
                                                                                            TripDefinition.Type,
                                                                                            TripDefinition.ExtendedIdle,
                                                                                            TripDefinition.MinimumIdleTime);
                mapperNew.AddTripDefinition(entryNew);
            }

            // Store whole structure.
            mapperNew.Update();

            m_nlog.Info("Default Mapper = {0} created.", mapperNew);

            return mapperNew;
        }

        /// <summary>
        /// Make sure shared device mapper templates are not shared.
        /// 
        /// Shared device mapper templates are templates that are referenced by more than one device definition.
        /// The first device definition keeps the template, every other device definition gets its own clone of it.
        /// </summary>
        public static void FixSharedDeviceMapperTemplates()
        {
            // Keys are compared by item ID, so templates loaded separately for different device
            // definitions still group together when they share an ID.
            Dictionary<DeviceDefinitionMapperTemplate, List<DeviceDefinition>> dictInfo = new Dictionary<DeviceDefinitionMapperTemplate, List<DeviceDefinition>>(new ItemIDEqualityComparer<DeviceDefinitionMapperTemplate>());

            DeviceDefinitionReader deviceDefReader = new DeviceDefinitionReader();
            List<DeviceDefinition> listDeviceDefs = new List<DeviceDefinition>(deviceDefReader.LoadAll());

            // Update dictionary with device mapper templates and which device mapper templates they are used by.
            foreach (DeviceDefinition deviceDefinition in listDeviceDefs)
            {
                // Definitions that do not support the mapper or have no template are skipped and
                // never receive a clone.
                if (deviceDefinition.SupportDeviceMapper && deviceDefinition.DeviceMessageMapperTemplate != null)
                {
                    DeviceDefinitionMapperTemplate mapperTemplate = deviceDefinition.DeviceMessageMapperTemplate;

                    List<DeviceDefinition> listUsedByDeviceDefinitions = null;

                    // Check if we already have added this template.
                    if (dictInfo.ContainsKey(mapperTemplate))
                    {
                        listUsedByDeviceDefinitions = dictInfo[mapperTemplate];
                    }
                    else
                    {
                        listUsedByDeviceDefinitions = new List<DeviceDefinition>();
                        dictInfo.Add(mapperTemplate, listUsedByDeviceDefinitions);
                    }

                    // Add deviceDefinition info (Used by).
                    listUsedByDeviceDefinitions.Add(deviceDefinition);
                }
            }

            // Check dictionary if any device mapper template has been used by more than one device definition, 
            // that is the first deviceDefinition should have it's deviceMapperTemplateID reference changed.
            foreach (KeyValuePair<DeviceDefinitionMapperTemplate, List<DeviceDefinition>> kvpair in dictInfo)
            {
                DeviceDefinitionMapperTemplate mapperTemplate = kvpair.Key;
                List<DeviceDefinition> listUserByDeviceDefinitions = kvpair.Value;

                if (listUserByDeviceDefinitions.Count > 1)
                {
                    // The first definition in LoadAll order keeps the original template; with
                    // three definitions sharing it, the first keeps it and the other two each get
                    // a clone.
                    int nFirstDeviceDefinitionID = listUserByDeviceDefinitions[0].ID;

                    // The template's owner is rewritten only when it points elsewhere, so a second
                    // run leaves it untouched.
                    if (mapperTemplate.DeviceDefinitionId != nFirstDeviceDefinitionID)
                    {
                        m_nlog.Error("Fixing shared device mapper template (MapperTemplate {0}: changing DeviceDefinitionID {1} -> {2})", mapperTemplate.ID, mapperTemplate.DeviceDefinitionId, nFirstDeviceDefinitionID);
                        mapperTemplate.DeviceDefinitionId = nFirstDeviceDefinitionID;
                        mapperTemplate.Update();
                    }

                    // Clone shared device mapper template for every item except first one.
                    for (int i = 1; i < listUserByDeviceDefinitions.Count; i++)
                    {
                        DeviceDefinition deviceDef = listUserByDeviceDefinitions[i];

                        // Create the device message mapper template that will have a deviceDefinition as a 
                        // reference and deviceDefinition should keep a reference to the device message mapper
                        // template.
                        DeviceDefinitionMapperTemplate mapperTemplateClone = new DeviceDefinitionMapperTemplate();

                        mapperTemplateClone.Name = mapperTemplate.Name;
                        mapperTemplateClone.Description = mapperTemplate.Description;

                        // The clone gets its entries, scripts and trip definition copied the same
                        // way Create copies them for a group mapper.
                        foreach (MessageFieldDictionaryEntry entry in mapperTemplate.FieldEntries)
                        {
                            MessageFieldDictionaryEntry entryClone = mapperTemplateClone.NewFieldEntry(entry.InMessageField, entry.OutMessageField, entry.Multiplicator, entry.Constant, entry.SaveChangesOnly);
                            mapperTemplateClone.AddFieldEntry(entryClone);
                        }

                        foreach (MessageFieldDictionaryScript entry in mapperTemplate.Scripts)
                        {
                            MessageFieldDictionaryScript entryClone = mapperTemplateClone.NewScript(entry.OutMessageField, entry.Script);
                            mapperTemplateClone.AddScript(entryClone);
                        }

                        // As in Create, OutMessageField is read only when the trip type is not
                        // GpsMovement.
                        if (mapperTemplate.TripDefinition.Type == TripDefinitionType.GpsMovement)
                        {
                            MessageFieldDictionaryTripDefinition entryClone = mapperTemplateClone.NewTripDefinition(null,
                                                                                                                    mapperTemplate.TripDefinition.Type,
                                                                                                                    mapperTemplate.TripDefinition.ExtendedIdle,
                                                                                                                    mapperTemplate.TripDefinition.MinimumIdleTime);
                            mapperTemplateClone.AddTripDefinition(entryClone);
                        }
                        else
                        {
                            MessageFieldDictionaryTripDefinition entryClone = mapperTemplateClone.NewTripDefinition(mapperTemplate.TripDefinition.OutMessageField.Value,
                                                                                                                    mapperTemplate.TripDefinition.Type,
                                                                                                                    mapperTemplate.TripDefinition.ExtendedIdle,
                                                                                                                    mapperTemplate.TripDefinition.MinimumIdleTime);
                            mapperTemplateClone.AddTripDefinition(entryClone);
                        }

                        // Set reference
                        mapperTemplateClone.DeviceDefinitionId = deviceDef.ID;
                        // The clone is stored first so it has an ID before the device definition
                        // is pointed at it.
                        mapperTemplateClone.Update();

                        m_nlog.Error("Fixing shared device mapper template (created MapperTemplate {0} as clone of {1})", mapperTemplateClone.ID, mapperTemplate.ID);

                        // Now set device definition to have device message mapper template.
                        m_nlog.Error("Fixing shared device mapper template (DeviceDefinition {0} : changing MapperTemplateID {1} -> {2})", deviceDef.ID, deviceDef.DeviceMessageMapperTemplateID, mapperTemplateClone.ID);
                        deviceDef.DeviceMessageMapperTemplateID = mapperTemplateClone.ID;
                        // If this update fails, the clone is already stored while the definition
                        // still refers to the shared template.
                        deviceDef.Update();
                    }
                }
            }
        }
    }
}
