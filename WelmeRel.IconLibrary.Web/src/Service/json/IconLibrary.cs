using Privitix.Json.Rpc;
using System.Collections.Generic;

using Jayrock.JsonRpc;

using Privitix.Reflection;
using Privitix.Serialization;

namespace WelmeRel.IconLibrary.Service.json {
	/// <summary>
	/// JSON-RPC service of the icon library.
	/// </summary>
	[Loadable( Description="IconLibrary JSON WebService") ]
	public class IconLibrary : PluginableJsonServiceBase {

		#region << MEMBER FIELDS >>
		
		private IconLibraryFacade m_facade = null;
		
		#endregion << MEMBER FIELDS >>
		
		#region << JSON-RPC METHODS >>
		
		/// <summary>
		/// Get icon categories
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <returns>IconCategoryBag List (serialization)</returns>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetIconCategories( int appId ) {
			return Facade.GetIconCategories( appId );
		}// GetIconCategories

		/// <summary>
		/// Get icon categoiries with only view permissions
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <returns>IconCategoryBag List (serialization)</returns>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetIconCategoriesRead( int appId ) {
			return Facade.GetIconCategoriesRead( appId );
		}// GetIconCategoriesRead
		
		
		/// <summary>
		/// Gets all tags with edit user privileges
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <returns>UserTag List (serialization)</returns>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetTags(int appId) {
			return Facade.GetTags( appId );
		}// GetTags
		
		
		/// <summary>
		/// Gets all roles with edit user privileges
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <returns>RoleBag List (serialization)</returns>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetRoles( int appId ) {
			return Facade.GetRoles( appId );
		}// GetRoles

				
		/// <summary>
		/// Creates a new category
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="strCategory_name">The category name</param>
		/// <param name="strCategory_description">The category description</param>
		/// <returns>IconCategoryBag (serialization)</returns>
		[JsonRpcMethod]
		public SerializationWrapper NewCategory( int appId, string strCategory_name, string strCategory_description ) {
			return Facade.NewCategory( appId, strCategory_name, strCategory_description );
		}// NewCategory

		
		/// <summary>
		/// Removes an icon
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="iIconID">The icon ID</param>
		[JsonRpcMethod]
		public SerializationWrapper RemoveIcon( int appId, int iIconID ) {
			return Facade.RemoveIcon( appId, iIconID );
		}// RemoveIcon
		
		
		/// <summary>
		/// Remove an icon
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="strIconGUID">The icon guid</param>
		[JsonRpcMethod]
		public SerializationWrapper RemoveIconByGUID( int appId, string strIconGUID ) {
			return Facade.RemoveIconByGUID( appId, strIconGUID );
		}// RemoveIconByGUID
		
		
		/// <summary>
		/// Removes all of the icons in a category and returns true
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="iCategoryID">The category ID</param>
		/// <returns>Always True</returns>
		[JsonRpcMethod]
		public SerializationWrapper RemoveIconFilesFromCategoryByID( int appId, int iCategoryID ) {
			return Facade.RemoveIconFilesFromCategoryByID( appId, iCategoryID );
		}// RemoveIconFilesFromCategoryByID
		
		/// <summary>
		/// Removes a category with the given id
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="iCategoryID">The category ID</param>			
		[JsonRpcMethod]
		public SerializationWrapper RemoveCategoryByID( int appId, int iCategoryID ) {
			return Facade.RemoveCategoryByID( appId, iCategoryID );
		}// RemoveCategoryByID
		
		
		/// <summary>
		/// Saves the given category
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="iCategoryID">The category ID</param>
		/// <param name="strCategory_name">The category name</param>
		/// <param name="strCategory_description">The category description</param>
		/// <returns>IconCategoryBag (serialization)</returns>
		[JsonRpcMethod]
		public SerializationWrapper SaveCategory( int appId, int iCategoryID, string strCategory_name, string strCategory_description ) {
			return Facade.SaveCategory( appId, iCategoryID, strCategory_name, strCategory_description);
		}// SaveCategory
		

