using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Web.UI;
using WelmeRel.IconLibrary;

using NLog;

namespace WelmeRel.IconLibrary.Import {
	/// <summary>
	/// Control for importing icon images
	/// </summary>
	public class ImportControl : UserControlBase {

		#region << UTILITY CLASSES >>
		
		/// <summary>
		/// Class used to store a ListFormat key-pair value 
		/// </summary>
		public class Format {
			
			public String strHexCode;
			public String strName;
			
			public Format(String strHexCode, String strName){
				this.strHexCode = strHexCode;
				this.strName 	= strName;
			}// Format
		}// Class Format		
		#endregion
		
		#region << MEMBER FIELDS>>
		
		private int m_iApplicationID		= 0;
		private bool m_bUpdateSession		= false;
		private int m_iconCategoryID;

		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		
		// Warrning text on image loaded ...
		public CheckBox imageLoadedCheck		= new CheckBox();
		public string strBasePath		 	= System.Web.VirtualPathUtility.ToAbsolute("~/");
		
		#region "List structures"
		
			public List<Format> validFormats		= new List<Format>();
			public List<string> unsafeCharactersList= new List<string>();
		
		#endregion
		
		#endregion
			
		#region << CONTROLS ON ImportControl >>
		protected System.Web.UI.WebControls.FileUpload fuFile;
		protected System.Web.UI.WebControls.Label iconFileLabel;
		protected System.Web.UI.WebControls.Label iconGUIDLabel;
		protected System.Web.UI.WebControls.Label categoryName;
		protected System.Web.UI.WebControls.Button btnImport;
		#endregion

		#region << BEAN PROPERTIES >>
		public int ApplicationID {
			get {
				return m_iApplicationID;
			}
			set {
				m_iApplicationID = value;
			}
		}// ApplicationID
		
		
		/// <summary>
		/// Get/set ID of icon category
		/// </summary>
		public int IconCategoryID { get { return m_iconCategoryID; } set { m_iconCategoryID = value;} }
		
		
		/// <summary>
		/// Get/set whether the session should be updated
		/// </summary>
		public bool UpdateSession
		{
			get 
			{
				return m_bUpdateSession;
			}
			set 
			{
				m_bUpdateSession = value;
			}
		}
				
		
		/// <summary>
		/// Lang module name for this control.
		/// </summary>
		public override string LanguageModuleName {
			get { return "VehicleTracker"; }
		}// LanguageModuleName
		#endregion

		#region << PAGE LOAD>>
		
		/// <summary>
		/// Page load initializations
		/// </summary>
		protected override void Page_Load(object sender, EventArgs e)	{
			validFormats.Clear();
			validFormats.Add(new Format("89504E470D0A1A0A","PNG"));
			validFormats.Add(new Format("FFD8FF","jpg"));			
			validFormats.Add(new Format("474946383761","GIF"));
			validFormats.Add(new Format("474946383961","GIF"));

			unsafeCharactersList.Clear(  );
			unsafeCharactersList.Add( "<" );
			unsafeCharactersList.Add( ">" );
			unsafeCharactersList.Add( "%" );
			unsafeCharactersList.Add( "^" );
			unsafeCharactersList.Add( "[" );
			unsafeCharactersList.Add( "]" );
			unsafeCharactersList.Add( "`" );
			unsafeCharactersList.Add( "+" );
			unsafeCharactersList.Add( "$" );
			unsafeCharactersList.Add( "," );
			unsafeCharactersList.Add( "(" );
			unsafeCharactersList.Add( ")" );
			
			base.Page_Load(sender, e);
		}// Page_Load
	
		#endregion
		
		#region << HELPER METHODS>>		
		/// <summary>
		/// Get the base path
		/// </summary>
		/// <returns>The base path for the server</returns>
		public string getBasePath() {
			string strBasePath = "";
			strBasePath = ServerConfiguration.InstallationRootAbsolutePath + "/IIS/IconLibrary/";
			
			return strBasePath;
		}// getBasePath		
		#endregion
		
		#region << ON IMPORT CLICK >>

