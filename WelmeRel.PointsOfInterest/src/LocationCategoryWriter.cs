/*
 * Edits a location category on top of the Geo base writer. Every added setting is forwarded to a
 * LocationCategoryWriterDAO that the constructor installs. ApplicationID falls back to the current
 * session's application when none is stored. Update saves through the base class and then signals
 * an object event unless importing. ExportObjectDataXML writes the settings and the application's
 * template GUID for template export.
 */
namespace WelmeRel.PointsOfInterest
{
    using System;
    using Privitix;
    using Privitix.Directory;
    using Privitix.DAO;
    using Privitix.ObjectEvent;
    using Privitix.Geo;
    using Privitix.Templating;

    using System.Data.SqlClient;

    using WelmeRel.PointsOfInterest.DAO;

    public class LocationCategoryWriter : Privitix.Geo.LocationCategoryWriter, IApplicationAwarePublisher
    {
        public LocationCategoryWriter()
            : base()
        {
            // The DAO is replaced here so that the cast in LocationDAO succeeds for every property
            // accessor.
            SetDaoObject(new LocationCategoryWriterDAO());
        }

        #region Properties

        protected virtual LocationCategoryWriterDAO LocationDAO
        {
            get
            {
                // If DaoBaseObject held any other DAO type, this cast would throw
                // InvalidCastException.
                return (LocationCategoryWriterDAO)DaoBaseObject;
            }
        }

        public int MinZoom
        {
            get
            {
                return LocationDAO.MinZoom;
            }
            set
            {
                LocationDAO.MinZoom = value;
            }
        }

        public int MaxZoom
        {
            get
            {
                return LocationDAO.MaxZoom;
            }
            set
            {
                LocationDAO.MaxZoom = value;
            }
        }

        public string IconSrc
        {
            get
            {
                return LocationDAO.IconSrc;
            }
            set
            {
                LocationDAO.IconSrc = value;

            }
        }

        public string IconSrcActive
        {
            get
            {
                return LocationDAO.IconSrcActive;
            }
            set
            {
                LocationDAO.IconSrcActive = value;
            }
        }

        public int CustomFieldTemplateID
        {
            get { return LocationDAO.CustomFieldTemplateID; }
            set { LocationDAO.CustomFieldTemplateID = value; }
        }

        public int ApplicationID
        {
            get
            {
                // A stored value of 0 or less means not set. For example, stored 0 with session
                // application 7 returns 7, and with no current session it returns 0. The setter
                // always stores the raw value.
                if (LocationDAO.ApplicationID > 0)
                    return LocationDAO.ApplicationID;
                else
                {
                    Session s = null;

                    if (Session.TryGetCurrentSession(out s))
                    {
                        return s.ApplicationID;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            set
            {
                LocationDAO.ApplicationID = value;
            }
        }

        public int GeocodingTolerance
        {
            get { return LocationDAO.GeocodingTolerance; }
            set { LocationDAO.GeocodingTolerance = value; }
        }

        public AddressOptions GeocodingAddressOptions
        {
            get { return LocationDAO.GeocodingAddressOptions; }
            set { LocationDAO.GeocodingAddressOptions = value; }
        }

        #endregion

        #region Struct

        public LocationCategoryBag ToBag()
        {
            // The bag takes ApplicationID from the getter, so the session fallback applies, and it
            // stores the address options as an int.
            return new LocationCategoryBag(ID, this.Name, MinZoom, MaxZoom, IconSrc, IconSrcActive, ApplicationID, GeocodingTolerance, (int)GeocodingAddressOptions, CustomFieldTemplateID);
        }
        #endregion

        public void Clear(int iCategoryID)
        {
            LocationDAO.Clear(iCategoryID);
        }

        public int GetApplicationID()
        {
            return ApplicationID;
        }

        public override void Update()
        {
            // IsNew is read before base.Update, so the event reports whether the category was new
            // before this save.
            bool bNew = IsNew;

            base.Update();

            // No event is signalled while importing.
            if (!Importing)
            {
                ObjectEventManager oem = new ObjectEventManager();
                // Each signal carries a freshly generated GUID and the new flag.
                oem.Signal(this, "Update", new object[] { Guid.NewGuid(), bNew });
            }
        }

        public override bool TemplateSkipObject
        {
            get
            {
                return false;
            }
        }

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteStartElement("LocationCategory");
            writer.WriteValue("CategoryName", this.Name);
            writer.WriteValue("MinZoom", this.MinZoom.ToString());
            writer.WriteValue("MaxZoom", this.MaxZoom.ToString());
            writer.WriteValue("IconSrc", this.IconSrc);
            writer.WriteValue("IconSrcActive", this.IconSrcActive);
            // Zoom levels are written as strings, and tolerance and options as numbers, with the
            // options converted to their int flag value.
            writer.WriteValue("GeocodingTolerance", GeocodingTolerance);
            writer.WriteValue("GeocodingAddressOptions", (int)GeocodingAddressOptions);

            TemplateBag tagApplication = null;

            // The getter's session fallback applies here too. ApplicationGuid is written only if
            // an ID above 0 exists and a template of the vehicle tracker application type is found
            // for it.
            if (ApplicationID > 0)
            {
                tagApplication = new TemplateManager().GetTemplateByObject(ApplicationID, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
                if (tagApplication != null)
                {
                    writer.WriteValue("ApplicationGuid", tagApplication.TemplateGuid);
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// The values are bit flags and can be combined, e.g. Distance | Bearing gives 6, while
        /// None is 0.
        /// </summary>
        [FlagsAttribute]
        public enum AddressOptions
        {
            None = 0x0000,
            Distance = 0x0002,
            Bearing = 0x0004      
        }
    }
}
