/*
 * Editable geocoder record backed by a writer DAO. LoadDefault reads the site's default geocoder
 * ID and loads that record when the ID is positive, swallowing NotFoundException so the object
 * just stays empty. Name and Description return null until a record is loaded. Update saves and,
 * once the transaction commits, clears GeocoderPool so pooled geocoders, including mirrored
 * copies, are rebuilt from the new data.
 */
using System.Collections.Generic;
using System.Data;
using Privitix.Collections;
using Privitix.Directory;
using Privitix.DAO;

namespace Privitix.Geo.Geocoding {
    /// <summary>
    /// Geocoder
    /// Name of geocoder. Must be unique.
    /// </summary>
    public class GeocoderWriter : BOItem {

        /// <summary>
        /// Constructor
        /// </summary>
        public GeocoderWriter()
		{
            SetDaoObject(Privitix.Geo.Geocoding.DAO.GeocodingDAOFactory.GetDAOFactory().GetGeocoderWriterDAO());
        }

        public void LoadByName(string strName) 
        {
            DAO.LoadByName(strName);
        }

        public void LoadDefault()
        {
            SiteSettings ss = new SiteSettings();
            ss.LoadByNamespace(Settings.WelmeRelServerNamespace);
            // Falls back to 0 when the setting is absent, and zero or negative IDs skip loading
            // entirely.
            int SetGeocoderID = (int)ss.GetValue(SettingsKeys.DEFAULT_GEOCODER, null, typeof(int), 0);
            if(SetGeocoderID > 0)
            {
                try { LoadByID(SetGeocoderID); }
                catch(NotFoundException) { }
            }
        }

        public List<int> ApplicationIds 
        {
            get { return DAO.ApplicationIds; }
        }

        public List<GeocoderProvider> Providers 
        {
            get { return DAO.Providers; }
        }

        public string Name 
        {
            get 
            {
                string result = null;
                // Avoids reading fields from an unloaded record; null means nothing is loaded yet.
                if (!DAO.IsBaseEmpty) 
                    result = DAO.Name;
                return result;
            }
            set 
            {
                DAO.Name = value;
            }
        }

        public string Description
        {
            get 
            {
                string result = null;
                if (!DAO.IsBaseEmpty)
                    result = DAO.Description;
                return result;
            }
            set 
            {
                DAO.Description = value;
            }
        }

        /// <summary>
        /// Get casted DAO.
        /// </summary>
        /// <remarks>
        /// Needed if there are some special methods that can be used in DAO.
        /// </remarks>
		protected DAO.GeocoderWriterDAOSQL DAO {
            get { return (DAO.GeocoderWriterDAOSQL)DaoBaseObject; }
        }

        public Dictionary<string, PropertyItem> Properties 
        {
            get { return DAO.Properties; }
            set { DAO.Properties = value; }
        }

        public override void Update()
        {
            base.Update();
            // Runs when the transaction finishes; on failure the pool keeps its geocoders, since
            // the stored data did not change.
            TransactionDoneHelper.OnTransactionDone(delegate(Transaction transaction, bool success) {
                if (success) 
                    GeocoderPool.GetPool().Clear();
            });
        }
    }
}
