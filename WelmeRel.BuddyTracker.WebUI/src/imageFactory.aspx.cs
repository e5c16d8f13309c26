/*
 * Generates small label images for usernames and returns them as the response body. The request
 * must carry "param" (a comma-separated list), "imageFormat" and "requestType", and only
 * "UsernameIcon" is acted on. The first parameter is the text and the optional second is a hex
 * colour. These are hashed into an integer that names a file in a disk cache under cache\images.
 * On a miss the image is drawn, with a black drop shadow and a short vertical stem, and saved to
 * the cache. Either way the image is written to the response with one-year public client caching.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Reflection;
using System.Security;
using Privitix.Configuration;
using Privitix.Web.UI;
using NLog;

namespace WelmeRel.BuddyTracker.WebUI
{
    public class imageFactory : PageBase
    {
        #region Local classes
        private enum m_requestType
        {
            UsernameIcon
        }
        #endregion
        #region Local Variables

        private DateTime m_PageLoadTime = DateTime.UtcNow;

        /// <summary>
        /// The 1x1 bitmap exists only to give MeasureString a drawing surface before the real
        /// bitmap's size is known.
        /// </summary>
        private Graphics m_measureGraphics = System.Drawing.Graphics.FromImage(new Bitmap(1, 1));
        /// <summary>
        /// The same font is used for measuring and for drawing, so the measured width matches the
        /// drawn text.
        /// </summary>
        private Font m_objFont = new Font("Verdana", 10, FontStyle.Bold);
        private string[] m_arrParams;
        private string m_strImageFormat;
        /// <summary>
        /// This is a relative path, and it is resolved against the site root through Server.MapPath
        /// when used.
        /// </summary>
        private const string CACHE_IMG_DIR = "cache\\images";

		private static Logger m_logger = LogManager.GetCurrentClassLogger();

        #endregion

        #region Private properties

        #region GetModifiedTime
        /// <summary>
        /// These static fields are shared by all requests in the application domain. If the file
        /// time cannot be read, DateTime.Now from type initialisation is kept.
        /// </summary>
        private static DateTime m_dtLastModified = System.DateTime.Now;
        private static bool bIsLastModInit = false;
        /// <summary>
        /// Last write time of the assembly, not later than now.
        /// </summary>
        private DateTime LastModified
        {
            get
            {
                try
                {
                    if (!bIsLastModInit)
                    {
                        // The flag is set before the attempt, so a failed lookup is not retried on
                        // later requests.
                        bIsLastModInit = true;
                        Uri AssemblyCodeBase = new Uri(this.GetType().Assembly.CodeBase);

                        if (AssemblyCodeBase != null && AssemblyCodeBase.IsFile)
                        {
                            string path = AssemblyCodeBase.LocalPath;

                            if (File.Exists(path))
                            {
                                m_dtLastModified = File.GetLastWriteTime(path);
                                DateTime dtNow = DateTime.Now;
                                // A write time in the future is clamped to now. For example, a
                                // file stamped one hour ahead reports the current time instead.
                                if (m_dtLastModified > dtNow) m_dtLastModified = dtNow;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("Exception getting modified time", ex);
                }
                return m_dtLastModified;
            }
        }
        #endregion GetModifiedTime

        #endregion Private properties
        #region Events

        #region Page events

        protected override void OnPreInit(EventArgs e)
        {
            m_PageLoadTime = DateTime.UtcNow;
            base.OnPreInit(e);
        }

        protected override void OnUnload(EventArgs e)
        {
            TimeSpan tsLoad = new TimeSpan(DateTime.UtcNow.Ticks - m_PageLoadTime.Ticks);
            m_logger.Info("LoadTime = {0}MS", tsLoad.TotalMilliseconds);


            base.OnUnload(e);

        }
        #endregion Page events
        #region Form events
        protected void Page_Load(object sender, EventArgs e)
        {
            // If any of the three keys is missing, no image is generated for the request.
            if (Request.QueryString["param"] != null && Request.QueryString["imageFormat"] != null && Request.QueryString["requestType"] != null)
            {
                // For example, "param=abc,FF8800" gives ["abc","FF8800"].
                this.m_arrParams = Request.QueryString["param"].Split(new char[] { ',' });
                this.m_strImageFormat = Request.QueryString["imageFormat"];
                String imageRequestType = Request.QueryString["requestType"];

                // Any requestType other than "UsernameIcon" falls through and writes nothing.
                switch (imageRequestType)
                {
                    case "UsernameIcon":
                        this.m_generateUsernameIcon(m_arrParams);
                        break;
                }
            }
        
        }
        #endregion Form events
        #endregion Events



        /// <summary>
        /// Set imageStream to response
        /// </summary>
        /// <param name="inImage"></param>
        private void m_setImageStream(Bitmap inImage)
        {
            ImageFormat imgFormat = null;
            String strContentType = null;
            // The values match with the leading dot included, so ".png" or ".gif" is expected, not
            // "png".
            switch (this.m_strImageFormat)
            {
                
                case ".png":
                    imgFormat = ImageFormat.Png;
                    strContentType = "image/png";
                    break;

                case ".gif":
                    imgFormat = ImageFormat.Gif;
                    strContentType = "image/gif";
                    break;
            }
            Response.Clear();
            Response.ContentType = strContentType;
            using (MemoryStream imageStream = new MemoryStream())
            {
                inImage.Save(imageStream, imgFormat);

                Byte[] bytearr = new Byte[imageStream.Length];

                // Save leaves the stream at its end, so the position is rewound before the bytes
                // are copied out.
                imageStream.Position = 0;

                imageStream.Read(bytearr, 0, (int)imageStream.Length);

                Response.BinaryWrite(bytearr);
            }
            
            // The bitmap is disposed here, so callers must not use it after this call.
            inImage.Dispose();
            // Clients may keep the image for a year, and shared caches may store it. Output
            // caching on the server is switched off.
            Response.Cache.SetExpires(DateTime.Now.AddYears(1));
            Response.Cache.SetCacheability(HttpCacheability.Public);
            Response.Cache.SetNoServerCaching();
        }

        /// <summary>
        /// Generate image with username and color.
        /// </summary>
        /// <param name="arrStrParams"> arrStrParams[0]: Username. arrStrParams[1]: Hex color</param>
        private void m_generateUsernameIcon(string[] arrStrParams)
        {
            // arrStrParams[0] is the label text, and arrStrParams[1] is an optional hex colour
            // without "#".
            if (arrStrParams.Length > 0)
            {
                Bitmap bmImage = null;
                Color cForeground = Color.Orange;
                if (arrStrParams.Length > 1)
                {
                    try
                    {
                        // "#" is prepended, so "FF8800" becomes "#FF8800". A value that does not
                        // parse throws, and the catch keeps orange.
                        cForeground = ColorTranslator.FromHtml("#" + arrStrParams[1]);
                    }
                    catch
                    {
                        //Default to orange
                    }
                }
                // The key mixes text and colour, so the same name in two colours is cached in two
                // files.
                int hashCode = this.m_getHashCode(arrStrParams[0], cForeground);
                bmImage = this.m_getFileCachedImage(hashCode);

                // A null result here covers both a cache miss and a cache file that failed to
                // load. Either way the image is rebuilt and written back to the cache.
                if (bmImage == null)
                {
                    bmImage = m_generateTextImage(arrStrParams[0], cForeground);
                    this.m_saveImage(bmImage, hashCode);
                }
                m_setImageStream(bmImage);

            }
            
        }

        /// <summary>
        /// Generate a image with text
        /// </summary>
        /// <param name="text"> text to show in image</param>
        /// <param name="foreground"> Foreground color of image</param>
        /// <returns></returns>
        private Bitmap m_generateTextImage(String text, Color foreground)
        {
            SizeF stringSize = m_measureGraphics.MeasureString(text, m_objFont);
            // The width is the measured text width plus 3 pixels, and the height is fixed at 30
            // pixels, which leaves room for the stem drawn from y 20 to 30.
            Bitmap bmImage = new Bitmap((int)stringSize.Width + 3, 30);

            using (Graphics drawingGraphic = Graphics.FromImage(bmImage))
            {

                using (Brush drawingBrush = new SolidBrush(foreground))
                {
                    using (Pen drawingPen = new Pen(drawingBrush))
                    {
                        drawingGraphic.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                        drawingGraphic.Clear(Color.Transparent);



                        // Despite its name, centerYPos is the horizontal midpoint of the text. For
                        // example, a width of 80 gives x 40.
                        int centerYPos = (int)(stringSize.Width / 2);
                        int stringBorderSize = 2;
                        int vertPosText = 2;
                        // i takes the values 2 and then 1, so two black copies are drawn 2 and 1
                        // pixels right and down. The coloured stem is drawn over them, which makes
                        // them read as a shadow.
                        for (int i = stringBorderSize; i > 0; i--)
                        {
                            drawingGraphic.DrawLine(Pens.Black, new Point(centerYPos + i, 20 + i), new Point(centerYPos + i, 30 + i));
                        }
                        drawingGraphic.DrawLine(drawingPen, new Point(centerYPos, 20), new Point(centerYPos, 30));

                        for (int i = stringBorderSize; i > 0; i--)
                        {
                            // The black text copies land at (4,4) and (3,3), and the coloured text
                            // is then drawn at (2,2) on top.
                            drawingGraphic.DrawString(text, m_objFont, Brushes.Black, stringBorderSize + i, vertPosText + i);
                        }

                        drawingGraphic.DrawString(text, m_objFont, drawingBrush, 2, 2);


                        // Pixels that still hold Color.Transparent from the Clear call are marked
                        // transparent in the bitmap.
                        bmImage.MakeTransparent(Color.Transparent);
                    }
                }
            }
           
            return bmImage;
        }

        /// <summary>
        /// Investigate if there is an existing cached image
        /// </summary>
        /// <param name="iHash">Hash used as filename</param>
        /// <returns></returns>
        private Bitmap m_getFileCachedImage(int iHash)
        {
            Bitmap bmImageFile = null;
            try
            {
                // The file name is the hash in decimal with no extension, so a negative hash gives
                // a name such as "-1234".
                FileInfo imgFileInfo = new FileInfo(Server.MapPath(Path.Combine(CACHE_IMG_DIR, iHash.ToString())));
                if (imgFileInfo.Exists)
                {
                    bmImageFile = new Bitmap(imgFileInfo.FullName);
                }
                else
                {
                    // The directory is created on a miss, so that the following m_saveImage call
                    // has somewhere to write.
                    if (!imgFileInfo.Directory.Exists)
                        imgFileInfo.Directory.Create();
                }
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Error Loading Image", ex); 
            }
            return bmImageFile;
        }

        /// <summary>
        /// Save image as file for future use.
        /// </summary>
        /// <param name="bmImage">Image to be cached to disk</param>
        /// <param name="iHash">Hash for filename</param>
        private void m_saveImage(Bitmap bmImage, int iHash)
        {
            try
            {
                String strFile = Server.MapPath(Path.Combine(CACHE_IMG_DIR, iHash.ToString()));
                bmImage.Save(strFile);
            }
            catch (Exception ex)
            {
                // A failed save is only logged, and the freshly drawn image is still sent to the
                // client.
                m_logger.ErrorException("Error saving image", ex);
            }
            
        }

        /// <summary>
        /// Generate a int32 from a string and a color
        /// </summary>
        /// <param name="strIdentifier"> String with username</param>
        /// <param name="color"> point color</param>
        /// <returns></returns>
        private int m_getHashCode(string strIdentifier, Color color)
        {
            // The two hash codes are combined with XOR into a single int that serves as the cache
            // file name.
            return strIdentifier.GetHashCode() ^ color.GetHashCode();
        }
           
        }

    

}
