/*
 * Abstract base for geocoding providers; subclasses supply Geocode, ReverseGeocode and Name. Load
 * copies the type ID, provider ID and URL from a loadable type record when those fields exist.
 * Geocoder.SetContext hands each provider the shared GeocodeContext through SetContext, which
 * subclasses read via Context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Privitix.Reflection;

namespace Privitix.Geo.Geocoding {

	/// <summary>
	/// GeocodeProvider.
	/// </summary>
	[BaseType]
	public abstract class GeocoderProvider : ILoadable {

		private GeocodeContext m_context = null;
		private int m_iTypeId;
		private int m_iId;
		private string m_strUrl;

        /// <summary>
        /// Set for internal use only
        /// </summary>
		public void SetContext(GeocodeContext context) {
			m_context = context;
		}

		protected GeocodeContext Context {
			get { return m_context; }
		}

		public abstract GeocodeResult Geocode(string strQuery);
		public abstract ReverseGeocodeResult ReverseGeocode(List<Position> positions);

        /// <summary>
        /// Calls the provider only when the field is in the supported list; otherwise returns a
        /// default struct whose Locations and map are null.
        /// </summary>
        public virtual ReverseGeocodeResult ReverseGeocode(List<Position> positions, string field)
        {
            ReverseGeocodeResult geoRes = new ReverseGeocodeResult();

            if (GetSupportedFields().Contains(field))
            {
                geoRes = ReverseGeocode(positions);
            }
            
            return geoRes;
        }

		/// <summary>
		/// Name of provider.
		/// </summary>
		public abstract string Name { get; }

		#region Supported Attributes functions

		/// <summary>
		/// This function returns all the attribute/fields supported by the geocoding provider
		/// </summary>
        public virtual ReadOnlyCollection<string> GetSupportedFields()
        {
            // Built lazily once per instance; a subclass can override this method or assign
            // m_Supports itself to change the list.
            if (m_Supports == null)
            {
                m_Supports = new ReadOnlyCollection<string>(new List<string>(new string[] { "Position", "CountryName", "CityName", "PostalCodeNumber", "StreetBox", "StreetName", "StreetNumber", "Address", "AdministrativeAreaName", "SubAdministrativeAreaName" }));
            }
            return m_Supports;
        }
        protected ReadOnlyCollection<string> m_Supports = null;

		#endregion
        
		public virtual void Load(LoadableType loadableType) {
			m_iTypeId = loadableType.ID;

			// Missing fields leave Id at 0 and Url null.
			if (loadableType.ContainsField("geocoder_provider_id")) {
				m_iId = loadableType.GetInteger("geocoder_provider_id");
			}

			if (loadableType.ContainsField("provider_url")) {
				m_strUrl = loadableType.GetString("provider_url");
			}
		}

		public virtual void Install(LoadableType loadableType) { }
		public virtual void Upgrade(LoadableType loadableType) { }

		public virtual List<Type> Dependencies {
			get { return null; }
		}

		public int TypeId {
			get { return m_iTypeId; }
		}

		public int Id {
			get { return m_iId; }
		}

		/// <summary>
		/// Geocoder reads this on cache providers and treats the value "cluster" as a signal to
		/// continue with a randomly chosen later provider.
		/// </summary>
		public virtual string Url {
			get { return m_strUrl; }
			set { m_strUrl = value; }
		}
	}
}
