/*
 * Builds ready-to-use geocoders for an application and reads and writes the geocoder language key
 * and address format template settings. GetGeocoderByApplicationId loads the application's
 * geocoders, keeps the first and attaches a GeocodeContext built from the application ID, the
 * resolved template and the language. Geocoder methods throw InvalidOperationException while no
 * context is set, so geocoders should be obtained here. The getters look for an application-level
 * property, then the site-level one under instance 1, then a built-in default. The setters
 * validate their input and save through one shared helper.
 */
using System;
using System.Collections.Generic;
using Privitix.Configuration;
using Privitix.Directory;

namespace Privitix.Geo.Geocoding
{
    public class GeocoderFactory
    {
        /// <summary>
        /// Shared instance; the factory keeps no per-instance state, so GeocoderPool creating its
        /// own instances behaves the same.
        /// </summary>
        private static GeocoderFactory m_factory = new GeocoderFactory();

        public static GeocoderFactory Factory { get { return m_factory; } }
        
        public Geocoder GetGeocoderByApplicationId(int iAppId)
        {
            // The language key is resolved before the lookup, so the property read happens even
            // when no geocoder exists.
            return GetGeocoderByApplicationId(iAppId, GetApplicationGeocoderLanguageKey(iAppId));
        }

        public Geocoder GetGeocoderByApplicationId(int iAppId, string strLanguage)
        {
            GeocoderReader dao = new GeocoderReader();
            List<Geocoder> lstGeocoders = dao.GetByApplicationId(iAppId);
            // Only the first geocoder is used; a null or empty list makes this return null with no
            // context set.
            Geocoder geocoder = (lstGeocoders != null && lstGeocoders.Count >= 1) ? lstGeocoders[0] : null;

            if (geocoder != null) {
                GeocodeContext context = new GeocodeContext(iAppId, GetApplicationGeocoderAddressFormatTemplate(iAppId), strLanguage);
                // SetContext also passes the same context to every provider in the geocoder's
                // list.
                geocoder.SetContext(context);
            }

            return geocoder;
        }

        public string GetApplicationGeocoderLanguageKey(int iApplicationID)
        {
            PropertyManager propertyManager = new PropertyManager();
            // Returned when neither an application nor a site property exists.
            string strLanguageKey = "en";

            /*Use the application key language*/
            PropertyItem pi = propertyManager.GetPropertyItem(SettingsKeys.GEOCODER_LANGUAGE_KEY, "Application", iApplicationID);

            if (pi != null) {
                // A value that is not a string makes the result null here rather than "en", and
                // the site level is then not consulted.
                strLanguageKey = pi.Value as string;
            } else {
                /*Use the sitewide key if no key is applied to the specific application*/
                pi = propertyManager.GetPropertyItem(SettingsKeys.GEOCODER_LANGUAGE_KEY, "Site", 1);

                if (pi != null) {
                    strLanguageKey = pi.Value as string;
                }
            }

            return strLanguageKey;
        }

        public void SetApplicationGeocoderLanguageKey(int iApplicationID, string strGeocoderLanguageKey)
        {
            if (iApplicationID <= 0) {
                throw new ArgumentException("Application ID must be greater than zero");
            }

            if (string.IsNullOrEmpty(strGeocoderLanguageKey)) {
                throw new ArgumentException("Geocoder language key can not be null or empty");
            }

            // Stored as a string property with no default value.
            m_SetPropertyItemByNameNamespaceInstanceID(SettingsKeys.GEOCODER_LANGUAGE_KEY, "Application", iApplicationID, strGeocoderLanguageKey, null, typeof(string));
        }

        public void SetSiteGeocoderLanguageKey(string strGeocoderLanguageKey)
        {
            if (string.IsNullOrEmpty(strGeocoderLanguageKey)) {
                throw new ArgumentException("Geocoder language key can not be null or empty");
            }

            m_SetPropertyItemByNameNamespaceInstanceID(SettingsKeys.GEOCODER_LANGUAGE_KEY, "Site", 1, strGeocoderLanguageKey, null, typeof(string));
        }

