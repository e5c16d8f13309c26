/*
 * Models a geocoded place as a position plus address parts (country, areas, city, postal code,
 * street, box, neighborhood, point of interest) and turns it into display text, XML and a compact
 * pipe-joined string. Location cannot change after construction except for Address, and every
 * constructor ends in the one that takes an ID and a neighborhood. When no text was stored,
 * FormattedResult renders the Address template through FormatResult. FormatResult rewrites
 * bracketed variable names into upper-cased property names and hands them to a ScriptParser over
 * an ObjectPropertyResolver, while Resolve and SupportedVariables answer the underscore-style
 * names directly for a TemplateParser. LocationBuilder is the mutable counterpart: it copies a
 * Location, reads and writes a flat XML form with separate coordinate elements, and ToLocation
 * produces a new Location with ID zero and no stored formatted text.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;

using Privitix.Serialization;
using Privitix.Functional;
using Privitix.Text;
namespace Privitix.Geo
{
	[XmlRoot("Location", IsNullable = false)]
	[Serialize("loc")]
	public class Location : IXmlSerializable, ITemplateResolver
	{
		/// <summary>
		/// Zero for every Location built without an explicit ID, including every Location that
		/// LocationBuilder.ToLocation returns.
		/// </summary>
		private long m_ID = 0;
		/// <summary>
		/// Can stay null through the constructors; Equals and both WriteXml methods read from it,
		/// while GetHashCode maps null to 0.
		/// </summary>
		private Position m_Position = null;
		private string m_strCountryName = null;
		private string m_strAdministrativeAreaName = null;
		private string m_strSubAdministrativeAreaName = null;
		private string m_strCityName = null;
		private string m_strPostalCodeNumber = null;
		private string m_strStreetName = null;
		private string m_strStreetNumber = null;
		private string m_strStreetBox = null;
		private string m_strAddress = null;
		/// <summary>
		/// Null means no text was stored, so the FormattedResult getter renders the Address
		/// template on demand and ToString falls back to Address. An empty string counts as stored
		/// and is returned as it is.
		/// </summary>
		private string m_strFormattedResult = null;
		private string m_strPointOfInterest = null;
		private string m_strDescription = null;
		/// <summary>
		/// Zero unless one of the constructors that take iCategoryID is used.
		/// </summary>
		private int m_iCategoryID = 0;
		private string m_strNeighborhood = null;

		/// <summary>
		/// Only the constructor with dtRevision sets this; every other path, including
		/// ToFormattedResultLocation, leaves it at default(DateTime).
		/// </summary>
		private DateTime _dtRevision;

		public Location()
		{
		}

		/// <summary>
		/// The convenience constructors from here down forward to the full constructor, passing 0
		/// for the ID and the category and null for every field they do not take.
		/// </summary>
		public Location(Position position, string strCountryName, string strCityName, string strPostalCodeNumber,
		                string strStreetName, string strStreetNumber, string strStreetBox, string strAddress)
			: this(0, position, strCountryName, strCityName, strPostalCodeNumber, strStreetName, strStreetNumber,
				   strStreetBox,  strAddress, null, null, null, null, 0)
		{
		}

		public Location(Position position, string strCountryName, string strCityName, string strPostalCodeNumber,
		                string strStreetName, string strStreetNumber, string strStreetBox, string strAddress, string strAdministrativeAreaName, string strSubAdministrativeAreaName)
			: this(0, position, strCountryName, strCityName, strPostalCodeNumber, strStreetName, strStreetNumber,
				   strStreetBox, strAddress, strAdministrativeAreaName, strSubAdministrativeAreaName, null, null, 0)
		{
		}

		public Location(Position position, string strCountryName, string strCityName, string strPostalCodeNumber,
		                string strStreetName, string strStreetNumber, string strStreetBox, string strAddress, string strAdministrativeAreaName, string strSubAdministrativeAreaName,
		                string strPointOfInterest, string strDescription, int iCategoryID)
			: this(0, position, strCountryName, strCityName, strPostalCodeNumber, strStreetName, strStreetNumber,
				   strStreetBox, strAddress, strAdministrativeAreaName, strSubAdministrativeAreaName, strPointOfInterest, strDescription, iCategoryID)
		{
		}

		public Location(Position position, string strCountryName, string strCityName, string strPostalCodeNumber,
		                string strStreetName, string strStreetNumber, string strStreetBox, string strAddress, string strAdministrativeAreaName, string strSubAdministrativeAreaName,
		                string strPointOfInterest, string strDescription, int iCategoryID, string strFormattedResult)
			: this(0, position, strCountryName, strCityName, strPostalCodeNumber, strStreetName, strStreetNumber,
				   strStreetBox, strAddress, strAdministrativeAreaName, strSubAdministrativeAreaName, strPointOfInterest, strDescription, iCategoryID, strFormattedResult, null)
		{
		}
		public Location( Position position, string strCountryName, string strCityName, string strPostalCodeNumber,
			string strStreetName, string strStreetNumber, string strStreetBox, string strAddress, string strAdministrativeAreaName, string strSubAdministrativeAreaName,
			string strPointOfInterest, string strDescription, int iCategoryID, string strFormattedResult, string strNeighborhood )
			: this( 0, position, strCountryName, strCityName, strPostalCodeNumber, strStreetName, strStreetNumber,
				strStreetBox, strAddress,strAdministrativeAreaName, strSubAdministrativeAreaName,
				strPointOfInterest, strDescription, iCategoryID, strFormattedResult, strNeighborhood )
		{
		}

		/// <summary>
		/// Chains through the 15-argument overload, which in turn adds a null neighborhood before
		/// reaching the full constructor.
		/// </summary>
		public Location(long iID, Position position, string strCountryName, string strCityName, string strPostalCodeNumber,
		                string strStreetName, string strStreetNumber, string strStreetBox, string strAddress, string strAdministrativeAreaName, string strSubAdministrativeAreaName,
		                string strPointOfInterest, string strDescription, int iCategoryID)
			: this(iID, position, strCountryName, strCityName, strPostalCodeNumber, strStreetName, strStreetNumber,
				   strStreetBox,  strAddress, strAdministrativeAreaName, strSubAdministrativeAreaName, strPointOfInterest, strDescription, iCategoryID, null)
		{
		}

		public Location(long iID, Position position, string strCountryName, string strCityName, string strPostalCodeNumber,
		                string strStreetName, string strStreetNumber, string strStreetBox, string strAddress, string strAdministrativeAreaName, string strSubAdministrativeAreaName,
		                string strPointOfInterest, string strDescription, int iCategoryID, string strFormattedResult)
			: this(iID, position, strCountryName, strCityName, strPostalCodeNumber, strStreetName, strStreetNumber,
				   strStreetBox, strAddress, strAdministrativeAreaName, strSubAdministrativeAreaName, strPointOfInterest, strDescription, iCategoryID, strFormattedResult, null)
		{
		}

		/// <summary>
		/// The only constructor that assigns the fields; every other overload ends here. Values are
		/// stored as passed, with no null checks or trimming, so null parts stay null and later
		/// read as empty variables in Resolve.
		/// </summary>
		public Location(long iID, Position position, string strCountryName, string strCityName, string strPostalCodeNumber,
		                string strStreetName, string strStreetNumber, string strStreetBox, string strAddress, string strAdministrativeAreaName, string strSubAdministrativeAreaName,
						string strPointOfInterest, string strDescription, int iCategoryID, string strFormattedResult, string strNeighborhood )
		{
			m_ID = iID;
			m_Position = position;
			m_strCountryName = strCountryName;
			m_strCityName = strCityName;
			m_strPostalCodeNumber = strPostalCodeNumber;
			m_strStreetName = strStreetName;
			m_strStreetNumber = strStreetNumber;
			m_strStreetBox = strStreetBox;
			m_strAddress = strAddress;
			m_strAdministrativeAreaName = strAdministrativeAreaName;
			m_strSubAdministrativeAreaName = strSubAdministrativeAreaName;
			m_strPointOfInterest = strPointOfInterest;
			m_strDescription = strDescription;
			m_iCategoryID = iCategoryID;
			m_strFormattedResult = strFormattedResult;
			m_strNeighborhood = strNeighborhood;
		}

		/// <summary>
		/// Sets the revision stamp after the full constructor has run; no other constructor writes
		/// _dtRevision.
		/// </summary>
		public Location(long iID, Position position, string strCountryName, string strCityName, string strPostalCodeNumber,
						string strStreetName, string strStreetNumber, string strStreetBox, string strAddress, string strAdministrativeAreaName, string strSubAdministrativeAreaName,
						string strPointOfInterest, string strDescription, int iCategoryID, string strFormattedResult, string strNeighborhood, DateTime dtRevision )
			: this( iID, position, strCountryName, strCityName, strPostalCodeNumber, strStreetName, strStreetNumber,
				   strStreetBox,  strAddress, strAdministrativeAreaName, strSubAdministrativeAreaName, strPointOfInterest, strDescription, iCategoryID, strFormattedResult, strNeighborhood )
		{
			_dtRevision = dtRevision;
		}

		#region Properties

		/// <summary>
		/// Gets or sets the location's ID
		/// </summary>
		[Serialize("id")]
		public long ID
		{
			get{ return m_ID;}
			// Setters on Location are private, so a Location keeps its values after construction,
			// apart from Address. The pipe-string setter reaches these setters from inside the
			// class.
			private set{ m_ID = value;}
		}

		/// <summary>
		/// Gets or sets the location's position
		/// </summary>
		[Serialize(Name="pos")]
		public Position Position
		{
			get{ return m_Position;}
			private set{ m_Position = value;}
		}

		/// <summary>
		/// Gets or sets the location's country name
		/// </summary>
		[Serialize(Name = "countryName")]
		public string CountryName
		{
			get{ return m_strCountryName;}
			private set{ m_strCountryName = value;}
		}
		
		/// <summary>
		/// Gets or sets the location's city name
		/// </summary>
		[Serialize(Name = "cityName")]
		public string CityName
		{
			get{ return m_strCityName;}
			private set{ m_strCityName = value;}
		}
		
		/// <summary>
		/// Gets or sets the location's postal code
		/// </summary>
		[Serialize(Name = "postalCodeNumber")]
		public string PostalCodeNumber
		{
			get{ return m_strPostalCodeNumber;}
			private set{ m_strPostalCodeNumber = value;}
		}
		
		/// <summary>
		/// Gets or sets the location's streetBox
		/// </summary>
		[Serialize(Name = "streetBox")]
		public string StreetBox
		{
			get{ return m_strStreetBox;}
			private set{ m_strStreetBox = value;}
		}
		
		/// <summary>
		/// Gets or sets the location's streetName
		/// </summary>
		[Serialize(Name = "streetName")]
		public string StreetName
		{
			get{ return m_strStreetName;}
			private set{ m_strStreetName = value;}
		}
		
		/// <summary>
		/// Gets or sets the location's street number
		/// </summary>
		[Serialize(Name = "streetNumber")]		
		public string StreetNumber
		{
			get{ return m_strStreetNumber;}
			private set{ m_strStreetNumber = value;}
		}
				
		/// <summary>
		/// Gets or sets the location's address string
		/// </summary>
		[Serialize(Name = "address")]
		public string Address
		{
			get{ return m_strAddress;}
			// The only public setter, so Address can be replaced after construction. While no
			// formatted text is stored, this also changes what FormattedResult returns, because
			// that getter renders the text again on each read.
			set{ m_strAddress = value;}
		}

		/// <summary>
		/// Gets or sets the Locations AdministrativeAreaName (State, Province)
		/// </summary>
		[Serialize(Name="administrativeAreaName")]
		public string AdministrativeAreaName
		{
			get { return m_strAdministrativeAreaName; }
			private set { m_strAdministrativeAreaName = value; }
		}

		/// <summary>
		/// Gets or sets the Locations SubAdministrativeAreaName (County, District)
		/// </summary>
		[Serialize(Name="subAdministrativeAreaName")]
		public string SubAdministrativeAreaName
		{
			get { return m_strSubAdministrativeAreaName; }
			private set { m_strSubAdministrativeAreaName = value; }
		}

		/// <summary>
		/// Gets or sets the Locations points of interest name
		/// </summary>
		[Serialize(Name="pointOfInterest")]
		public string PointOfInterest
		{
			get { return m_strPointOfInterest; }
			private set { m_strPointOfInterest = value; }
		}

		/// <summary>
		/// Gets or sets the Locations POI description
		/// </summary>
		[Serialize(Name="description")]
		public string Description
		{
			get { return m_strDescription; }
			private set { m_strDescription = value; }
		}

		/// <summary>
		/// Gets or sets the type of Neighborhood. Neighborhood is an area of a city or town lived in by a community of people, in the US this is most
		/// commonly known as parish, Neighborhoods are related to American english.
		/// </summary>
		[Serialize( Name="neighborhood" )]
		public string Neighborhood
		{
			get { return m_strNeighborhood; }
			private set { m_strNeighborhood = value; }
		}

		/// <summary>
		/// Gets or sets the Locations categoryType
		/// </summary>
		[Serialize(Name="categoryId")]
		public int CategoryID
		{
			get { return m_iCategoryID; }
			private set { m_iCategoryID = value; }
		}

		/// <summary>
		/// Gets or sets the Locations formattedResult
		/// </summary>
		/// <value>
		/// Only returns value if m_strFormattedResult is not null, i.e., has been set in constructor or by this setter.
		/// Otherwise builds formatted using the template Address.
		/// </value>
		[Serialize(Name="formattedResult")]
		public string FormattedResult {
			get {
				string s = null;
				// With no stored text and an Address of "12 Main St",
				// ToFormattedResultLocation("[Address]") upper-cases the template to "[ADDRESS]",
				// resolves it against this object and builds a copy whose stored text is the
				// result. Reading the copy's property takes the else branch, so the call does not
				// recurse further. Nothing is cached: each read with a null field builds a new
				// Location and parses the template again.
				if( m_strFormattedResult == null) {
					// build formatted result from Address
					var location = ToFormattedResultLocation( "[Address]" );
					s = location.FormattedResult;
				} else {
					// just return what we have
					s = m_strFormattedResult;
				}
				return s;
			}
			private set { m_strFormattedResult = value; }
		}


		public DateTime Revision {
			get { return _dtRevision; }
		}

		#endregion Properties

		/// <summary>
		/// Two Locations are equal when their positions are equal. Names, ID, category and revision
		/// are ignored, so two differently labelled entries at one point compare equal. A null
		/// argument or one that is not a Location gives false.
		/// </summary>
		public override bool Equals(Object obj)
		{
			bool fEqual = false;
			Location location = obj as Location;

			if(location != null)
				fEqual = this.Position.Equals(location.Position);

			return fEqual;
		}
		
		/// <summary>
		/// Kept consistent with Equals, and a Location without a position hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			// The hash follows the position, matching Equals.
			return m_Position != null ? m_Position.GetHashCode() : 0;
		}

		#region string output converters

		/// <summary>
		/// Returns a formatted result
		/// </summary>
		public override string ToString()
		{
			// Unlike the FormattedResult getter, this reads only the stored field and never runs a
			// template. The order is stored text, then Address, then object's default ToString,
			// which is the type's full name.
			string formattedResult = m_strFormattedResult;
			if (formattedResult == null)
			{
				formattedResult = Address;
			}

			if (formattedResult == null)
			{
				formattedResult = base.ToString();
			}

			return formattedResult;
		}

		#endregion string output converters
		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			throw new Exception("ReadXml is not implemented.");
		}

		/// <summary>
		/// Writes a nested Location element: the position's own XML first, then ten named string
		/// elements in a fixed order. ID, point of interest, description, category, formatted
		/// result and revision are not written, and the element order differs from
		/// LocationBuilder.WriteXml.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Location");
			// Requires a non-null position; the Position type writes its own markup at this point.
			m_Position.WriteXml(writer);
			writer.WriteStartElement("CountryName");
			writer.WriteString(CountryName);
			writer.WriteEndElement();
			writer.WriteStartElement("AdministrativeAreaName");
			writer.WriteString(AdministrativeAreaName);
			writer.WriteEndElement();
			writer.WriteStartElement("SubAdministrativeAreaName");
			writer.WriteString(SubAdministrativeAreaName);
			writer.WriteEndElement();
			writer.WriteStartElement("CityName");
			writer.WriteString(CityName);
			writer.WriteEndElement();
			writer.WriteStartElement("PostalCodeNumber");
			writer.WriteString(PostalCodeNumber);
			writer.WriteEndElement();
			writer.WriteStartElement("StreetName");
			writer.WriteString(StreetName);
			writer.WriteEndElement();
			writer.WriteStartElement("StreetNumber");
			writer.WriteString(StreetNumber);
			writer.WriteEndElement();
			writer.WriteStartElement("StreetBox");
			writer.WriteString(StreetBox);
			writer.WriteEndElement();
			writer.WriteStartElement("Address");
			writer.WriteString(Address);
			writer.WriteEndElement();
			writer.WriteStartElement("Neighborhood");
			writer.WriteString(Neighborhood);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		#endregion
		/// <summary>
		/// Formats a result, e.g. converts "[STREET_NAME], [CITY_NAME] [STREET_NUMBER]" into the street name, city name and street number of this location.
		/// </summary>
		public string FormatResult( string strResultFormatTemplate, char[] charsTrimStartEnd )
		{
			// Starts empty, so a null or empty template returns "" without reaching the parser.
			string strFormattedResult = "";


			if( !string.IsNullOrEmpty( strResultFormatTemplate ) )
			{
				// The whole template is upper-cased before substitution, so literal text is
				// upper-cased too: "[STREET_NAME] near [CITY_NAME]" becomes "[STREETNAME] NEAR
				// [CITYNAME]". Variable names are therefore case-insensitive, and the names left
				// after rewriting must be this class's property names in upper case.
				string strTemplate = m_ReplaceTemplateVariableNamesWithPropertyNames( strResultFormatTemplate );

				// The parser resolves variables through an ObjectPropertyResolver that wraps this
				// instance rather than through Resolve below, and the names it receives are the
				// rewritten, property-style ones.
				ObjectPropertyResolver resolver = new ObjectPropertyResolver( this );
				Privitix.Text.ScriptParser parser = new Privitix.Text.ScriptParser( resolver );
				strFormattedResult = parser.ParseExpression( strTemplate );

				// And finally trim start & end (comma's and whitespaces) to get rid of empty variables mixed with existing variables and separators.
				strFormattedResult = strFormattedResult.Trim();
				// After whitespace is trimmed, characters from charsTrimStartEnd are stripped from
				// both ends. With { ' ', ',' }, a result of ", Springfield" from an empty street
				// part becomes "Springfield". Only the ends are touched, so a doubled separator in
				// the middle stays. A null or empty array trims whitespace only, which is how
				// String.TrimStart and TrimEnd behave.
				strFormattedResult = strFormattedResult.TrimStart( charsTrimStartEnd );
				strFormattedResult = strFormattedResult.TrimEnd( charsTrimStartEnd );

			}

			return strFormattedResult;
		}



		/// <summary>
		/// Does exactly as the name says.
		/// </summary>
		public Location ToFormattedResultLocation(  string strResultFormatTemplate )
		{
			// A null template is rejected with ArgumentException. An empty template is allowed and
			// yields a copy whose formatted text is empty.
			if( strResultFormatTemplate == null )
				throw new ArgumentException( "Parameter strResultFormatTemplate can not be null" );
			
			// Commas and spaces are the separators trimmed from both ends of the rendered text.
			string strFormattedResult = FormatResult( strResultFormatTemplate, new char[] { ' ', ',' } );
			if( strFormattedResult == null )
				strFormattedResult = "";

			// Returns a new Location and leaves this one unchanged. The copy keeps the ID and all
			// address parts, but not the revision stamp, because it uses the 16-argument
			// constructor. Its stored formatted text is non-null, so FormattedResult on the copy
			// returns that text directly.
			return new Location( ID, Position, CountryName, CityName, PostalCodeNumber, StreetName, StreetNumber, StreetBox, Address,
								AdministrativeAreaName, SubAdministrativeAreaName, PointOfInterest, Description, CategoryID, strFormattedResult, Neighborhood );
		}


		#region ITemplateResolver implementation

		/// <summary>
		/// Resolves underscore-style variable names for a TemplateParser. The name is upper-cased
		/// first, so "city_name" and "City_Name" both match CITY_NAME. Unknown names, and known
		/// names whose property is null, both yield a variable holding an empty string, so the
		/// parser never receives null from here.
		/// </summary>
		public TemplateVariable Resolve( TemplateParser p, string strVariable )
		{

			strVariable = strVariable.ToUpperInvariant();

			TemplateVariable variable = new TemplateVariable( strVariable, string.Empty, typeof( string ) );

			switch( strVariable )
			{
				case "POSITION":
					if( Position != null )
						variable = new TemplateVariable( strVariable, Position.ToString(), typeof( string ) );
					break;
				case "COUNTRY_NAME":
					if( CountryName != null )
						variable = new TemplateVariable( strVariable, CountryName, typeof( string ) );
					break;
				case "ADMINISTRATIVE_AREA_NAME":
					if( AdministrativeAreaName != null )
						variable = new TemplateVariable( strVariable, AdministrativeAreaName, typeof( string ) );
					break;
				case "SUB_ADMINISTRATIVE_AREA_NAME":
					if( SubAdministrativeAreaName != null )
						variable = new TemplateVariable( strVariable, SubAdministrativeAreaName, typeof( string ) );
					break;
				case "CITY_NAME":
					if( CityName != null )
						variable = new TemplateVariable( strVariable, CityName, typeof( string ) );
					break;
				case "POSTAL_CODE_NUMBER":
					if( PostalCodeNumber != null )
						variable = new TemplateVariable( strVariable, PostalCodeNumber, typeof( string ) );
					break;
				case "STREET_NAME":
					if( StreetName != null )
						variable = new TemplateVariable( strVariable, StreetName, typeof( string ) );
					break;
				case "STREET_NUMBER":
					if( StreetNumber != null )
						variable = new TemplateVariable( strVariable, StreetNumber, typeof( string ) );
					break;
				case "STREET_BOX":
					if( StreetBox != null )
						variable = new TemplateVariable( strVariable, StreetBox, typeof( string ) );
					break;
				case "ADDRESS":
					if( Address != null )
						variable = new TemplateVariable( strVariable, Address, typeof( string ) );
					break;
				case "POINT_OF_INTEREST":
					if( PointOfInterest != null )
						variable = new TemplateVariable( strVariable, PointOfInterest, typeof( string ) );
					break;
				case "DESCRIPTION":
					if( Description != null )
						variable = new TemplateVariable( strVariable, Description, typeof( string ) );
					break;
				case "NEIGHBORHOOD":
					if( Neighborhood != null )
						variable = new TemplateVariable( strVariable, Neighborhood, typeof( string ) );
					break;
			}	//	end switch

			return variable;
		}

		/// <summary>
		/// Builds a fresh list on every read. It holds the same thirteen names the Resolve switch
		/// handles, each with an empty value and string type, so a caller can change the returned
		/// list without affecting this object.
		/// </summary>
		public List<TemplateVariable> SupportedVariables
		{
			get
			{
				List<TemplateVariable> listVars = new List<TemplateVariable>();

				listVars.Add( new TemplateVariable( "POSITION", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "COUNTRY_NAME", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "ADMINISTRATIVE_AREA_NAME", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "SUB_ADMINISTRATIVE_AREA_NAME", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "CITY_NAME", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "POSTAL_CODE_NUMBER", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "STREET_NAME", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "STREET_NUMBER", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "STREET_BOX", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "ADDRESS", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "POINT_OF_INTEREST", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "DESCRIPTION", string.Empty, typeof( string ) ) );
				listVars.Add( new TemplateVariable( "NEIGHBORHOOD", string.Empty, typeof( string ) ) );

				return listVars;
			}
		}
		#endregion ITemplateResolver implementation

		/// <summary>
		/// Replaces template variable names with property names. F.e, COUNTRY_NAME is replaced with COUNTRYNAME.
		/// </summary>
		private string m_ReplaceTemplateVariableNamesWithPropertyNames( string strFormatTemplate )
		{
			// Upper-cases first so the replacements below match whatever case the template used,
			// then maps each underscore name to the property name without underscores. [ADDRESS],
			// [DESCRIPTION], [NEIGHBORHOOD] and [POSITION] already equal their upper-cased
			// property names and pass through untouched. Only bracketed forms are replaced, so a
			// bare CITY_NAME outside brackets stays as written.
			string strRet = strFormatTemplate.ToUpperInvariant();

			strRet = strRet.Replace( "[COUNTRY_NAME]", "[COUNTRYNAME]" );
			strRet = strRet.Replace( "[ADMINISTRATIVE_AREA_NAME]", "[ADMINISTRATIVEAREANAME]" );
			strRet = strRet.Replace( "[SUB_ADMINISTRATIVE_AREA_NAME]", "[SUBADMINISTRATIVEAREANAME]" );
			strRet = strRet.Replace( "[CITY_NAME]", "[CITYNAME]" );
			strRet = strRet.Replace( "[POSTAL_CODE_NUMBER]", "[POSTALCODENUMBER]" );
			strRet = strRet.Replace( "[STREET_NAME]", "[STREETNAME]" );
			strRet = strRet.Replace( "[STREET_NUMBER]", "[STREETNUMBER]" );
			strRet = strRet.Replace( "[STREET_BOX]", "[STREETBOX]" );
			strRet = strRet.Replace( "[POINT_OF_INTEREST]", "[POINTOFINTEREST]" );

			return strRet;
		}

        /// <summary>
        /// MST property Special Properties pipe separated string
        /// </summary>
		public string _GetSpecialPropertiesPipeSeparatedString()
		{
			// Packs the sub-administrative area and the neighborhood into "area|neighborhood", the
			// layout _SetSpecialPropertiesPipeSeparatedString reads back. Trailing pipes are cut
			// from the area: "District|" with neighborhood "Old Town" gives "District|Old Town",
			// not "District||Old Town", which on reading would set the neighborhood to an empty
			// string. string.Join writes null entries as empty, so two nulls give "|".
			return string.Join( "|", new string[] {
				SubAdministrativeAreaName != null ? SubAdministrativeAreaName.TrimEnd( '|' ) : SubAdministrativeAreaName,
				Neighborhood
			} );
		}

        /// <summary>
        /// MST property Special Properties pipe separated string
        /// </summary>
		public void _SetSpecialPropertiesPipeSeparatedString( string strJoinedVal )
		{
			// Null or empty input leaves both fields unchanged. "|" is not empty: it splits into
			// two empty segments and sets both fields to empty strings rather than null.
			if( string.IsNullOrEmpty( strJoinedVal ) )
				return;

			string[ ] vs = strJoinedVal.Split( '|' );

			// The order of the setters fixes the segment layout: index 0 is the sub-administrative
			// area and index 1 the neighborhood. The lambdas are declared inside Location, so they
			// can use the private setters.
			Functional.Action< Location, string >[ ] segmentSetters =
			    {
			    	(a,val)=>{ a.SubAdministrativeAreaName = val; },
			    	(a,val)=>{ a.Neighborhood = val; },
			    };

			// Only as many segments as there are setters are applied. "A | B | C" sets "A" and "B"
			// after trimming and ignores "C", while "A" alone sets the area and leaves the
			// neighborhood as it was.
			for( int i = 0; i < System.Math.Min( vs.Length, segmentSetters.Length ); i++ )
			{
				segmentSetters[ i ]( this, vs[ i ].Trim() );
			}
		}
	}   // end class Location

    /// <summary>
    /// Mutable staging object for a Location. Fields are set one by one, copied from an existing
    /// Location or read from XML, and ToLocation then builds the Location. It carries no ID,
    /// formatted text or revision.
    /// </summary>
    public class LocationBuilder
    {
        /// <summary>
        /// Holds a Position created by the setter from the given coordinates, never the caller's
        /// own instance.
        /// </summary>
        Position m_Position = null;
        string m_strCountryName = null;
        string m_strAdministrativeAreaName = null;
        string m_strSubAdministrativeAreaName = null;
        string m_strCityName = null;
        string m_strPostalCodeNumber = null;
        string m_strStreetName = null;
        string m_strStreetNumber = null;
        string m_strStreetBox = null;
        string m_strAddress = null;
        string m_strPointOfInterest = null;
        string m_strDescription = null;
        int m_iCategoryID = 0;
        string m_strNeighborhood = null;

        public LocationBuilder()
        {
        }

        /// <summary>
        /// LocationBuilder constructor initialized by a Location object instance
        /// </summary>
        public LocationBuilder( Location location )
        {
            // Requires location.Position to be non-null, because the Position setter reads its
            // coordinates. ID, FormattedResult and Revision are not copied, so a round trip
            // through ToLocation gives ID 0 and renders the formatted text again from Address.
            this.Position = location.Position;
            CountryName = location.CountryName;
            CityName = location.CityName ;
            PostalCodeNumber = location.PostalCodeNumber;
            StreetName = location.StreetName;
            StreetNumber = location.StreetNumber;
            StreetBox = location.StreetBox;
            Address = location.Address;
            AdministrativeAreaName = location.AdministrativeAreaName;
            SubAdministrativeAreaName = location.SubAdministrativeAreaName;
            PointOfInterest = location.PointOfInterest;
            Description = location.Description;
            CategoryID = location.CategoryID;
            Neighborhood = location.Neighborhood;
        }

        /// <summary>
        /// Returns a Location object instance after the contents of the building instance.
        /// </summary>
        public Location ToLocation()
        {
            // Passes null as the formatted text, so the new Location's FormattedResult is rendered
            // from Address when read. The ID is 0, because this overload supplies it.
            return new Location( m_Position, m_strCountryName, m_strCityName,
                m_strPostalCodeNumber, m_strStreetName, m_strStreetNumber,
                m_strStreetBox, m_strAddress, m_strAdministrativeAreaName,
                m_strSubAdministrativeAreaName, m_strPointOfInterest,
                m_strDescription, m_iCategoryID, null, m_strNeighborhood );
        }

        #region Properties

        /// <summary>
        /// Gets or sets the location's position
        /// </summary>
        public Position Position
        {
            get { return this.m_Position; }
            // Copies the coordinates into a new Position in longitude, latitude, altitude order. A
            // null value throws here, because its properties are read.
            set { this.m_Position = new Position( value.Longitude, value.Latitude, value.Altitude ); }
        }

        /// <summary>
        /// Gets or sets the location's country name
        /// </summary>
        public string CountryName
        {
            get { return m_strCountryName; }
            set { m_strCountryName = value; }
        }

        /// <summary>
        /// Gets or sets the location's city name
        /// </summary>
        public string CityName
        {
            get { return m_strCityName; }
            set { m_strCityName = value; }
        }

        /// <summary>
        /// Gets or sets the location's postal code
        /// </summary>
        public string PostalCodeNumber
        {
            get { return m_strPostalCodeNumber; }
            set { m_strPostalCodeNumber = value; }
        }

        /// <summary>
        /// Gets or sets the location's streetBox
        /// </summary>
        public string StreetBox
        {
            get { return m_strStreetBox; }
            set { m_strStreetBox = value; }
        }

        /// <summary>
        /// Gets or sets the location's streetName
        /// </summary>
        public string StreetName
        {
            get { return m_strStreetName; }
            set { m_strStreetName = value; }
        }

        /// <summary>
        /// Gets or sets the location's street number
        /// </summary>		
        public string StreetNumber
        {
            get { return m_strStreetNumber; }
            set { m_strStreetNumber = value; }
        }

        /// <summary>
        /// Gets or sets the location's address string
        /// </summary>
        public string Address
        {
            get { return m_strAddress; }
            set { m_strAddress = value; }
        }

        /// <summary>
        /// Gets or sets the Locations AdministrativeAreaName (State, Province)
        /// </summary>
        public string AdministrativeAreaName
        {
            get { return m_strAdministrativeAreaName; }
            set { m_strAdministrativeAreaName = value; }
        }

        /// <summary>
        /// Gets or sets the Locations SubAdministrativeAreaName (County, District)
        /// </summary>
        public string SubAdministrativeAreaName
        {
            get { return m_strSubAdministrativeAreaName; }
            set { m_strSubAdministrativeAreaName = value; }
        }

        /// <summary>
        /// Gets or sets the Locations points of interest name
        /// </summary>
        public string PointOfInterest
        {
            get { return m_strPointOfInterest; }
            set { m_strPointOfInterest = value; }
        }

        /// <summary>
        /// Gets or sets the Locations POI description
        /// </summary>
        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = value; }
        }

        /// <summary>
        /// Gets or sets the Locations Neighborhood
        /// </summary>
        public string Neighborhood
        {
            get { return m_strNeighborhood; }
            set { m_strNeighborhood = value; }
        }

        /// <summary>
        /// Gets or sets the Locations categoryType
        /// </summary>
        public int CategoryID
        {
            get { return m_iCategoryID; }
            set { m_iCategoryID = value; }
        }
        #endregion Properties

        #region IXmlSerializable Members

        public void ReadXml( XmlReader xmlReader )
        {
            // Coordinates start at 0.0, so a Longitude, Latitude or Altitude element missing from
            // the input becomes zero in the final Position.
            double dblLatitude = 0.0;
            double dblLongitude = 0.0;
            double dblAltitude = 0.0;

            // The do-while handles the node the reader is already on before advancing, so reading
            // works from the Location element or from inside it. Elements are matched by local
            // name, so their order does not matter, and unknown names are skipped. The loop ends
            // at the closing Location element or when the reader runs out of nodes.
            do
            {
                if( xmlReader.NodeType == XmlNodeType.Element )
                {
                    if( xmlReader.LocalName == "Address" )
                    {
                        // ReadString returns the element's text content and moves the reader on;
                        // an empty element gives an empty string rather than null.
                        Address = xmlReader.ReadString();
                    }
                    else if( xmlReader.LocalName == "AdministrativeAreaName" )
                    {
                        AdministrativeAreaName = xmlReader.ReadString();
                    }
                    else if( xmlReader.LocalName == "CityName" )
                    {
                        CityName = xmlReader.ReadString();
                    }
                    else if( xmlReader.LocalName == "CountryName" )
                    {
                        CountryName = xmlReader.ReadString();
                    }
                    else if( xmlReader.LocalName == "PostalCodeNumber" )
                    {
                        PostalCodeNumber = xmlReader.ReadString();
                    }
                    else if( xmlReader.LocalName == "StreetBox" )
                    {
                        StreetBox = xmlReader.ReadString();
                    }
                    else if( xmlReader.LocalName == "StreetName" )
                    {
                        StreetName = xmlReader.ReadString();
                    }
                    else if( xmlReader.LocalName == "StreetNumber" )
                    {
                        StreetNumber = xmlReader.ReadString();
                    }
                    else if( xmlReader.LocalName == "SubAdministrativeAreaName" )
                    {
                        SubAdministrativeAreaName = xmlReader.ReadString();
                    }
                    else if( xmlReader.LocalName == "Longitude" )
                    {
                        // Parsed with the invariant culture to match WriteXml, so "4.35" reads the
                        // same under every machine locale. Text that is not a number throws
                        // FormatException and ends the read.
                        dblLongitude = double.Parse( xmlReader.ReadString(), NumberFormatInfo.InvariantInfo );
                    }
                    else if( xmlReader.LocalName == "Latitude" )
                    {
                        dblLatitude = double.Parse( xmlReader.ReadString(), NumberFormatInfo.InvariantInfo );
                    }
                    else if( xmlReader.LocalName == "Altitude" )
                    {
                        dblAltitude = double.Parse( xmlReader.ReadString(), NumberFormatInfo.InvariantInfo );
                    }
                    else if( xmlReader.LocalName == "Neighborhood" )
                    {
                        Neighborhood = xmlReader.ReadString();
                    }
                }
                else if( xmlReader.NodeType == XmlNodeType.EndElement )
                {
                    if( xmlReader.LocalName == "Location" )
                        break;
                }
            } while( xmlReader.Read() );

            // The position is built once after the loop, because the three coordinates can arrive
            // in any order; it goes through the setter, which stores its own instance.
            this.Position = new Position( dblLongitude, dblLatitude, dblAltitude );
        }

        public void WriteXml( XmlWriter writer )
        {
            // Writes a flat Location element: ten string elements, then the three coordinates.
            // Position must be set, because its values are read unconditionally.
            writer.WriteStartElement( "Location" );
            writer.WriteElementString( "Address", Address );
            writer.WriteElementString( "AdministrativeAreaName", AdministrativeAreaName );
            writer.WriteElementString( "CityName", CityName );
            writer.WriteElementString( "CountryName", CountryName );
            writer.WriteElementString( "PostalCodeNumber", PostalCodeNumber );
            writer.WriteElementString( "StreetBox", StreetBox );
            writer.WriteElementString( "StreetName", StreetName );
            writer.WriteElementString( "StreetNumber", StreetNumber );
            writer.WriteElementString( "SubAdministrativeAreaName", SubAdministrativeAreaName );
            writer.WriteElementString( "Neighborhood", Neighborhood );

            // Invariant formatting keeps the decimal separator a '.', so ReadXml, which parses
            // with the same culture, reads the value back unchanged.
            writer.WriteElementString( "Longitude", Position.Longitude.ToString( NumberFormatInfo.InvariantInfo ) );
            writer.WriteElementString( "Latitude", Position.Latitude.ToString( NumberFormatInfo.InvariantInfo ) );
            writer.WriteElementString( "Altitude", Position.Altitude.ToString( NumberFormatInfo.InvariantInfo ) );

            writer.WriteEndElement();
        }

        #endregion IXmlSerializable Members        



        /// <summary>
        /// MST property Special Properties pipe separated string
        /// </summary>
        public void _SetSpecialPropertiesPipeSeparatedString( string strJoinedVal )
        {
            // Mirrors Location's method of the same name, but writes through this builder's public
            // setters. Segment 0 is the sub-administrative area and segment 1 the neighborhood,
            // each trimmed. Null or empty input changes nothing, and extra segments are ignored.
            if( string.IsNullOrEmpty( strJoinedVal ) )
                return;

            string[] vs = strJoinedVal.Split( '|' );

            Functional.Action<LocationBuilder, string>[] segmentSetters =
                {
			    	(b,val)=>{ b.SubAdministrativeAreaName = val; },
			    	(b,val)=>{ b.Neighborhood = val; },
			    };

            for( int i = 0; i < System.Math.Min( vs.Length, segmentSetters.Length ); i++ )
            {
                segmentSetters[i]( this, vs[i].Trim() );
            }
        }

    }   // end class  LocationBuilder
}
