/*
 * Serializable view of a user template: an ID, a name and a list of SoapUserTemplateItem entries.
 */
using System.Collections.Generic;
using WelmeRel.Online.Directory;

namespace WelmeRel.Directory.Service.soap.views
{
    public class SoapUserTemplate
    {
        public SoapUserTemplate() {}

        public SoapUserTemplate(UserTemplate ut)
        {
        }
        
        public int                      ID                  {get; set;}
        public string                   Name                {get; set;}
        /// <summary>
        /// Items stays null unless a caller assigns it.
        /// </summary>
        public List<SoapUserTemplateItem>  Items             {get; set;}
    }
}
