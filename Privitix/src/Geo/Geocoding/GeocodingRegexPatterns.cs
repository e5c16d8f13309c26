namespace Privitix.Geo.Geocoding
{
    public static class GeocodingRegexPatterns
    {
        /// <summary>
        /// These are pattern strings only; how each one is applied is up to the caller.
        /// </summary>
        public static string ANY_NON_DIGIT = @".+\D.+ | ^\D.+ | .+\D$";

        public static string STREET_BOX_PATTERN = @"s/^(BOX.*)|.*/$1/";

        public static string STREET_NAME_PATTERN = @"^\D+(?=\s\d)|(?!\d+[A-Za-z]\s)([A-Za-z]+[ \t]*)*$";
        
        public static string STREET_NUMBER_PATTERN = @"^(\d+|\d+[A-Za-z])(?=\s[A-Za-z])|(?![A-Za-z]+\s)\d.+$";

    }
}
