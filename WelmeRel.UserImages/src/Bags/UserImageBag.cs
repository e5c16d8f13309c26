/*
 * Serializable data carrier for one user image, filled by the reader DAO, whose two Src properties
 * hold ready-made data URIs. IsMarkedForDeletion is never set by the reader; UserImageValidator
 * filters on it.
 */
using Privitix.Serialization;

namespace WelmeRel.UserImages.Bags
{
    [Serialize]
    public class UserImageBag
    {
        [Serialize]
        public int Id { get; set; }

        [Serialize]
        public int UserId { get; set; }

        [Serialize]
        public bool IsPrimaryImage { get; set; }

        [Serialize]
        public string ThumbnailSrc { get; set; }

        [Serialize]
        public int Width { get; set; }

        [Serialize]
        public int Height { get; set; }

        [Serialize]
        public string FullSizeImageSrc { get; set; }

        [Serialize]
        public bool IsMarkedForDeletion { get; set; }
    }
}
