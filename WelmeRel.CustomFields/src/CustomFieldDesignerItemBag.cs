/*
 * Describes one item of a custom field designer by tying its own ID to a designer ID and holding
 * the field's type, label and default value as strings; both IDs use explicit serialized names,
 * and only the item ID is marked Required.
 */
using System;
using Privitix.Serialization;
using Privitix.Web;
using Privitix.Validation.Client;

namespace WelmeRel.CustomFields
{      
    [Serialize]
    public class CustomFieldDesignerItemBag : ViewBag
    {
        public CustomFieldDesignerItemBag(int iDesignerItemID, int iDesignerID, string strType, string strLabel, string strDefaultValue)
        {
            this.ID = iDesignerItemID;
            this.DesignerID = iDesignerID;            
            this.Type = strType;
            this.Label = strLabel;            
            this.DefaultValue = strDefaultValue;
        }

        public CustomFieldDesignerItemBag() { }

        [Serialize("designerItemID"), Required]
        public int ID { get; set; }

        [Serialize("designerID")]       
        public int DesignerID { get; set; }

        [Serialize]      
        public string Type { get; set; }
      
        [Serialize]       
        public string Label { get; set; }
      
        [Serialize]       
        public string DefaultValue { get; set; }

        /// <summary>
        /// Read-only alias that returns ID, so it always reports the same number.
        /// </summary>
        [Obsolete("Use ID")]
        public int DesignerItemID
        { 
            get { return this.ID; }
        }
    }
}