		/// <summary>
		/// Save an icon
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="iIconID">The icon id</param>
		/// <param name="iIcon_offset_x">The icon offset x</param>
		/// <param name="iIcon_offset_y">The icon offset y</param>
		/// <param name="bRotatable">Is the icon rotatable</param>
		/// <returns>IconBag (serialization)</returns>
		[JsonRpcMethod]
		public SerializationWrapper SaveIcon( int appId, int iIconID, int iIcon_offset_x, int iIcon_offset_y, bool bRotatable ) {
			return Facade.SaveIcon( appId, iIconID, iIcon_offset_x, iIcon_offset_y, bRotatable );
		}// SaveIcon
		
		
		/// <summary>
		/// Save an icon
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="strIconGUID">The guid of the icon</param>
		/// <param name="iIcon_offset_x">The icon offset x</param>
		/// <param name="iIcon_offset_y">The icon offset y</param>
		/// <param name="bRotatable">Is the icon rotatable</param>
		[JsonRpcMethod]
		public SerializationWrapper SaveIconByGUID( int appId, string strIconGUID, int iIcon_offset_x, int iIcon_offset_y, bool bRotatable ) {
			return Facade.SaveIconByGUID( appId, strIconGUID, iIcon_offset_x, iIcon_offset_y, bRotatable );
		}// SaveIconByGUID
		
		
		/// <summary>
		/// Move an icon to the given category
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="iIconID">The ID of the icon to move</param>
		/// <param name="iCategoryID">The ID of the category where icon will be moved</param>
		/// <returns>IconBag (serialization)</returns>
		[JsonRpcMethod]
		public SerializationWrapper MoveIcon(int appId, int iIconID, int iCategoryID) {
			return Facade.MoveIcon( appId, iIconID, iCategoryID );
		}// MoveIcon
		
		
		/// <summary>
		/// Get all icons
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="iCategoryID">The category to get icons from</param>
		/// <returns>IconBag List (serialization)</returns>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetIcons( int appId, int iCategoryID ) {
			return Facade.GetIcons( appId, iCategoryID );
			
		}// GetIcons
		
		/// <summary>
		/// Return an icon
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="iIconID">The icon ID</param>
		/// <returns>IconBag (serialization)</returns>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetIconByID( int appId, int iIconID) {
			return Facade.GetIconByID( appId, iIconID );			
		}// GetIconByID
		
		
		/// <summary>
		/// Get multiple icons
		/// </summary>
		/// <param name="appId">The application ID</param>
		/// <param name="arrIconID">The icon ID:s to lookup</param>
		/// <returns>IconBag List (serialization)</returns>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetIconsByID( int appId, int[] arrIconID ) {
			return Facade.GetIconsByID( appId, arrIconID );
		}// GetIconsByID
		
		
		/// <summary>
		/// Get an icon
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <param name="strIconName">The name of the icon </param>
		/// <returns>IconBag (serialization)</returns>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper GetIconByName( int appId, string strIconName ) {
			return Facade.GetIconByName( appId, strIconName );
		}// GetIconByName
		
		
		/// <summary>
		/// Checks edit rigts
		/// </summary>
		/// <param name="appId">The application id</param>
		/// <returns>Returns true when granted</returns>
		[JsonRpcMethod(Idempotent=true)]
		public SerializationWrapper HasEditRights( int appId ) {
			return Facade.HasEditRights( appId );			
		}// HasEditRights
		
		#endregion << JSON-RPC METHODS >>
		
		#region << BEAN PROPERTIES >>
		
		protected virtual IconLibraryFacade Facade {
			get {
				if ( m_facade == null )
					m_facade = new JsonIconLibraryFacade();
				return m_facade;
			}
		}
		
		/// <summary>
		///  The namespace of the service.This is the JsonRpc method prefix
		/// </summary>
		public override string Namespace
		{
			get
			{
					return "IconLibrary";
			}
		}
		
		/// <summary>
		/// The URL path for the JSON service.
		/// </summary>
		public override string Url
		{
			get
			{
				return "Services/IconLibrary.ashx";
			}
		}
		
		#endregion << BEAN PROPERTIES>>
		
	}// IconLibrary
}