        public string GetSiteGeocoderLanguageKey()
        {
            // Site level only; unlike the application getter there is nothing to fall back to
            // except "en".
            string strLanguageKey = "en";
            PropertyManager propertyManager = new PropertyManager();

            /*Use the sitewide key if no key is applied to the specific application*/
            PropertyItem pi = propertyManager.GetPropertyItem(SettingsKeys.GEOCODER_LANGUAGE_KEY, "Site", 1);

            if (pi != null) {
                strLanguageKey = pi.Value as string;
            }

            return strLanguageKey;
        }

        public string GetApplicationGeocoderAddressFormatTemplate(int iApplicationID)
        {
            string strAddressFormatTemplate = "[ADDRESS]";
            PropertyManager propertyManager = new PropertyManager();

            /*Use the application key language*/
            PropertyItem pi = propertyManager.GetPropertyItem(SettingsKeys.GEOCODER_ADDRESS_FORMAT_TEMPLATE, "Application", iApplicationID);

            if (pi != null) {
                // As with the language key, a non-string value gives null and skips the site
                // lookup.
                strAddressFormatTemplate = pi.Value as string;
            } else {
                /*Use the sitewide key if no key is applied to the specific application*/
                pi = propertyManager.GetPropertyItem(SettingsKeys.GEOCODER_ADDRESS_FORMAT_TEMPLATE, "Site", 1);

                if (pi != null) {
                    strAddressFormatTemplate = pi.Value as string;
                }
            }

            return strAddressFormatTemplate;
        }

        public string GetSiteGeocoderAddressFormatTemplate()
        {
            string strAddressFormatTemplate = "[ADDRESS]";
            PropertyManager propertyManager = new PropertyManager();

            /*Use the sitewide key if no key is applied to the specific application*/
            PropertyItem pi = propertyManager.GetPropertyItem(SettingsKeys.GEOCODER_ADDRESS_FORMAT_TEMPLATE, "Site", 1);

            if (pi != null) {
                strAddressFormatTemplate = pi.Value as string;
            }

            return strAddressFormatTemplate;
        }

        public void SetApplicationGeocoderAddressFormatTemplate(int iApplicationID, string strAddressFormatTemplate)
        {
            if (iApplicationID <= 0) {
				throw new ArgumentException("Application ID must be greater than zero");
            }

            if (string.IsNullOrEmpty(strAddressFormatTemplate)) {
				throw new ArgumentException("Geocoding address format template not be null or empty");
            }

            m_SetPropertyItemByNameNamespaceInstanceID(SettingsKeys.GEOCODER_ADDRESS_FORMAT_TEMPLATE, "Application", iApplicationID, strAddressFormatTemplate, null, typeof(string));
        }

        public void SetSiteGeocoderAddressFormatTemplate(string strAddressFormatTemplate)
        {
            if (string.IsNullOrEmpty(strAddressFormatTemplate)) {
				throw new ArgumentException("Geocoding address format template not be null or empty");
            }

            m_SetPropertyItemByNameNamespaceInstanceID(SettingsKeys.GEOCODER_ADDRESS_FORMAT_TEMPLATE, "Site", 1, strAddressFormatTemplate, null, typeof(string));
        }

        /// <summary>
        /// Common save path: rejects a non-positive instance ID or a null value, builds the
        /// property metadata from name, namespace, default and type, wraps the value and saves it
        /// under the instance. An empty string passes these checks; the public setters reject it
        /// first.
        /// </summary>
        private void m_SetPropertyItemByNameNamespaceInstanceID(string strName, string strNamespace, int iInstanceID, object oValue, object oDefaultValue, Type type)
        {
            if (iInstanceID <= 0) {
                throw new ArgumentException("Instance ID must be greater than zero");
            }

            if (oValue == null) {
                throw new ArgumentException("Value can not be null");
            }

            PropertyManager propertyManager = new PropertyManager();
            PropertyMeta meta = new PropertyMeta(strName, strNamespace, oDefaultValue, type);
            PropertyItem item = new PropertyItem(oValue, meta);

            propertyManager.SavePropertyItem(iInstanceID, item);
        }
    }
}
