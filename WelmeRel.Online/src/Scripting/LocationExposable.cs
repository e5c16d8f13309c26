/*
 * Read-only script view of one reverse-geocoding location. Each property returns the matching
 * field from the wrapped location at the moment it is read. The location must be non-null before
 * any property is read, because no getter checks it. GeocodingExposable creates this object only
 * when a lookup returns exactly one location.
 */
using Privitix.Geo;

namespace WelmeRel.Online.Scripting
{
	[EditorDescription("location object for reverse geocoding result.")]
	public class LocationExposable : Exposable
	{
        private Location m_location;

		public LocationExposable(Location location)
		{
			m_location = location;
		}

		[EditorDescription(" The name of the country.")]
		public string countryName
		{
			get { return m_location.CountryName; }
		}

		[EditorDescription("The name of the city.")]
		public string cityName
		{
			get { return m_location.CityName; }
		}

		[EditorDescription("Postal code")]
		public string postalCodeNumber
		{
			// Returned as a string, so leading zeros and letters in postal codes are kept.
			get { return m_location.PostalCodeNumber; }
		}

		[EditorDescription("Street box.")]
		public string streetBox
		{
			get { return m_location.StreetBox; }
		}

		[EditorDescription("The name of the street.")]
		public string streetName
		{
			get { return m_location.StreetName; }
		}

		[EditorDescription("The number of the street.")]
		public string streetNumber
		{
			get { return m_location.StreetNumber; }
		}

		[EditorDescription("This value is often a concatenation of values such as street name, number, postal code, city etc.")]
		public string address
		{
			// Returned as stored. It is not assembled from the separate street and city fields.
			get { return m_location.Address; }
		}

		[EditorDescription("The administrative area name. This could for example be the state level.")]
		public string administrativeAreaName
		{
			get { return m_location.AdministrativeAreaName; }
		}

		[EditorDescription("The sub-administrative area name. This could for example be the county level.")]
		public string subAdministrativeAreaName
		{
			get { return m_location.SubAdministrativeAreaName; }
		}

		[EditorDescription("Indicates a named point of interest.")]
		public string poi
		{
			// The script name poi maps to the location's PointOfInterest.
			get { return m_location.PointOfInterest; }
		}

		[EditorDescription("Decription")]
		public string description
		{
			get { return m_location.Description; }
		}
	}
}
