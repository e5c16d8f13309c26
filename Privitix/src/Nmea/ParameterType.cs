using System;

namespace Privitix.Nmea
{
    /// <summary>
    /// Usually a NMEA statement has a STRING TYPE for each parameter. Example: GPGGA=$GPGGA,<time>,[DDDmm.ddddd],N,[DDDDmm.ddddd],E,[0,1,2],....
    /// When working with FRSCH you usually know the type of all parameters, and these are added manualy in the INFIELD part of the iNMEA message.
    /// An example would be $GPDTM__FRSCH_STRINGLIST<NMEA><*CATEGORY is NMEA Char[5]" in which the Nmea part is the GPDTM nmea statement. This
    /// was much complicated and should no longer be used. Use the INFIELD expedition!
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// Plain parameter just a text separated by $GPGGA, in example <code>$GPTDM,12,34,13123123</code>. There is no way to infer the type of a item in a collection.
        /// </summary>
        Inline,

        /// <summary>
        /// Cannot infer type from this. Using <code>$GPGGA_FRSCH_STRINGLIST<GPGGA><*CATEGORY is GPGGA Char[5]"></code>, Alternatively the 
        /// Infield may provide this information with the INFIELD tag (recomended).
        /// </summary>
        Nmea
    }
}
