using System.Collections.Generic;
using System.IO;

using Privitix.Configuration;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Serialization;
using Privitix.Web.Services;

using WelmeRel.Online;
using WelmeRel.Online.Directory;

using File = System.IO.File;
using AuthorizationException = Privitix.Directory.Security.AuthorizationException;

namespace WelmeRel.IconLibrary.Service {
	/// <summary>
	/// Operations of the icon library service.
	/// </summary>
	public abstract class IconLibraryFacade : ServiceFacadeBase  {

		#region << PROTECTED CHECK EDIT / READ RIGHTS >>
		
		/// <summary>
		/// Checks for sufficient edit rights
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <returns>Always returns true</returns>
		protected bool checkEditRights( int iApplicationID ) {
			// Callers rely on the throw, not on the return value. The method either throws
			// AuthorizationException or returns true.
			Session objSession = GetSession( iApplicationID );
			
			// The privilege is checked without an object id, as an application-wide right.
			// Per-category checks are done separately in GetIconCategories.
			if ( !objSession.CheckApplicationPrivilege( "_EditIconCategory" ) ) {
				throw new AuthorizationException(objSession.Locale.Lang["VehicleTracker"].Server[ "You have insufficient rights to perform this operation (_EditIconCategory)" ], AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
			
			return true;
		}// checkEditRights
		
		
		/// <summary>
		/// Check for sufficient read rights
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <returns>Always returns true</returns>
		protected bool checkReadRights( int iApplicationID ) {
			Session objSession = GetSession( iApplicationID );			

			// This is the read counterpart of checkEditRights. A missing _UseIconCategory
			// privilege throws, so false is never returned.
			if ( !objSession.CheckApplicationPrivilege( "_UseIconCategory" ) ) {
				throw new AuthorizationException(objSession.Locale.Lang["VehicleTracker"].Server[ "You have insufficient rights to perform this operation (_UseIconCategory)" ], AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
		
			return true;
		}// checkReadRights
		
		#endregion

		#region << PUBLIC CHECK EDIT / READ RIGHTS >>
		/// <summary>
		/// Checks edit rigts
		/// </summary>
		/// <param name="iApplicationID">The application id</param>
		/// <returns>Returns true when granted</returns>
		public SerializationWrapper HasEditRights( int iApplicationID ) {
			// A caller without the privilege never receives false here. The AuthorizationException
			// from checkEditRights reaches the caller instead.
			return new SerializationWrapper( checkEditRights( iApplicationID ), "result" );			
		}// HasEditRights
		
		
		/// <summary>
		/// Check readrights
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <returns>Returns true if granted.</returns>
		public SerializationWrapper HasViewRights( int iApplicationID ) {
			// As with HasEditRights, a caller without the right gets the AuthorizationException
			// instead of false.
			return new SerializationWrapper( checkReadRights( iApplicationID ), "result" );			
		}// HasViewRights
		
		#endregion
		
		#region << REMOVE CATEGORIES, FILES >>
		
		/// <summary>
		/// Removes a category with the given id
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="iCategoryID">The category ID</param>			
		public SerializationWrapper RemoveCategoryByID( int iApplicationID, int iCategoryID ) {
			// Rights are checked before anything is deleted, so a refused call leaves the files
			// and rows untouched.
			checkEditRights( iApplicationID );

			// Remove all of the icons belonging to the chosen category
			IconWriter iWriter = new IconWriter();
			
			IconReader icoReader = new IconReader();
			icoReader.GetIcons( iCategoryID );

			List<IconBag> iconBagList = new List<IconBag>(  );
			// The icon list is read before any deletion, because the file names come from these
			// rows and Clear removes them below.
			iconBagList.AddRange(  icoReader.GetIcons( iCategoryID ) );
			
			// Remove the file.
			for ( int i = 0; i < iconBagList.Count; i++ ) {
				// Files are named by icon GUID, e.g. <root>/IIS/IconLibrary/Icons/<guid>.
				// File.Delete does nothing for a missing file, but it throws if the directory does
				// not exist.
				File.Delete( GetBasePath() + "Icons/" + iconBagList[i].IconGUID );
			}

			// Remove the icons from the IconLibrary DB
			iWriter.Clear( iCategoryID );

			// Remove the icon category
			IconCategoryWriter icoCatWriter = new IconCategoryWriter();
			// The category row is loaded so that Remove applies to it. Update follows, as in every
			// removal in this class.
			icoCatWriter.LoadByID( iCategoryID );
			icoCatWriter.Remove();
			icoCatWriter.Update();

			return new SerializationWrapper( true, "result" );
		}// RemoveCategoryById
		
		
		/// <summary>
		/// Delete a file
		/// </summary>
		/// <param name="strPath">The path of the file to delete</param>
		private void RemoveFile( string strPath )
		{
			// The existence check lets a missing file be skipped without touching the directory.
			// This lets RemoveIcon proceed to the database removal.
			if ( File.Exists( strPath ) )
			{
				File.Delete( strPath );
			}
		}// RemoveFile
		
		
		/// <summary>
		/// Get the base path
		/// </summary>
		/// <returns>The base path of the service</returns>
		private string GetBasePath() {
			string strBasePath = "";
			// The path is always rooted at the installation path. For example, a root of C:/App
			// gives C:/App/IIS/IconLibrary/. The trailing slash lets callers append names
			// directly.
			strBasePath = ServerConfiguration.InstallationRootAbsolutePath + "/IIS/IconLibrary/";
			
			return strBasePath;
		}// GetBasePath
		
		
		/// <summary>
		/// Delete the temp file
		/// </summary>
		/// <param name="strFileName">The file to delete</param>
		private void DeleteTempFile(string strFileName)
		{
			// Names are taken relative to the base path. For example, "tmp.png" resolves to
			// <root>/IIS/IconLibrary/tmp.png.
			string strFilePath = GetBasePath() + strFileName;
			File.Delete(strFilePath);
		}// DeleteTempFile
				
		
		/// <summary>
		/// Extract data from a file
		/// </summary>
		/// <param name="strFileName">The name of the file</param>
		/// <returns>The contents of the file</returns>
		private byte[] ExtractDataFromTempFile(string strFileName)
		{
			string strFilePath = GetBasePath() + strFileName;
			// ReadAllBytes loads the whole file into memory. It throws FileNotFoundException when
			// the file is absent.
			return File.ReadAllBytes( strFilePath );
		}// ExtractDataFromTempFile
		

		/// <summary>
		/// Removes all of the icons in a category and returns true
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="iCategoryID">The category ID</param>
		/// <returns>Always True</returns>
		public SerializationWrapper RemoveIconFilesFromCategoryByID( int iApplicationID, int iCategoryID )
		{			
			// Only the files are deleted. The icon rows and the category itself stay in the
			// database.
			checkEditRights( iApplicationID );

			IconReader iReader = new IconReader();
			string strPath = "";
			strPath = GetBasePath();
				
			List<IconBag> iconBagList = new List<IconBag>();
			iconBagList.AddRange( iReader.GetIcons( iCategoryID ) );
				
			// Remove the file.
			for ( int i = 0; i < iconBagList.Count; i++ ) {
				// This uses the same Icons/<guid> naming as RemoveCategoryByID.
				File.Delete( strPath + "Icons/" + iconBagList[i].IconGUID );
			}
			
			return new SerializationWrapper( true, "result" );
		}// RemoveIconFilesFromCategoryByID
		
		
		#endregion
		
		#region << NEW CATEGORY >>
		
		/// <summary>
		/// Creates a new category
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="strCategory_Name">The name of the category</param>
		/// <param name="strCategory_Description">The description of the category</param>
		/// <returns>IconCategoryBag (serialization)</returns>
		public SerializationWrapper NewCategory( int iApplicationID, string strCategory_Name, string strCategory_Description )
		{
			checkEditRights( iApplicationID );

			IconCategoryWriter iCategoryWriter = new IconCategoryWriter();
			iCategoryWriter.ApplicationID = iApplicationID;
			iCategoryWriter.Category_Name = strCategory_Name;
			iCategoryWriter.Category_Description = strCategory_Description;
			iCategoryWriter.Update();

			// This Clear runs only after Update has stored the new category, and only for the
			// calling user. SaveCategory does not do this.
			AuthenticationManager.Clear(GetSession(iApplicationID).UserID);

			return new SerializationWrapper( iCategoryWriter.ToBag(), "result" );
		}// NewCategory

		#endregion
		
		#region << SAVE CATEGORY, SAVE ICON >>
		
		/// <summary>
		/// Saves the given category
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="iCategoryID">The category ID</param>
		/// <param name="strCategory_Name">The category name</param>
		/// <param name="strCategory_Description">The category description</param>
		/// <returns>IconCategoryBag (serialization)</returns>
		public SerializationWrapper SaveCategory( int iApplicationID, int iCategoryID, string strCategory_Name, string strCategory_Description ) {
			checkEditRights( iApplicationID );

			IconCategoryWriter iCategoryWriter = new IconCategoryWriter();
			iCategoryWriter.LoadByID( iCategoryID );
			// This rejects a category stored under another application. Edit rights in one
			// application therefore cannot change another application's categories. The message
			// reuses the _EditIconCategory text.
			if ( iCategoryWriter.ApplicationID != iApplicationID ) {
				Session objSession = GetSession( iApplicationID );
				throw new AuthorizationException(objSession.Locale.Lang["VehicleTracker"].Server[ "You have insufficient rights to perform this operation (_EditIconCategory)" ], AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
			
			// After the check above, this assignment never changes the value.
			iCategoryWriter.ApplicationID = iApplicationID;
			iCategoryWriter.Category_Name = strCategory_Name;
			iCategoryWriter.Category_Description = strCategory_Description;
			
			iCategoryWriter.Update();

			return new SerializationWrapper( iCategoryWriter.ToBag(), "result" );
		}// SaveCategory
		

		/// <summary>
		/// Save an icon
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="iIconID">The icon id</param>
		/// <param name="iIconOffsetX">The offset x</param>
		/// <param name="iIconOffsetY">The offset y</param>
		/// <param name="bRotatable">Is rotatable</param>
		/// <returns>IconBag (serialization)</returns>
		public SerializationWrapper SaveIcon( int iApplicationID, int iIconID, int iIconOffsetX, int iIconOffsetY, bool bRotatable )
		{
			checkEditRights( iApplicationID );
			
			IconWriter iIconWriter = new IconWriter();
			iIconWriter.LoadByID( iIconID );

			iIconWriter.IconOffsetX = iIconOffsetX;
			iIconWriter.IconOffsetY = iIconOffsetY;
			iIconWriter.Rotatable = bRotatable;
			iIconWriter.Update();
			
			// Find all the users with this icon and update them
			GateUserReader userReader = new GateUserReader();
			// Users are re-saved only after the icon's Update. Any handling of their update event
			// therefore sees the new offsets and rotation.
			List<GateUserBag> userList = new List<GateUserBag>( userReader.GetUsersByIconID( iIconID, 0, -1 ) );

			for ( int i = 0; i < userList.Count; i ++ ) {
				GateUser objUser = new GateUser();
				objUser.LoadByID( userList[i].Id );
				objUser.Update(); // Trigger event for user updated when editing icons
			}
			
			return new SerializationWrapper( iIconWriter.ToBag(), "result" );
		}// SaveIcon
		
		
		/// <summary>
		/// Save an icon
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="strIconGuid">The guid of the icon</param>
		/// <param name="iIconOffsetX">The offset x</param>
		/// <param name="iIconOffsetY">The offset y</param>
		/// <param name="bRotatable">Is rotatable</param>
		public SerializationWrapper SaveIconByGUID( int iApplicationID, string strIconGuid, int iIconOffsetX, int iIconOffsetY, bool bRotatable )
		{
			checkEditRights( iApplicationID );
			
			IconWriter iIconWriter = new IconWriter();
			// Unlike SaveIcon, users holding this icon are not re-saved here.
			iIconWriter.LoadByGuid( strIconGuid );
			
			iIconWriter.IconOffsetX = iIconOffsetX;
			iIconWriter.IconOffsetY = iIconOffsetY;
			iIconWriter.Rotatable = bRotatable;
			iIconWriter.Update();
			
			return new SerializationWrapper( iIconWriter.ToBag(), "result" );
		}// SaveIconByGUID
		
		
		/// <summary>
		/// Move an icon to the given category
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="iIconID">The ID of the icon to move</param>
		/// <param name="iCategoryID">The ID of the category where icon will be moved</param>
		/// <returns>IconBag (serialization)</returns>
		public SerializationWrapper MoveIcon(int iApplicationID, int iIconID, int iCategoryID)
		{
			checkEditRights( iApplicationID );
			
			IconWriter iIconWriter = new IconWriter();		
			iIconWriter.LoadByID(iIconID);
			
			IconCategoryWriter iCategoryWriter = new IconCategoryWriter();
			iCategoryWriter.LoadByID( iIconWriter.IconCategoryID );
			
			// Only the category id changes. The GUID stays the same, so ImageHandler keeps serving
			// the same image under the same guid.
			iIconWriter.IconCategoryID = iCategoryID;
			
			iIconWriter.Update();

			return new SerializationWrapper( iIconWriter.ToBag(), "result" );
		}// MoveIcon
		
		#endregion
		
		#region << REMOVE ICON >>
	
		/// <summary>
		/// Removes an icon
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>		
		/// <param name="iIconID">The icon ID</param>
		public SerializationWrapper RemoveIcon( int iApplicationID, int iIconID )
		{
			checkEditRights( iApplicationID );
			
			IconWriter iIconWriter = new IconWriter();
			// The icon is loaded first because its file is named by its GUID. The file is removed
			// while that GUID is still at hand, before the row goes.
			iIconWriter.LoadByID(iIconID);
						
			// Remove the file from hard disk
			RemoveFile(GetBasePath() + "Icons/" + iIconWriter.IconGuid);

			// Remove the icon from the IconLibrary DB
			iIconWriter.Remove();
			iIconWriter.Update();

			return new SerializationWrapper( true, "result" );
		}// RemoveIcon
		
		
		/// <summary>
		/// Remove an icon
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="strIconGuid">The guid of the icon</param>
		public SerializationWrapper RemoveIconByGUID( int iApplicationID, string strIconGuid )
		{
			checkEditRights( iApplicationID );

			IconWriter iIconWriter = new IconWriter();
			// Only the database row is removed here. No file under Icons/ is deleted.
			iIconWriter.LoadByGuid(strIconGuid);
						
			// Remove the icon from the IconLibrary DB
			iIconWriter.Remove();
			iIconWriter.Update();

			return new SerializationWrapper( true, "result" );
		}// RemoveIconByGUID
		
		#endregion
		
		#region << GET ICON >>
		
		/// <summary>
		/// Return an icon
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="iIconID">The icon ID</param>
		/// <returns>IconBag (serialization)</returns>
		public SerializationWrapper GetIconByID( int iApplicationID, int iIconID ) {
			// Check if session is valid, will throw exception if not valid
			GetSession( iApplicationID );

			IconReader iReader = new IconReader();

			List<IconBag> iconBagList = new List<IconBag>();
			// A list is returned even for a single id, which matches the result shape of
			// GetIconsByID.
			iconBagList.AddRange( iReader.GetIconByID( iIconID ) );

			return new SerializationWrapper( iconBagList, "result" );
		}// GetIconByID
		
		
		/// <summary>
		/// Get multiple icons
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="arrIconsID">The icon ID:s to lookup</param>
		/// <returns>IconBag List (serialization)</returns>
		public SerializationWrapper GetIconsByID( int iApplicationID, int[] arrIconsID ) {
			// Check if session is valid, will throw exception if not valid
			GetSession( iApplicationID );

			IconReader iReader = new IconReader();

			List<IconBag> iconBagList = new List<IconBag>();

			// Ids are looked up in input order and the results are concatenated. Duplicate ids
			// give duplicate entries, an empty array gives an empty list, and a null array throws
			// NullReferenceException.
			for ( int i = 0; i < arrIconsID.Length; i++ ) {
				iconBagList.AddRange( iReader.GetIconByID( arrIconsID[i] ) );
			}
			
			return new SerializationWrapper( iconBagList, "result" );
		}// GetIconsByID
		
		
		/// <summary>
		/// Get an icon
		/// </summary>
		/// <param name="iApplicationID">The application id</param>
		/// <param name="strIconName">The name of the icon</param>
		/// <returns>IconBag (serialization)</returns>
		public SerializationWrapper GetIconByName( int iApplicationID, string strIconName ) {
			
			// Only a session is required here. No icon privilege is checked for a lookup by name.
			Session objSession = GetSession( iApplicationID );

			IconReader iReader = new IconReader();
			return new SerializationWrapper( iReader.GetIconByName(  strIconName ), "result" );
		}// GetIconByName
		
		#endregion		
		
		#region << GET OPERATIONS >>
		
		/// <summary>
		/// Gets all tags with edit user privileges
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <returns>UserTag List (serialization)</returns>
		public SerializationWrapper GetTags(int iApplicationID) {
			Session objSession = GetSession( iApplicationID );
			// The application-wide _EditUsers privilege is asserted first. The loop then keeps
			// only tags on which the same privilege holds for the tag's own ID.
			objSession.AssertApplicationPrivilege( "_EditUsers", iApplicationID );
			
			UserTagReader roles = new UserTagReader();

			List<UserTag> allUserTagList = new List<UserTag>();
			List<UserTag> limitedUserTagList = new List<UserTag>();
			
			allUserTagList.AddRange( roles.GetByApplication( iApplicationID ) );
			
			for ( int i = 0; i < allUserTagList.Count; i ++ ) {
				if ( objSession.CheckApplicationPrivilege( "_EditUsers", allUserTagList[i].ID ) ) {
					limitedUserTagList.Add(
						allUserTagList[i] );
				}
			}

			return new SerializationWrapper( limitedUserTagList, "result" );
		}// GetTags
		
		
		/// <summary>
		/// Gets all roles with edit user privileges
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <returns>RoleBag List (serialization)</returns>
		public SerializationWrapper GetRoles( int iApplicationID ) {
			Session objSession = GetSession( iApplicationID );
			// Both privileges need to hold before any role is listed.
			objSession.AssertApplicationPrivileges( new string[] { "_EditApplicationPrivileges" } );
			objSession.AssertApplicationPrivilege( "_EditUsers", iApplicationID );
			
			List<RoleBag> limitedRoleBagList = new List<RoleBag>(  );
			
			PrivilegeManager prMgr = new PrivilegeManager();
			
			foreach ( RoleTag roleTag in prMgr.GetRoles( iApplicationID ) ) {
				// Hidden roles are never returned, even when _EditUsers holds on them.
				if ( !roleTag.IsHidden )
				{
					if (objSession.CheckApplicationPrivilege("_EditUsers", roleTag.ID) )
					{
						RoleBag roleBag = new RoleBag();
						roleBag.ID = roleTag.ID;
						roleBag.Name = roleTag.Name;
						roleBag.Description = roleTag.Description;
						limitedRoleBagList.Add(roleBag);
					}
				}
			}

			return new SerializationWrapper( limitedRoleBagList, "result" );
		}// GetRoles

		
		/// <summary>
		/// Get all icons
		/// </summary>
		/// <param name="iApplicationID">The application ID</param>
		/// <param name="iCategoryID">The category to get icons from</param>
		/// <returns>IconBag List (serialization)</returns>
		public SerializationWrapper GetIcons( int iApplicationID, int iCategoryID ) {
			// Check if session is valid, will throw exception if not valid
			Session objSession = GetSession( iApplicationID );
			// Either privilege is enough here. The category lists below instead require one
			// specific privilege on each category's ID.
			if ( !objSession.CheckApplicationPrivilege( "_UseIconCategory" ) &&
				 !objSession.CheckApplicationPrivilege( "_EditIconCategory" ) ) {
				
				throw new AuthorizationException(objSession.Locale.Lang["VehicleTracker"].Server[ "You have insufficient rights to perform this operation (_UseIconCategory) (_EditIconCategory) " ], AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}
			
			IconReader iReader = new IconReader();

			List<IconBag> iconBagList = new List<IconBag>();
			iconBagList.AddRange( iReader.GetIcons( iCategoryID ) );
			
			return new SerializationWrapper( iconBagList, "result" );
		}// GetIcons

		/// <summary>
		/// Get icon categories
		/// </summary>
		/// <param name="iApplicationID">The application id</param>
		/// <returns>IconCategoryBag List (serialization)</returns>
		public SerializationWrapper GetIconCategories( int iApplicationID ) {
			Session					objSession			= GetSession( iApplicationID );
			
			// The application-wide edit right is required first. Each category is then filtered by
			// _EditIconCategory on its own ID.
			checkEditRights( iApplicationID );

			IconCategoryReader		iReader				= new IconCategoryReader();
			List<IconCategoryBag>	iconCategoryBagList	= new List<IconCategoryBag>();
			
			iconCategoryBagList.AddRange( iReader.GetIconCategories( iApplicationID ) );
			
			// List for holding all the categories we allows the user to see.
			// Categories that can not be seen by the user does not get not added to this list.
			List<IconCategoryBag>	allowedIconCategoryBagList	= new List<IconCategoryBag>();

			// Go through all categories
			for ( int i = 0; i < iconCategoryBagList.Count; i++ ) {

				IconReader				icoReader			= new IconReader();
				List<IconBag>			iconBagList			= new List<IconBag>();
				
				// Icons are fetched for every category, including ones filtered out below, only to
				// fill NrOfIcons. For example, a category holding 5 icons reports NrOfIcons = 5.
				iconBagList.AddRange( icoReader.GetIcons( iconCategoryBagList[i].ID ) );
			
				IconCategoryBag			iconBag				= new IconCategoryBag();
				iconBag.ID				= iconCategoryBagList[i].ID;
				iconBag.Name			= iconCategoryBagList[i].Name;
				iconBag.Description		= iconCategoryBagList[i].Description;
				iconBag.NrOfIcons		= iconBagList.Count;
				
				// Add category to allowed list if the user has the correct permission to do so.
				if ( objSession.CheckApplicationPrivilege( "_EditIconCategory", iconCategoryBagList[i].ID ) ) {
					allowedIconCategoryBagList.Add( iconBag );
				}
			}
			
			return new SerializationWrapper( allowedIconCategoryBagList, "result" );
		}// GetIconCategories
		

		/// <summary>
		/// Get icon categoiries with only view permissions
		/// </summary>
		/// <param name="iApplicationID">The application id</param>
		/// <returns>IconCategoryBag List (serialization)</returns>
		public SerializationWrapper GetIconCategoriesRead( int iApplicationID ) {
			// There is no application-wide check here. A category is returned only when
			// _UseIconCategory holds for its ID, so the result can be an empty list.
			Session objSession = GetSession( iApplicationID );

			IconCategoryReader iReader = new IconCategoryReader();
			List<IconCategoryBag> iconCategoryBagList = new List<IconCategoryBag>();
			
			iconCategoryBagList.AddRange( iReader.GetIconCategories( iApplicationID ) );
			
			// List for holding all the categories we allows the user to see.
			// Categories that can not be seen by the user does not get not added to this list.
			List<IconCategoryBag> allowedIconCategoryBagList = new List<IconCategoryBag>(  );

			// Go through all categories
			for ( int i = 0; i < iconCategoryBagList.Count; i++ ) {

				IconReader icoReader = new IconReader();
				List<IconBag> iconBagList = new List<IconBag>();
				
				iconBagList.AddRange( icoReader.GetIcons( iconCategoryBagList[i].ID ) );
			
				IconCategoryBag iconBag = new IconCategoryBag();
				iconBag.ID = iconCategoryBagList[i].ID;
				iconBag.Name = iconCategoryBagList[i].Name;
				iconBag.Description = iconCategoryBagList[i].Description;
				iconBag.NrOfIcons = iconBagList.Count;
				
				// Add category to allowed list if the user has the correct permission to do so.
				if ( objSession.CheckApplicationPrivilege( "_UseIconCategory", iconCategoryBagList[i].ID ) ) {
					allowedIconCategoryBagList.Add( iconBag );
				}				
			}
			
			return new SerializationWrapper( allowedIconCategoryBagList, "result" );
		}// GetIconCategoriesRead
		#endregion
		
	}// IconLibraryFacade
}
