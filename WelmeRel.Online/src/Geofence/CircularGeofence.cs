/*
 * Represents a circle-shaped geofence whose radius and center are stored on a circular-geofence
 * writer DAO rather than in fields, so every property read and write goes through that DAO. The
 * parameterless constructor attaches the DAO, and the full constructor chains to it before it sets
 * any property. Values can arrive in three ways: through the published properties, through
 * PopulateProperties from a key/value dictionary, or through XML template import.
 * ExportObjectDataXML writes the same element names that import reads back.
 */
using System;
using System.Collections;
using System.Globalization;
using Privitix.DAO;
using WelmeRel.Online.Geofence.DAO;
using Privitix.Geo;
using Privitix.Serialization;
using NLog;
using Privitix.Templating;

namespace WelmeRel.Online.Geofence
{
	[SerializeAttribute]
	public class CircularGeofence : Geofence
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public CircularGeofence(
			string strName,
			string strDescription,
			double dblRadius,
			Position posCenter,
			int iApplicationID
		) : this()
		{
			this.Name = strName;
			this.Description = strDescription;
			this.Radius = dblRadius;
			this.Center = posCenter;
			this.ApplicationID = iApplicationID;

		}

		public CircularGeofence()
		{
			// This must run before any property access, because Radius and Center cast BaseDAO to
			// CircularGeofenceDAOSQL and keep their values there.
			SetDaoObject(WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetCircularGeofenceWriterDAO());
		}

		#region Published properties
		[SerializeAttribute("radius")]
		public double Radius
		{
			get
			{
				return this.DAO.Radius;
			}
			set
			{
				this.DAO.Radius = value;
			}
		}

		[SerializeAttribute("center")]
		public Position Center
		{
			get
			{
				return this.DAO.Center;
			}
			set
			{
				this.DAO.Center = value;
			}
		}
		#endregion

		public override Shape Shape
		{
			get
			{
				// A new Circle is built on each read from the current center and radius, so it
				// always matches the latest property values.
				return new Circle(Center, Radius);
			}
		}

		protected override void PopulateProperties(IDictionary dictionary)
		{
			foreach (DictionaryEntry de in dictionary)
			{
				// Keys other than "radius" and "center" are ignored.
				switch (de.Key.ToString())
				{
					case "radius":
						// Commas become dots before parsing under the invariant culture, so both
						// "12,5" and "12.5" give 12.5.
						Radius = double.Parse(de.Value.ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
						break;
					case "center":
						// If the lat or lng key is missing, that coordinate stays at 0.
						double lat = 0d;
						double lng = 0d;
						foreach (DictionaryEntry point in (IDictionary)de.Value)
						{
							switch (point.Key.ToString())
							{
								case "lat":
									lat = double.Parse(point.Value.ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
									break;
								case "lng":
									lng = double.Parse(point.Value.ToString().Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture);
									break;
							}
						}
						// Position takes longitude first, and no altitude is set on this path,
						// unlike XML import.
						Center = new Position(lng, lat);
						break;
				}
			}
		}

		#region Shortcuts
		protected WelmeRel.Online.Geofence.DAO.CircularGeofenceDAOSQL DAO
		{
			get
			{
				// The cast throws InvalidCastException if BaseDAO holds any other DAO type.
				return (WelmeRel.Online.Geofence.DAO.CircularGeofenceDAOSQL)this.BaseDAO;
			}
		}
		#endregion

		#region Exportable implementation
		public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
		{
			base.ExportObjectDataXML(writer, context);
			writer.WriteStartElement("Center");
			writer.WriteValue("Latitude", this.Center.Latitude);
			writer.WriteValue("Longitude", this.Center.Longitude);
			writer.WriteValue("Altitude", this.Center.Altitude);
			writer.WriteEndElement();
			writer.WriteValue("Radius", this.Radius);
		}

		public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
		{
			base.ImportObjectDataXML(node, context);
			// Reads back the Center element and Radius value written by ExportObjectDataXML, so
			// the element and value names in both methods must stay in step.
			TemplateXmlNode centerNode = node.SelectSingleNode("ggs:Center");
			double latitude = centerNode.ReadValue<double>("Latitude");
			double longitude = centerNode.ReadValue<double>("Longitude");
			double altitude = centerNode.ReadValue<double>("Altitude");
			this.Center = new Position(longitude, latitude, altitude);
			this.Radius = node.ReadValue<double>("Radius");
		}
		#endregion
	}
}
