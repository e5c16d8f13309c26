/*
 * Holds a device definition's identifying and descriptive fields as public settable properties,
 * with the public parameterless constructor that XmlSerializer requires; nothing in this class
 * fills them.
 */
namespace WelmeRel.Directory.Service.soap.views
{
    public class SoapDeviceDefinition
    {
        public SoapDeviceDefinition() {}

	    // Fields
        public int     ID                            {get; set;}
        public string  Name                          {get; set;}
        public string  ProtocolID                    {get; set;}
        public string  NamespaceName                 {get; set;}
        public string  Description                   {get; set;}
        public string  DeviceIdentifierLabel         {get; set;}        
    }
}
