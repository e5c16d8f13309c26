/*
 * Describes one field of a user template by its FieldID, with flags for whether the field is
 * required and whether it is visible.
 */
namespace WelmeRel.Directory.Service.soap.views
{
    public class SoapUserTemplateItem
    {
        // Constructor
        public SoapUserTemplateItem() {}

        public string   FieldID         { get; set; }
        public bool     Required        { get; set; }
        public bool     Visible         { get; set; }
    }
}
