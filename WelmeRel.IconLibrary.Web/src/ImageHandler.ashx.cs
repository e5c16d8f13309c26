using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Services;
using System.Drawing;
using System.IO;

namespace WelmeRel.IconLibrary {
	/// <summary>
	/// Serves a stored icon image by its guid
	/// </summary>
	[WebService(Namespace = "http://tempuri.org/")]
	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
	public class ImageHandler : IHttpHandler {
	
		public void ProcessRequest (HttpContext context) {
			// Get the query parameters
			string strIconGuid = context.Request.QueryString["guid"];
			
			// Load the icon
			IconWriter bagIcon = new IconWriter(  );
			bagIcon.LoadByGuid( strIconGuid );
			
			// Set the caching headers. The header is set before the stream is written.
			// The caching headers let the browser make the caching decisions for us.

			// See the following RFC for more info about caching
			// http://ietf.org/rfc/rfc2616.txt ( Section 13.1.4 - Representation of caching )
			
			if(bagIcon.FileType != null)
			{
				// The icon exists
				byte[] file = bagIcon.File;
				string fileType = bagIcon.FileType;
				// Every dot is removed, so ".png" and "png" both give the content type
				// "image/png".
				fileType = fileType.Replace(".", ""); // Remove unwanted previous dot sign ( Fix so both .png and png is allowed )
			
                // The stored icon may be cached by the browser for 30 days from now (UTC). The
                // missing-icon branch sets no expiry, so its placeholder does not get this
                // lifetime.
                context.Response.Cache.SetExpires(DateTime.UtcNow.AddDays(30));

				// Set the content type
				context.Response.ContentType = "image/" + fileType;

				// Write the image
				context.Response.OutputStream.Write( file, 0, file.Length );
			}
			else
			{
                // No icon was found with the given guid
                // Create replacement sign that tells that no icon was found
				Font fntText = new Font(System.Drawing.FontFamily.GenericSansSerif, 8f);                
				// The placeholder is the word "Null" in red on white, in an 8pt sans-serif font,
				// on a bitmap sized to the text.
				Image imgReplacement = DrawText("Null",fntText, Color.Red, Color.White);
					
				// Convert the image into a byte array
				byte[] file	= ImageToByte(imgReplacement);
					
				context.Response.ContentType = "image/bmp";
					
				// Write the image
				context.Response.OutputStream.Write( file, 0, file.Length );				
			}
		}// ProcessRequest
 
		public bool IsReusable {
			get {
				// Returning false makes ASP.NET create a new handler instance for each request
				// instead of reusing one.
				return false;
			}
		}
		
		/// <summary>
		/// Convert an Image into an array of bytes.
		/// </summary>
		/// <param name="img">The image to convert.</param>
		/// <returns>An array of bytes.</returns>
		public static byte[] ImageToByte(Image img)
		{
			ImageConverter converter = new ImageConverter();
			return (byte[])converter.ConvertTo(img, typeof(byte[]));
		}// ImageToByte
		
		
		/// <summary>
		/// The returned image is not disposed here, so the caller owns it.
		/// </summary>
		private Image DrawText(String strText, Font font, Color textColor, Color backColor)
		{
			//first, create a dummy bitmap just to get a graphics object
			Image img = new Bitmap(1, 1);
			Graphics drawing = Graphics.FromImage(img);
 
			//measure the string to see how big the image needs to be
			SizeF textSize = drawing.MeasureString(strText, font);
 
			//free up the dummy image and old graphics object
			img.Dispose();
			drawing.Dispose();
 
			//create a new image of the right size
			img = new Bitmap((int)textSize.Width, (int)textSize.Height);
 
			// The size above is truncated from the measured floats. For example, a 30.7 x 12.9
			// measurement gives a 30 x 12 bitmap.
			drawing = Graphics.FromImage(img);
 
			//paint the background
			drawing.Clear(backColor);
 
			//create a brush for the text
			Brush textBrush = new SolidBrush(textColor);
 
			// Drawing at 0,0 places the text at the top-left of the measured box.
			drawing.DrawString(strText, font, textBrush, 0, 0);
 
			drawing.Save();
 
			textBrush.Dispose();
			drawing.Dispose();

 			return img;			
		}// DrawText		
	}// ImageHandler
}
