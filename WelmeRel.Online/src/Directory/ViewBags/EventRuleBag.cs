/*
 * Event rule summary for the page: ID (serialized as "id"), name, description, a UI-support flag
 * and a list of warnings. The five-argument constructor fills these field by field.
 */
using System.Collections.Generic;

using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
	[Serialize]
	public class EventRuleBag : ViewBag
    {
		public EventRuleBag()
        {
		}

        /// <summary>
        /// The warnings list is stored as given, not copied, so later changes by the caller show in
        /// the bag.
        /// </summary>
        public EventRuleBag(int iID, string strName, string strDescription, bool bSupportUI, List<string> arrWarnings)
		{
			ID = iID;
			Name = strName;
			Description = strDescription;
            SupportUI = bSupportUI;
            Warnings = arrWarnings;
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public string Description { get; set; }

        [Serialize]
        public bool SupportUI { get; set; }

        [Serialize]
        public List<string> Warnings { get; set; }
    }
}