		/// <summary>
		/// Import an uploaded image file and save it in the database. Sets imageLoadedCheck to true and shows
		/// the guid and the handler link of the new icon in the labels.
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		protected void btnImport_Click( object sender, EventArgs e ) {
			try {				
				string fileName = fuFile.FileName;
				byte[] fileBytes = fuFile.FileBytes;
				string byteString = BitConverter.ToString( fileBytes );
				string noDashByteString = byteString.Replace( "-", "" );
				
				// Check if image type is valid and get type of image
				Format checkFormat = null;
				for( int i = 0; i < validFormats.Count; i++ ) {
					// The image type is valid when the file starts with its signature
					if (noDashByteString.StartsWith(validFormats[i].strHexCode, StringComparison.Ordinal)) {
						checkFormat = validFormats[i];
						break;
					}
				}// for
				
				if (checkFormat != null) {
					// Select image format:
					ImageFormat imageFormat;
					bool bUseTransparency =true;
					switch (checkFormat.strName) {
						case "GIF": 
							imageFormat = ImageFormat.Gif; 
							bUseTransparency= false;
							break;
						case "jpg": 
							imageFormat = ImageFormat.Jpeg; 
							bUseTransparency= false;
							break;
						default:
							imageFormat = ImageFormat.Png;
							break;
					}

					
					Bitmap sourceBitmap = new Bitmap( fuFile.FileContent );
					Bitmap resBitmap = null;
					byte[] resByteArray;
					// Resize if image is larger than 48x48, thumb will magically descide what to resize!
					if ( sourceBitmap.Width > 48 || sourceBitmap.Height > 48 ) {
						resBitmap = CreateThumbnail( sourceBitmap, 48, 48, bUseTransparency );
						resByteArray = ImageToByte( resBitmap );
						resBitmap.Dispose(  );
					} else {						
						// Use the image as is
						resByteArray = fuFile.FileBytes;
					}
					
					sourceBitmap.Dispose(  );

					String guid = Guid.NewGuid().ToString().Replace(/*hyphen*/"-", "").Replace(/*left curly bracket*/"{", "").Replace(/*right curly bracket*/"}", "");

					// Display the guid and the handler link of the icon
					iconGUIDLabel.Text = guid;
					iconFileLabel.Text = "ImageHandler.ashx?guid=" + guid;
					
					imageLoadedCheck.Checked = true;
					
					// Create the bag and save in database
					IconWriter iIconWriter = new IconWriter();					

					iIconWriter.IconCategoryID 	= IconCategoryID;
					iIconWriter.IconName		= fileName;
					iIconWriter.IconGuid 		= guid;
					iIconWriter.IconOffsetX		= 0;
					iIconWriter.IconOffsetY		= 0;
					iIconWriter.File			= resByteArray;
					iIconWriter.FileType		= "." + checkFormat.strName; // The file type is stored with a leading dot
					iIconWriter.Rotatable		= false;

					// Store it here
					iIconWriter.Update();											
				}
				
			} catch (Exception ex) {
				m_nlog.Error("Icon import failed: " + ex.ToString());
				imageLoadedCheck.Checked = false;
				iconGUIDLabel.Text = "";
				iconFileLabel.Text = "";
				
			}// try

		}// btnImport_Click
		
		
		/// <summary>
		/// Conver an image into an array of bytes.
		/// </summary>
		/// <param name="img">The image to convert.</param>
		/// <returns>An array of bytes.</returns>
		public static byte[] ImageToByte(System.Drawing.Image img)
		{
			ImageConverter converter = new ImageConverter();
			return (byte[])converter.ConvertTo(img, typeof(byte[]));
		}// ImageToByte
		
		
		/// <summary>
		/// Thumbnail creator, used for scaling very large images without getting significant details destroyed ...
		/// </summary>
		/// <param name="loBMP">The source bmp</param>
		/// <param name="iWidth">Width of desired thumbnailimage</param>
		/// <param name="iHeight">Height of desired thumbnail image</param>
		/// <param name="bTransparent">Determine if images should use transparent background</param>
		/// <returns>A thumbnail of the source bmp</returns>
		public static Bitmap CreateThumbnail( Bitmap loBMP, int iWidth, int iHeight, bool bTransparent ) {
			Bitmap imgOut = null;

			try {
				System.Drawing.Imaging.ImageFormat loFormat = loBMP.RawFormat;
												
				decimal  lnRatio;
				int lnNewWidth = 0;
				int lnNewHeight = 0;

				//*** If the image is smaller than a thumbnail just return it
				if ( loBMP.Width < iWidth && loBMP.Height < iHeight )
					return loBMP;
				
				if ( loBMP.Width > loBMP.Height) {					
					lnRatio = (decimal)iWidth / loBMP.Width;
					lnNewWidth = iWidth;
					decimal  lnTemp = loBMP.Height * lnRatio;
					lnNewHeight = (int)lnTemp;
				} else {
					lnRatio = (decimal)iHeight / loBMP.Height;
					lnNewHeight = iHeight;
					decimal  lnTemp = loBMP.Width * lnRatio;
					lnNewWidth = (int)lnTemp;				
				}
				
				imgOut = new Bitmap(lnNewWidth, lnNewHeight);

				
				Graphics g = Graphics.FromImage(imgOut);
				
				// The interpolation mode is set to high and specific smoothing options are defined as well. And of course, the graphic object that will be used to resize the original image will have to be called. The DrawImage method finally takes care of resizing and certain anti-aliasing actions. It has to be provided with the amount of information from the source image which shall be used. In this case, the whole original image is used as it may be seen from the two parameters locating the upper left (0, 0) and lower right (width, height) corners.
				g.InterpolationMode	= System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				g.SmoothingMode		= System.Drawing.Drawing2D.SmoothingMode.HighQuality;				
				g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
				g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				
				if( bTransparent )
					g.FillRectangle( Brushes.Transparent, 0, 0, lnNewWidth, lnNewHeight );
				else
					g.FillRectangle( Brushes.White, 0, 0, lnNewWidth, lnNewHeight );
				
				g.DrawImage( loBMP, 0, 0, lnNewWidth, lnNewHeight );
											
				g.Dispose(  );
			}catch {
				return null;
			}

			return imgOut;
		}// CreateThumbnail
		#endregion
		
	}// Import_Control.ascx
}
