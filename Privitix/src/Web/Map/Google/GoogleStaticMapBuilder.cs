namespace Privitix.Web.Map.Google
{
	using System;
	using System.Collections.Specialized;
	using System.Collections.Generic;
	using System.Web;

	using Privitix.Geo;
	using Privitix.Reflection;
	using Privitix.Configuration;
	using System.Globalization;

	/// <summary>
	/// Tells premium map keys apart from ordinary API keys by their prefix.
	/// </summary>
	public static class GMapKey
	{
		/// <summary>
		/// True only when the key starts with "gme-"; null or empty gives false.
		/// </summary>
		public static bool IsPremierGMapKey(string strKey)
		{
			return !string.IsNullOrEmpty(strKey) && strKey.IndexOf("gme-") == 0;
		}

		/// <summary>
		/// Strips the "oe" and "hl" options from a key string and returns the rest as a query
		/// string. The key must not be null. Examples: "abc&amp;hl=en" gives "abc", and
		/// "client=gme-x&amp;sig=y" gives "gme-x&amp;sig=y". Values come back URL-encoded by
		/// ToString.
		/// </summary>
		public static string CleanOldGMapKey(string strKey)
		{
			// Break out if there aren't any parameters
			if (!strKey.StartsWith("?") && !strKey.StartsWith("&"))
			{
				// If the key has a linkage, put in a prefix facade 
				// to get us started.  (This ensures that we have a Uri
				// format "Host:?Query=&Query1=&Query3" to maintain ParseQueryString
				// formatting).  ParseQueryString is throwing nulls and errors otherwise.

				if (strKey.IndexOf('=') != -1 && (strKey.IndexOf('=') < strKey.IndexOf('&') || strKey.IndexOf('&') == -1))
					strKey = "&" + strKey;
				else
					strKey = "&_PREFIX=" + strKey;
			}

			// The nameValue pair collection for strKey
			NameValueCollection nvc = HttpUtility.ParseQueryString(strKey);

			// Tell language and output format to stay as the defaults.  
			// The key mangles up both of these values.
			nvc.Remove("oe");
			nvc.Remove("hl");

			// The leading '&' added above parses as an empty segment with a null name, so that
			// entry is dropped here.
			nvc.Remove(null);
			
			// If we have the "client" option, move it over to the beginning
			string strClient = nvc["client"];

			// For premium keys the client id has to come first and bare, with no "client=", ahead
			// of the other options.
			if (strClient != null)
			{
				nvc.Remove("client");

				// The client goes first, followed by the remaining parameters
				NameValueCollection nvcOrdered = HttpUtility.ParseQueryString("");
				nvcOrdered.Add("client", strClient);
				if (nvc.HasKeys())
					nvcOrdered.Add(nvc);

				string strFinalKey = nvcOrdered.ToString();
				// Only the first "client=" is expected; any other value containing that text would
				// also lose it.
				strFinalKey = strFinalKey.Replace("client=", "");

				return strFinalKey;
			}

			// Our _PREFIX facade
			string strPrefix = nvc["_PREFIX"];

			// We had to use a fake facade, because otherwise the script
			// will fail every query afterwards because of the invalid
			// HTTP Net format that might cause an exception in the future.
			if (strPrefix != null)
			{
				// A bare key such as "abc" was stored under the facade name, so it is returned
				// first and unnamed.
				nvc.Remove("_PREFIX");

				if (nvc.HasKeys())
					return strPrefix + "&" + nvc.ToString();
				else
					return strPrefix;
			}

			return nvc.ToString();
		}
	}

	[Loadable(
		Description="Static map provider for Google static map API",
		Installable=false
	)]
	public class GoogleStaticMapBuilder : StaticMapBuilder
	{
		/// <summary>
		/// Every URL starts with sensor=false, because parameters are emitted in the order they
		/// were added.
		/// </summary>
		public GoogleStaticMapBuilder()
		{
			this.AddParameter("sensor", "false");
		}

		public override string Name
		{
			get { return "Google Static Map"; }
		}

		public override void SetKey(string strKey)
		{
			// Parameters are appended, not replaced, so calling this twice puts two keys in the
			// URL.
			this.AddParameter("key", strKey);
		}

		/// <summary>
		/// Natural log of 2, used to turn Math.Log into a base-2 log.
		/// </summary>
		const double LN2 = 0.6931471805599453;

		List<string> m_Markers = new List<string>();

		protected override string BaseURL
		{
			get { return "http://maps.googleapis.com/maps/api/staticmap"; }
		}

		protected override string SizeParamName
		{
			get { return "size"; }
		}
		
		protected override string CenterParamName
		{
			get { return "center"; }
		}
		
		protected override string ZoomParamName
		{
			get { return "zoom"; }
		}

		/// <summary>
		/// Only the first character of the label is kept, and the color gets a "0x" prefix. Label
		/// "Store", color "FF0000" at 59.3,18.07 gives "label:S|color:0xFF0000|59.300000,18.070000"
		/// before encoding. An empty color still yields "color:0x|".
		/// </summary>
		public override void AddMarker(Position pos, string strLabel, string strHexColor)
		{
			// Trim color and label
			strLabel = (strLabel != null && strLabel.Length > 0) ? strLabel.Substring(0, 1) : string.Empty;
			strHexColor = strHexColor != null ? "0x" + strHexColor : string.Empty;

			// Create marker string
			string strMarker = string.Empty;

			if (!string.IsNullOrEmpty(strLabel))
			{
				strMarker += "label:" + strLabel + "|";
			}

			if (!string.IsNullOrEmpty(strHexColor))
			{
				strMarker += "color:" + strHexColor + "|";
			}

			strMarker += string.Format(CultureInfo.InvariantCulture, "{0:N6},{1:N6}", pos.Latitude, pos.Longitude);

			// Urlencode and add parameter
			AddParameter("markers", Url.UrlEncode(strMarker));
		}

		// Formula from: http://help.yahoo.com/l/us/yahoo/maps/mapsonline/using/using-15.html
		public override int GetZoom(BoundingBox bb, int iWidth, int iHeight)
		{
			double dblWidth	= iWidth;
			double dblHeight = iHeight;

			double dblMercWidth		= Math.Abs(StaticMapBuilder.Mercator.LonToX(bb.MaxX) - StaticMapBuilder.Mercator.LonToX(bb.MinX));
			double dblMercHeight	= Math.Abs(StaticMapBuilder.Mercator.LatToY(bb.MaxY) - StaticMapBuilder.Mercator.LatToY(bb.MinY));

			// A zero-size box, such as a single point, falls back to zoom 17.
			int i = 17;
			if (dblMercWidth != 0 || dblMercHeight != 0)
			{
				// Takes the zoom at which the larger of the two pixel ratios fits. Example: a
				// Mercator width of 1024000 in 500 pixels gives a ratio of 2048, which is 2^11, so
				// 21 - 11 = 10.
				i = (int) Math.Truncate(Math.Abs(21 - Math.Log(Math.Max(dblMercWidth / dblWidth, dblMercHeight / dblHeight)) / LN2));
			}

			// The result is clamped to the 0..21 zoom range.
			if ( i > 21 )
				i = 21;
			if ( i < 0 )
				i = 0;

			return i;
		}

		public override string ToUrl()
		{
			// Each call appends these two again, so calling ToUrl twice repeats them in the URL.
			AddParameter("mobile", "true");
			AddParameter("format", "jpg");

			return base.ToUrl();
		}
	}
}
