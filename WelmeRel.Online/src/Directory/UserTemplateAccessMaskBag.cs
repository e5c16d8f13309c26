/*
 * Serializable bag form of an access mask; it fixes the mask flag, description and mapped
 * business-object type.
 */
using System;

using Privitix.Serialization;
using WelmeRel.CustomFields;

namespace WelmeRel.Online.Directory
{
    [SerializeAttribute]
    public class UserTemplateAccessMaskBag : UserTemplateBag
    {
        public UserTemplateAccessMaskBag()
        {
        }

        /// <summary>
        /// Always true with no setter, and serialized under the name "isAccessMask".
        /// </summary>
        [SerializeAttribute("isAccessMask")]
        public override Boolean IsAccessMask
        {
            get
            {
                return true;
            }
        }
        public override String Description
        {
            get
            {
                return "User template access mask";
            }
        }
        /// <summary>
        /// Links this bag to the UserTemplateAccessMask business object.
        /// </summary>
        public override Type RepresentingBOType
        {
            get
            {
                return typeof(UserTemplateAccessMask);
            }
        }
    }
}
