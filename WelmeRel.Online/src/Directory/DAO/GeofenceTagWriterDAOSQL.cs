using System;
using System.Collections.Generic;
using Privitix.DAO;
using System.Data.Common;
using NLog;


namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Provides the means of storing a Geofence tag in the database. This is one of the many
	/// DAO classes that provides similar implementations to eachother.
	/// 
	/// All DAO classes inherit the same type of abstract classes. These define some mehtods
	/// that must be implemented.
	/// </summary>
	public class GeofenceTagWriterDAOSQL : TagWriterDAOSQL
	{
		/// <summary>
		/// Holds the id of a tag marked by Remove, so that Update can check references before the
		/// delete is written. A value of 0 means nothing is pending.
		/// </summary>
		int m_iFlaggedForRemoveTmpID;
		
		private Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Gets the table name of the child table of the tag table. It is the name of the
		/// "link table". Contanining the junction that tells which geofences have what
		/// tags associated.
		/// </summary>
		protected override string ChildTableName
		{
			get { return "tag_geofences"; }
		}

		/// <summary>
		/// Gets the object id for the child objects to the tag. This is used to do
		/// correct operations to the "link table" that links objects to tag.
		/// </summary>
		protected override string ChildObjectIDColumn
		{
			get { return "geofence_id"; }
		}

		protected override Type TagType
		{
			get { return typeof(GeofenceTag); }
		}

		/// <summary>
		/// Gets the id's of the geofences that has been added to the child table.
		/// </summary>
		public List<int> GeofenceIDs
		{
			get { return ChildObjectIDs; }
		}


		/// <summary>
		/// Gets or sets the always visible boolean value. This property is set if the
		/// Geofences that are contained in the tag should always be visible in the
		/// client.
		/// </summary>
		public bool AlwaysVisible
		{
			get { return GetBool("tag", "always_visible"); }
			set { SetBool("tag", "always_visible", value); }
		}

		/// <summary>
		/// The color of the tag as a hexidecimal colot value e.g. #FF0000.
		/// </summary>
		public string Color
		{
			get { return GetString("tag", "color"); }
			set { SetString("tag", "color", value); }
		}

		/// <summary>
		/// Gets or sets the use in geocoding boolean value. This property is set if the Geofences that are contained in the tag should be used when lookup
		/// the geofences that a device is in.
		/// </summary>
		public bool UseInGeocoding
		{
			get { return GetBool("tag", "use_in_geocoding"); }
			set { SetBool("tag", "use_in_geocoding", value); }
		}


		public override void Remove()
		{
			// The ID is saved before base.Remove runs, because it may not be readable from the row
			// once that row is marked deleted.
			m_iFlaggedForRemoveTmpID = ID;
			base.Remove();
		}

		public override void Update()
		{
			if (m_iFlaggedForRemoveTmpID > 0)
			{
				// Counts the geofence event expressions that still point at this tag. Removal is
				// refused while any exist.
				object iResult = ExecuteScalar("SELECT count(*) FROM geofence_event_expression WHERE tag_id = " + m_iFlaggedForRemoveTmpID);
				if (iResult != null)
				{
					// The type of the count value depends on the database provider, so it is
					// parsed through its string form.
					if (long.Parse(iResult.ToString()) != 0)
					{
						// Undoes the pending delete and clears the flag, so the item stays usable
						// after the exception.
						BaseDataRow.RejectChanges();
						m_iFlaggedForRemoveTmpID = 0;
						throw new GeofenceException("Can not remove GeofenceTag. Referencing Geofence Expressions found",
							GeofenceException.PredefinedLangKeys.EX_REFERENCING_GEOFENCE_EXPRESSION);
					}

				}
			}

			base.Update();
		}
	}
}
