/*
 * Carries only an accumulator's ID for SOAP output; the public parameterless constructor is what
 * XmlSerializer needs to create instances.
 */
using System.Xml.Serialization;
using WelmeRel.Online.Accumulator;

namespace WelmeRel.Directory.Service.soap.views
{
    public class SoapAccumulator
    {
        public SoapAccumulator() {}

        public SoapAccumulator(Accumulator acc)
        {
            // A null accumulator leaves ID at its default of 0.
            if(acc != null)
            {
                ID = acc.ID;
            }
        }

        public int ID
        {
            get; set;
        }
    }
}
