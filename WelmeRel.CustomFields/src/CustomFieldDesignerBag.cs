/*
 * Carries a custom field designer's identity between server and client: its ID, owning application
 * ID and namespace, with the two IDs serialized under the names designerID and applicationID and
 * marked Required.
 */
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Validation.Client;
using Privitix.Web;

namespace WelmeRel.CustomFields
{      
    [Serialize]
    public class CustomFieldDesignerBag : ViewBag
    {
        public CustomFieldDesignerBag(int iDesignerID, int iApplicationID, string strNamespace)
        {
            this.ID = iDesignerID;
            this.ApplicationID = iApplicationID;
            this.Namespace = strNamespace;
        }
        
        public CustomFieldDesignerBag()
        { 
        }

        [Serialize("designerID"), Required]
        public int ID { get; set; }

        [Serialize("applicationID"), Required]
        public int ApplicationID { get; set; }
       
        [Serialize]
        public string Namespace { get; set; }

        /// <summary>
        /// Unlike the other properties, this list has no Serialize attribute, and neither
        /// constructor fills it.
        /// </summary>
        public List<int> CustomFieldDesignerItems { get; set; } 
    }
}
