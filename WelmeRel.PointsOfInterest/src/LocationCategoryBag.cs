/*
 * A serializable value type carrying one location category's display, zoom, icon, application,
 * custom-field and geocoding settings, each exposed as a read-write property over a private field.
 * Every property carries a Serialize attribute, most with an explicit key and the two geocoding
 * ones without. Because it is a struct, each assignment or collection read yields a copy, so
 * setting Editable or EditableLocations on a copy leaves the stored value unchanged.
 */
namespace WelmeRel.PointsOfInterest
{
	using System;
	using Privitix;

	using Privitix.Serialization;

	[SerializeAttribute]
	public struct LocationCategoryBag : IBORepresentation
	{

        #region Constructor(s)

		/// <summary>
		/// Same as the full constructor with the application name left empty.
		/// </summary>
		public LocationCategoryBag(int iLocationCategoryID, string strCategoryName, int iMinZoom, int iMaxZoom, string strIconSrc, string strIconSrcActive, int iApplicationID, int iGCTolerance, int iGCAddressOptions, int iCustomFieldTemplateID) : this(iLocationCategoryID, strCategoryName, iMinZoom, iMaxZoom, strIconSrc, strIconSrcActive, iApplicationID, string.Empty, iGCTolerance, iGCAddressOptions, iCustomFieldTemplateID)
		{
		}

		/// <summary>
		/// Arguments are stored as given, with no checks, so a minimum zoom above the maximum or a
		/// null name or icon path is kept as is.
		/// </summary>
		public LocationCategoryBag(int iLocationCategoryID, string strCategoryName, int iMinZoom, int iMaxZoom, string strIconSrc, string strIconSrcActive, int iApplicationID, string strApplicationName, int iGCTolerance, int iGCAddressOptions, int iCustomFieldTemplateID)
		{
			m_iLocationCategoryID = iLocationCategoryID;
			m_strCategoryName = strCategoryName;
			m_iMinZoom = iMinZoom;
			m_iMaxZoom = iMaxZoom;
			m_strIconSrc = strIconSrc;
			m_strIconSrcActive = strIconSrcActive;
			// The raw value is stored even when zero or negative; the session fallback happens
			// only when ApplicationID is read, so a bag built with 0 still reports a real
			// application later.
			m_iApplicationID = iApplicationID;
			m_strApplicationName = strApplicationName;
			// Edit rights always start false; readers set them per session after building the bag.
			m_bEditable = false;
			m_bEditableLocations = false;
			m_iGCTolerance = iGCTolerance;
			m_iGCAddressOption = iGCAddressOptions;
			// The plural parameter iGCAddressOptions lands in the singular field
			// m_iGCAddressOption, which GeocodingAddressOptions exposes.
			m_customFieldTemplateID = iCustomFieldTemplateID;
		}

		#endregion

		#region Attributes

		[Serialize("id")]
		public int ID
		{
			get{ return m_iLocationCategoryID; }
			set{ m_iLocationCategoryID = value; }
		}

		[Serialize("name")]
		public string Name
		{
			get{ return m_strCategoryName; }
			set{ m_strCategoryName = value; }
		}
		
		/// <summary>
		/// MinZoom and MaxZoom are independent; nothing here keeps MinZoom at or below MaxZoom.
		/// </summary>
		[Serialize("minZoom")]
		public int MinZoom
		{
			get{ return m_iMinZoom; }
			set{ m_iMinZoom = value; }
		}

		[Serialize("maxZoom")]
		public int MaxZoom
		{
			get{ return m_iMaxZoom; }
			set{ m_iMaxZoom = value; }
		}

		[Serialize("iconSrc")]
		public string IconSrc
		{
			get{ return m_strIconSrc; }
			set{ m_strIconSrc = value; }
		}

		[Serialize("iconSrcActive")]
		public string IconSrcActive
		{
			get{ return m_strIconSrcActive; }
			set{ m_strIconSrcActive = value; }
		}

		[Serialize("customFieldTemplateID")]
		public int CustomFieldTemplateID
		{
			get { return m_customFieldTemplateID; }
			set { m_customFieldTemplateID = value; }
		}
			
		/// <summary>
		/// With a stored value of 0 and a session application ID of 7, this getter returns 7; with
		/// a stored 3 it returns 3 whatever the session holds.
		/// </summary>
		[Serialize("application_id")]
		public int ApplicationID
		{
			get
            {
                // Zero or less means no application was stored, so the current session's
                // application is returned in its place.
                if (m_iApplicationID > 0)
                    return m_iApplicationID;
                else
                    return Privitix.Directory.Session.CurrentSession.ApplicationID;
                    
            }
			// Writing 0 or a negative number brings back the session fallback on the next read.
			set{ m_iApplicationID = value;}
		}

		[Serialize("application_name")]
		public string ApplicationName
		{
			get{ return m_strApplicationName;}
			set{ m_strApplicationName = value;}
		}


		[Serialize("editable")]
		public bool Editable
		{
			get{ return m_bEditable; }
			set{ m_bEditable = value; }
		}

		[Serialize("editableLocations")]
		public bool EditableLocations
		{
			get{ return m_bEditableLocations; }
			set{ m_bEditableLocations = value; } 
		}

		#endregion

		#region IBORepresentation Members

		/// <summary>
		/// A fixed text, the same for every instance.
		/// </summary>
		public string Description{ get{ return "Location category.";}}

		/// <summary>
		/// Serialized under the property's own name, unlike the members above, which carry explicit
		/// keys.
		/// </summary>
		[Serialize]
		public int GeocodingTolerance
		{
			get { return m_iGCTolerance; }
			set { m_iGCTolerance = value; }
		}

		/// <summary>
		/// Exposes the flag value as a plain int, so combined options travel as their bitwise OR.
		/// </summary>
		[Serialize]
		public int GeocodingAddressOptions
		{
			get { return m_iGCAddressOption; }
			set { m_iGCAddressOption = value; }
		}

		#endregion

		#region IBORepresentationProvider Members

		/// <summary>
		/// Ties this representation back to the writer type that persists it.
		/// </summary>
		public Type RepresentingBOType
		{
			get{ return typeof(LocationCategoryWriter); }
		}

		#endregion

		#region Member variables

		/// <summary>
		/// The implicit parameterless struct constructor leaves every field zero, null or false, so
		/// such a bag reports the session's application through ApplicationID.
		/// </summary>
		private int m_iLocationCategoryID;
		private string m_strCategoryName;

		private int m_iMinZoom;
		private int m_iMaxZoom;
		private string m_strIconSrc;
		private string m_strIconSrcActive;
		private int m_iApplicationID;
		private string m_strApplicationName;
		private bool m_bEditable;
		private bool m_bEditableLocations;

		/// <summary>
		/// In meter
		/// </summary>
		private int m_iGCTolerance;
		/// <summary>
		/// Holds the integer value of LocationCategoryWriter.AddressOptions flags.
		/// </summary>
		private int m_iGCAddressOption;
		private int m_customFieldTemplateID;

		#endregion
	}
}
