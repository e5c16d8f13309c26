/*
 * Holds one parsed point for the import, with coordinates, name, description, custom ID,
 * application and category GUIDs and custom field values. All of these are set by constructors and
 * exposed read-only. The three constructors chain, each adding fields to the one before, so fields
 * a caller does not pass stay null.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.PointsOfInterest.Import
{
    public class PointOfInterestBag
    {
        #region Members

        private double m_dblLatitude;
        private double m_dblLongitude;
        private string m_strPointOfInterest;
        private string m_strDescription;
        private string m_strCustomID;
        private Dictionary<string, string> m_dctCustomFields;
        /// <summary>
        /// Null and empty mean different things here, because the import replaces only null with
        /// the current application's GUID.
        /// </summary>
        private string _strApplicationGuid = null;
		private string _strLocationCategoryGuid;

		#endregion

		#region Constructors

		public PointOfInterestBag(double dblLatitude, double dblLongitude, string strPointOfInterest, string strDescription, string strCustomID, string strApplicationGuid)
        {
            m_dblLatitude = dblLatitude;
            m_dblLongitude = dblLongitude;
            m_strPointOfInterest = strPointOfInterest;
            m_strDescription = strDescription;
            // An empty custom ID is replaced by a fresh GUID string, so that point never matches
            // an earlier import reference and is always inserted as new.
            m_strCustomID = !string.IsNullOrEmpty(strCustomID) ? strCustomID : Guid.NewGuid().ToString();
            this._strApplicationGuid = strApplicationGuid;
        }

        public PointOfInterestBag(double dblLatitude, double dblLongitude, string strPointOfInterest, string strDescription, string strCustomID, string strApplicationGuid, Dictionary<string, string> dctCustomFields)
            :this(dblLatitude, dblLongitude, strPointOfInterest, strDescription, strCustomID, strApplicationGuid)
        {
            // The dictionary is stored as given, so later changes by the caller show through
            // customFields. With the six-argument constructor it stays null.
            m_dctCustomFields = dctCustomFields;
        }

		public PointOfInterestBag(double dblLatitude, double dblLongitude, string strPointOfInterest, string strDescription, string strCustomID, string strApplicationGuid, Dictionary<string, string> dctCustomFields, string strLocationCategoryGuid)
			: this(dblLatitude, dblLongitude, strPointOfInterest, strDescription, strCustomID, strApplicationGuid, dctCustomFields)
		{
			// Only CsvParser passes a category GUID, and KML records leave it null.
			this._strLocationCategoryGuid = strLocationCategoryGuid;
		}

		#endregion

		#region Properties

		public double Latitude
        {
            get
            {
                return m_dblLatitude;
            }
        }

        public double Longitude
        {
            get
            {
                return m_dblLongitude;
            }
        }

        public string PointOfInterest
        {
            get
            {
                return m_strPointOfInterest;
            }
        }

        public string Description
        {
            get
            {
                return m_strDescription;
            }
        }

        public Dictionary<string, string> customFields
        {
            get
            {
                return this.m_dctCustomFields;
            }
        }

        public string CustomID
        {
            get
            {
                return this.m_strCustomID;
            }
        }

        public string ApplicationGuid
        {
            get
            {
                return this._strApplicationGuid;
            }
        }

		public string LocationCategoryGuid
		{
			get
			{
				return this._strLocationCategoryGuid;
			}
		}

		#endregion
	}
}
