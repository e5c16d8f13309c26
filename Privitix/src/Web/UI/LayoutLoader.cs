namespace Privitix.Web.UI
{
	using System.Web;
	using System.Web.UI;
	using System.Web.Security;
	using System.Security.Principal;
	using System.Xml.Serialization;
	using System.IO;


	/// <summary>
	/// Loads a layout for a given requesting machine.
	/// </summary>
	public static class LayoutLoader<T> where T : ILayout
	{
		/// <summary>
		/// Loads the specified layout.
		/// </summary>
		/// <param name="strVirtualPath"></param>
		/// <param name="httpContext"></param>
		/// <returns></returns>
		public static T Load( string strVirtualPath, HttpContext httpContext )
		{
			// Deserializes the layout XML at a virtual path. Returns default(T) when the root does
			// not deserialize to T. A missing file or bad XML throws.
			T retVal;

			retVal = default( T );
			using( FileStream fs = new FileStream( httpContext.Server.MapPath( strVirtualPath ), FileMode.Open, FileAccess.Read ) ) {
				XmlSerializer serializer = new XmlSerializer( typeof( T ) );
				object objLayout = serializer.Deserialize( fs );
				if( objLayout is T )
				{
					retVal = (T)objLayout;
				}
			}
			return retVal;
		}
	}
}
