/*
 * Holds one icon's identity, category link, anchor offsets, rotation flag, image bytes and file
 * type, as data passed between readers, writers and views. Only the members carrying the serialize
 * attribute are marked for serialization, under the given key or, where none is given, the
 * attribute's default.
 */
using System;

namespace WelmeRel.IconLibrary
{
    [Privitix.Serialization.SerializeAttribute]
    public class IconBag : Privitix.Web.ViewBag
    {
        [Privitix.Serialization.SerializeAttribute("iconID")]
        [Privitix.Validation.Client.RequiredAttribute]
        public int IconID { get; set; }

        [Privitix.Serialization.SerializeAttribute("categoryID")]
        public int CategoryID { get; set; }

        [Privitix.Serialization.SerializeAttribute("iconOffsetX")]
        public int IconOffsetX { get; set; }

        [Privitix.Serialization.SerializeAttribute("iconOffsetY")]
        public int IconOffsetY { get; set; }

        [Privitix.Serialization.SerializeAttribute("rotatable")]
        public bool Rotatable { get; set; }

        [Privitix.Serialization.SerializeAttribute]
        public String IconName { get; set; }

        [Privitix.Serialization.SerializeAttribute]
        public String IconGUID { get; set; }

        /// <summary>
        /// A public field rather than a property, and without the serialize attribute, so the raw
        /// image bytes are not among the marked members; callers read and set it directly.
        /// </summary>
        public byte[] File;

        [Privitix.Serialization.SerializeAttribute]
        public String FileType { get; set; }



        /// <summary>
        /// Copies each argument into the member of the same meaning with no checks, so null strings
        /// or a null byte array are stored as given.
        /// </summary>
        public IconBag(int iIconID, int iCategoryID, int iIconOffsetX, int iIconOffsetY, String strIconName, String strIconGUID,
            byte[] arrFile, String strFileType, bool bRotatable)
        {
            IconID = iIconID;
            CategoryID = iCategoryID;            
            IconOffsetX = iIconOffsetX;
            IconOffsetY = iIconOffsetY;
            IconName = strIconName;
            IconGUID = strIconGUID;            
            File = arrFile;
            FileType = strFileType;
            Rotatable = bRotatable;
        }

        public IconBag()
        {
        }
    }
}
