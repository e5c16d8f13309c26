/*
 * Passes a geofence tag's geofence IDs, visibility flag, geocoding flag and colour straight
 * through to its DAO, on top of the fields TagWriter handles. The properties keep no state of
 * their own: each getter and setter goes to the DAO cast from DaoBaseObject, so SetDAO must have
 * stored that DAO before any property is used. Template export writes the base data, then one GUID
 * reference per geofence ID, then the two flags and the colour. Import reads the same elements
 * back and turns each GUID into a current geofence ID. GeofenceTag and ToTag copy the writer's
 * current values into GeofenceTag snapshots.
 */
using System;
using System.Collections.Generic;

using Privitix.ObjectEvent;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Geofence;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Persistent geofence tag that adds geofence membership, visibility, colour and geocoding use
    /// to TagWriter.
    /// </summary>
    public class GeofenceTagWriter : Privitix.Directory.TagWriter, Privitix.Scripting.IScriptAppReferable
    {
        /// <summary>
        /// Setting UseInGeocoding writes to the DAO, so the DAO must already be in place when this
        /// constructor body runs.
        /// </summary>
        public GeofenceTagWriter()
        {
            // New tags are used in geocoding unless that is turned off.
            UseInGeocoding = true;
        }

        protected override void SetDAO()
        {
            // The DAO property casts to GeofenceTagWriterDAOSQL, so the factory must return that
            // type here.
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetGeofenceTagWriterDAO());
        }        

        /// <summary>
        /// Returns the DAO's own list, so adding to it changes what gets saved, as import does.
        /// </summary>
        public List<int> GeofencesIDs
        {
            get
            {                
                return DAO.GeofenceIDs;
            }            
        }

        public bool AlwaysVisible
        {
            get
            {
                return DAO.AlwaysVisible;
            }
            set
            {
                DAO.AlwaysVisible = value;
            }
        }

        public bool UseInGeocoding
        {
            get
            {
                return DAO.UseInGeocoding;
            }
            set
            {
                DAO.UseInGeocoding = value;
            }
        }

        public string Color
        {
            get
            {
                return DAO.Color;
            }
            set
            {
                DAO.Color = value;
            }
        }

        protected WelmeRel.Online.Directory.DAO.GeofenceTagWriterDAOSQL DAO
        {
            get
            {
                // The cast throws an InvalidCastException if SetDAO stored any other DAO type.
                return (WelmeRel.Online.Directory.DAO.GeofenceTagWriterDAOSQL)this.DaoBaseObject;
            }
        }

        /// <summary>
        /// Full snapshot including visibility and colour.
        /// </summary>
        public GeofenceTag GeofenceTag
        {
            get
            {
                return new GeofenceTag(this.ID, this.Name, this.Description, this.ApplicationID, this.GeofencesIDs, this.AlwaysVisible, this.UseInGeocoding, this.Color);
            }
        }

        public GeofenceTag ToTag()
        {
            // Leaves AlwaysVisible false and Color at its default whatever is stored.
            return new GeofenceTag(this.ID, this.Name, this.Description, this.ApplicationID, this.GeofencesIDs, this.UseInGeocoding);
        }


        #region IObjectXML Members

        public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            // Each geofence ID is written as a GUID reference inside this wrapper element, which
            // ImportObjectDataXML selects again as ggs:GeofencesIDs/ggs:GeofenceIDRef.
            writer.WriteStartElement("GeofencesIDs");
            foreach (int geofenceID in GeofencesIDs)
            {
                // An instance is created only to get the concrete geofence type name used to key
                // the GUID.
                WelmeRel.Online.Geofence.Geofence Geofence = (WelmeRel.Online.Geofence.Geofence)Privitix.DAO.BOItem.CreateBoItem("geofence", "geofence_id", geofenceID);
                Guid GeofenceIDGuid = context.GetGuid(geofenceID, Geofence.GetType().FullName, true);
                writer.WriteValue("GeofenceIDRef", GeofenceIDGuid);
            }
            writer.WriteEndElement();
            writer.WriteValue("AlwaysVisible", AlwaysVisible);
            writer.WriteValue("UseInGeocoding", UseInGeocoding);
            writer.WriteValue("Color", Color);
        }

        public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            // Resolved IDs are appended to the DAO's existing list, which is not cleared first.
            // For example, a list already holding 5 plus a node that resolves to 5 ends up holding
            // 5 twice.
            foreach (Privitix.Templating.TemplateXmlNode GeofenceIDNode in node.SelectNodes("ggs:GeofencesIDs/ggs:GeofenceIDRef"))
            {
                // Unresolved geofence references are silently dropped.
                Privitix.DAO.BOItem Geofence = context.GetRef(new Guid(GeofenceIDNode.ReadValue<string>()), true);
                if (Geofence != null)
                {
                    GeofencesIDs.Add(Geofence.ID);
                }
            }            
            // These three values are read by element name after the geofence list, matching the
            // names that export writes.
            AlwaysVisible = node.ReadValue<bool>("AlwaysVisible");
            UseInGeocoding = node.ReadValue<bool>("UseInGeocoding");
            Color = node.ReadValue<string>("Color");
        }

        #endregion

        #region IScriptAppReferable Members

        public string FriendlyTypeName
        {
            get
            {
                // Fixed display name for scripting, the same for every instance.
                return "Geofence Tag";
            }
        }

        #endregion
    }
}
