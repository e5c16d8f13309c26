/*
 * Builds a static map image URL from an ordered list of key=value parameters. Subclasses supply
 * the base URL, the names of the size, center and zoom parameters, and the marker and zoom-fitting
 * logic. The nested Mercator class turns degrees into pixel coordinates at zoom level 21, which
 * lets subclasses compare map extents. Each setter appends one Parameter, and ToUrl joins them in
 * insertion order after the base URL, so all setters should run before ToUrl.
 */
namespace Privitix.Web.Map
{
	using System;
	using System.Text;
	using System.Collections.Generic;
	using System.Globalization;
	
	using Privitix.Geo;
	using Privitix.Configuration;
	using Privitix.Reflection;

	[BaseType(Description="Base class for static map providers")]
	public abstract class StaticMapBuilder : IStaticMapBuilder, ILoadable
	{
		#region Marcator projection implementation
		/// <summary>
		/// Projects longitude and latitude onto a square world of 2 * OFFSET pixels, with the
		/// origin at the upper left and Y growing southward.
		/// </summary>
		public static class Mercator
		{

			// projection constants
			const int OFFSET =
				268435456
				; // half of Earth's circumference at zoom level 21
				
			const double RADIUS =
				85445659.44705395; // OFFSET / pi
				
			public static double LonToX(double dblLongitude)
				// Convert degrees to radians
				// Rotate origin to upper left
			{
				// Longitude 0 maps to OFFSET (268435456), and longitude 180 maps to OFFSET +
				// RADIUS * pi, which is about 2 * OFFSET. Results are rounded to whole pixels.
				return
					Math.Round(OFFSET + RADIUS * dblLongitude * Math.PI / 180)
					;
			}
			
			public static double LatToY(double dblLatitude)
				// Convert degrees to radians
			{
				// Latitude 0 gives OFFSET. Northern latitudes give smaller Y values, and the value
				// grows without bound as latitude nears ±90.
				return
					Math.Round(OFFSET - RADIUS *
						Math.Log((1 + Math.Sin(dblLatitude * Math.PI / 180)) /
							(1 - Math.Sin(dblLatitude * Math.PI / 180))) / 2)
					;
			}
		}
		#endregion

		/// <summary>
		/// Keeps insertion order and allows duplicate keys. Calling SetZoom twice puts two zoom
		/// entries into the URL.
		/// </summary>
		private List<Parameter> m_params = new List<Parameter>();

		protected abstract string BaseURL { get; }
		protected abstract string SizeParamName { get; }
		protected abstract string CenterParamName { get; }
		protected abstract string ZoomParamName { get; }

		public abstract string Name { get; }
		public abstract void SetKey(string strKey);
		public abstract void AddMarker(Position pos, string strLabel, string strHexColor);
		public abstract int GetZoom(BoundingBox bb, int iWidth, int iHeight);

		public virtual void SetSize(int iWidth, int iHeight)
		{
			AddParameter(SizeParamName, string.Format("{0}x{1}", iWidth, iHeight));
		}

		public virtual void SetCenter(Position pos)
		{
			AddParameter(CenterParamName, string.Format(CultureInfo.InvariantCulture, "{0:N6},{1:N6}", pos.Latitude, pos.Longitude));
		}

		public void SetZoom(int iZoom)
		{
			AddParameter(ZoomParamName, iZoom.ToString());
		}

		/// <summary>
		/// Appends a new entry and never replaces an existing one with the same key.
		/// </summary>
		protected void AddParameter(string strKey, string strValue)
		{
			m_params.Add(new Parameter(strKey, strValue));
		}

		public virtual string ToUrl()
		{
			StringBuilder sbRet = new StringBuilder(BaseURL);
			StringBuilder sbTmp = new StringBuilder("?");

			foreach(Parameter p in m_params)
			{
				sbTmp.Append(p.ToString());
				sbTmp.Append("&");
			}

			// Drops the trailing "&". With no parameters it drops the "?" instead, so the bare
			// base URL is returned.
			sbTmp.Length -= 1;

			return sbRet.Append(sbTmp.ToString()).ToString();
		}

		#region ILoadable Members

		public virtual void Load(LoadableType loadableType)
		{
		}

		public virtual void Install(LoadableType loadableType)
		{
		}

		public virtual void Upgrade(LoadableType loadableType)
		{
		}

		public virtual List<Type> Dependencies
		{
			get 
			{
				return null;
			}
		}
		#endregion

		// Helper struct for caching URL queries
		struct Parameter
		{
			private string m_strKey;
			private string m_strValue;

			public Parameter(string strKey, string strValue)
			{
				m_strKey	= strKey;
				m_strValue	= strValue;
			}

			public override string ToString()
			{
				// The value is emitted as given, so callers must encode it first, as AddMarker
				// does.
				return string.Format("{0}={1}", m_strKey, m_strValue);
			}
		}
	}
}
