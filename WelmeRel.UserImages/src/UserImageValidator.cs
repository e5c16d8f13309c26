/*
 * Checks and strips data URI headers on Base64 image strings, and picks out the ids of images
 * flagged for deletion.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using WelmeRel.UserImages.Bags;

namespace WelmeRel.UserImages
{
    public static class UserImageValidator
    {
        public static bool ValidateBase64Image(string base64Image)
        {
            // Case-insensitive, and the MIME part is optional, so data:;base64, followed by Base64
            // also passes. Up to two trailing = signs are allowed, and an empty payload fails
            // because at least one Base64 character is required.
            const string regexPattern = "^data:(image/(jpg|jpeg|gif|bmp|png))?;base64,([a-zA-Z0-9\\+/]+={0,2})$";
            return Regex.IsMatch(base64Image, regexPattern, RegexOptions.IgnoreCase);
        }

        public static string RemoveBase64Headers(string base64Image)
        {
            // Uses the same header as the validation pattern, and a string without that header is
            // returned unchanged.
            const string regexPattern = "^data:(image/(jpg|jpeg|gif|bmp|png))?;base64,";
            var cleanedUpImageString = Regex.Replace(base64Image, regexPattern, string.Empty,
                                                     RegexOptions.IgnoreCase);
            return cleanedUpImageString;
        }

        /// <summary>
        /// Returns the Id's for images that are marked for deletion.
        /// </summary>
        public static IEnumerable<int> GetImageIdsMarkedForDeletion(IEnumerable<UserImageBag> userImages)
        {
            // Lazy: nothing is read until the result is enumerated, and a null input throws only
            // then. The ids produced here fit UserImageDataWriter.RemoveMany.
            foreach (var userImage in userImages)
            {
                if (userImage.IsMarkedForDeletion)
                {
                    yield return userImage.Id;
                }
            }
        }
    }
}
