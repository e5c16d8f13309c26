using System;
using System.Globalization;

namespace Privitix.Template
{
    /// <summary>
    /// Formats dates for templates. The custom format "AP" gives the current culture's AM or PM
    /// designator (empty in cultures without one); other formats are the standard DateTime
    /// formats.
    /// </summary>
    public class DateTimeFormatter : IFormatProvider, ICustomFormatter
    {
        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (arg is DateTime)
            {
                DateTime dt = (DateTime)arg;
                if (format == "AP")
                {
                    DateTimeFormatInfo dtfi = CultureInfo.CurrentCulture.DateTimeFormat;
                    return dt.Hour < 12 ? dtfi.AMDesignator : dtfi.PMDesignator;
                }
                return dt.ToString(format, CultureInfo.CurrentCulture);
            }

            IFormattable formattable = arg as IFormattable;
            if (formattable != null)
                return formattable.ToString(format, CultureInfo.CurrentCulture);
            return arg != null ? arg.ToString() : String.Empty;
        }
    }
}
