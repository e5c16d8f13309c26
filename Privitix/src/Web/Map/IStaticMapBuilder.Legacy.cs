namespace Privitix.Web.Map
{
	using System.Web;

	using Privitix.Reflection;
	using Privitix.Configuration;
	using Privitix.Geo;

	/// <summary>
	/// Builds the URL of a static map image from key, center, size, zoom and markers.
	/// </summary>
	public interface IStaticMapBuilder
	{
		string Name { get; }
		void SetKey(string strKey);
		void SetCenter(Position pos);
		void SetSize(int iWidth, int iHeight);
		void SetZoom(int iZoom);
		void AddMarker(Position pos, string strLabel, string strHexColor);
		string ToUrl();
	}
}
