/*
 * Presents a geofence to scripts: its name, a short type name, and shape details found by testing
 * the shape's runtime type. Circles provide center and radius. Polygons and routes provide
 * vertices, and routes also provide a radius. Accessors that do not fit the shape return null or
 * 0. Nothing is cached, so each read builds new wrappers and arrays.
 */
using System;
using WelmeRel.Online.Geofence;
using Jint.Native;

namespace WelmeRel.Online.Scripting
{
	[TopEditorObject("geofence")]
	[EditorDescription("Geofence data")]
	public class GeofenceExposable : Exposable
	{
		private IGlobal m_global;
		private GeofenceBag m_geofence;

		public GeofenceExposable(GeofenceBag geofence, IGlobal global)
		{
			m_geofence = geofence;
			m_global = global;
		}

		[CustomEditorInputElement(EditorInputElement.Extern)]
		[EditorDescription("Name of Geofence.")]
		public string name
		{
			get { return m_geofence.Name; }
		}

		[EditorDescription("Type of Geofence. Possible values:\r\nCircularGeofence, PolygonGeofence, RouteGeofence")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public string type
		{
			get
			{
				// LastIndexOf returns -1 when there is no dot, so index becomes 0 and the whole
				// string is returned. For example, "A.B.CircularGeofence" gives index 4 and
				// returns "CircularGeofence".
				var index = m_geofence.Type.LastIndexOf('.') + 1;
				return m_geofence.Type.Substring(index, m_geofence.Type.Length - index);
			}
		}
		[CustomEditorInputElement(EditorInputElement.None)]
		[EditorDescription("Center Position for a CircularGeofence (otherwise null).", "Center <b>Position</b> for a CircularGeofence (otherwise null).")]
		public PositionExposable center
		{
			get
			{
				// Only a Circle shape has a center. Any other shape returns null.
				var circle = m_geofence.Shape as Circle;
				if (circle != null)
					return new PositionExposable(circle.Center);

				return null;
			}
		}

		[CustomEditorInputElement(EditorInputElement.None)]
		[EditorDescription("Array of vertice Positions for a PolygonGeofence or RouteGeofence (otherwise null).", "Array of vertice <b>Positions</b> for a PolygonGeofence or RouteGeofence (otherwise null).")]
		public JsArray vertices
		{
			get
			{
				// Stays null unless the shape is a Polygon or a Route. Polygon is tested first.
				Privitix.Geo.Position[] vertices = null;
				var polygon = m_geofence.Shape as Polygon;
				if (polygon != null)
					vertices = polygon.Vertices;
				else
				{
					var route = m_geofence.Shape as Route;
					if (route != null)
						vertices = route.Vertices;
				}
				
				if (vertices != null)
				{
					// A script array is built through the global. Each vertex is wrapped and
					// placed at indexes 0, 1, 2… in the shape's vertex order.
					var array = m_global.ArrayClass.New(); 
					int i = 0;
					foreach (var position in vertices)
						array.put(i++, m_global.WrapClr(new PositionExposable(position)));
				
					return array;	
				}
				
				return null;
			}
		}
		[CustomEditorInputElement(EditorInputElement.None)]
		[EditorDescription("Radius for CircularGeofence or RouteGeofence (otherwise 0).")]
		public double radius
		{
			get
			{
				// Circle and Route both have a radius. Every other shape falls through to 0.0.
				var circle = m_geofence.Shape as Circle;
				if (circle != null)
					return circle.Radius;
				else
				{
					var route = m_geofence.Shape as Route;
					if (route != null)
						return route.Radius;
				}
				return 0.0;
			}
		}
	}
}
