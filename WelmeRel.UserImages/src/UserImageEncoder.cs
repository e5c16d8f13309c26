/*
 * Converts images between Base64 text, byte arrays and GDI+ Image objects, and scales images to
 * fit a bounding box. The byte and Base64 overloads are thin wrappers. The Image overloads first
 * save to an in-memory stream in the format from UserImageSettings.ImageEncoding.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using WelmeRel.UserImages.DataAccess;

namespace WelmeRel.UserImages
{
    public static class UserImageEncoder
    {
        public static string ConvertToBase64(byte[] imageBytes)
        {
            return Convert.ToBase64String(imageBytes);
        }

        public static string ConvertToBase64(Image image)
        {
            using (var stream = new MemoryStream())
            {
                // The result is bare Base64 without a data URI header, re-encoded as JPEG whatever
                // the source format was.
                image.Save(stream, UserImageSettings.ImageEncoding.Format);
                byte[] imageBytes = stream.ToArray();
                return Convert.ToBase64String(imageBytes);
            }
        }

        public static byte[] ConvertToByteArray(string base64Image)
        {
            return Convert.FromBase64String(base64Image);
        }

        public static byte[] ConvertToByteArray(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, UserImageSettings.ImageEncoding.Format);
                return stream.ToArray();
            }
        }

        public static Image ConvertToBitmap(string base64Image)
        {
            // A malformed Base64 string throws FormatException here, before the try block below is
            // reached.
            return ConvertToBitmap(ConvertToByteArray(base64Image));
        }

        public static Image ConvertToBitmap(byte[] imageBytes)
        {
            Image bitmap;

            using (MemoryStream ms = new MemoryStream(imageBytes))
            {
                try
                {
                    // Copying into a new Bitmap detaches the result from the stream, which GDI+
                    // needs kept open for an image loaded with Image.FromStream, so disposing ms
                    // afterwards is fine.
                    bitmap = new Bitmap(Image.FromStream(ms));
                }
                catch
                {
                    // Any decoding failure becomes this generic exception, and the original error
                    // is dropped.
                    throw new Exception("Invalid image");
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Keeps the aspect ratio and never enlarges. Example: 4000 by 3000 into 384 by 384 gives
        /// ratios 0.096 and 0.128; the smaller wins, giving 384 by 288 after flooring.
        /// </summary>
        public static Image GenerateThumbnail(Image image, int maxWidth, int maxHeight)
        {
            int finalWidth = 0;
            int finalHeight = 0;

            if (image.Size.Width <= maxWidth && image.Size.Height <= maxHeight)
            {
                finalHeight = image.Size.Height;
                finalWidth = image.Size.Width;
            }
            else
            {
                var widthRatio = (double)maxWidth / (double)image.Size.Width;
                var heightRatio = (double)maxHeight / (double)image.Size.Height;
                var ratio = widthRatio < heightRatio ? widthRatio : heightRatio;

                finalHeight = (int)Math.Floor((double)image.Size.Height * ratio);
                finalWidth = (int)Math.Floor((double)image.Size.Width * ratio);
            }

            // A new Bitmap is returned even when the size is unchanged, so the caller owns a
            // separate image.
            return new Bitmap(image, new Size(finalWidth, finalHeight));
        }
    }
}
