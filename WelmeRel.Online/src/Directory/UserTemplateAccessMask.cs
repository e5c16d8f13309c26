/*
 * Variant of UserTemplate flagged as an access mask. Its blank default matches the normal blank
 * template except that every standard item and every custom field item starts hidden.
 */
using System;
using WelmeRel.CustomFields;

namespace WelmeRel.Online.Directory
{
    public class UserTemplateAccessMask : UserTemplate
    {
        public UserTemplateAccessMask()
        {
            // Runs after the base constructor has installed the DAO, so the flag lands on that
            // object.
            this.DAO.IsAccessMask = true;
        }

        public static UserTemplateBag CreateAccessMaskDefault(Int32 iApplicationID)
        {
            var items = UserTemplateBag.DefaultItems;
            // Items are edited through the dictionary's keys, changing the item objects in place
            // rather than replacing entries.
            foreach (var key in items.Keys)
            {
                items[key].Visible = false;
            }

            CustomFieldTemplateBag customFieldTemplateBag = CreateEmptyCustomFieldTemplate(iApplicationID);

            // The null checks guard the loop against a bag, or an item list, that is absent.
            if (customFieldTemplateBag != null && customFieldTemplateBag.CustomFieldTemplateItems != null)
            {
                foreach (var customFieldTemplateItemBag in customFieldTemplateBag.CustomFieldTemplateItems)
                {
                    customFieldTemplateItemBag.Visible = false;
                }
            }

            UserTemplateAccessMaskBag template = new UserTemplateAccessMaskBag();
            template.ID = 0;
            template.Name = "Empty (Advanced)";
            
            template.Items = items;

            template.CustomFieldTemplate = customFieldTemplateBag;

            return template;
        }
    }
}
