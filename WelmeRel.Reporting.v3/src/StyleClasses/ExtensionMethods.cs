/*
 * Converts HTML hex colour strings into System.Drawing colours, returning a default when the text
 * is not a recognised hex form; the one-argument overload defaults to white.
 */
using System.Drawing;

namespace WelmeRel.Reporting.v3.StyleClasses
{
    public static class ExtensionMethods
    {
        public static Color GetColorFromHtmlOrDefault( this string value )
        {
            return GetColorFromHtmlOrDefault( value, Color.White );
        }

        public static Color GetColorFromHtmlOrDefault( this string value, Color default_color )
        {
            // Only # followed by exactly three or six hex digits reaches ColorTranslator:
            // "#1a2B3c" and "#abc" parse, while "red", "1a2b3c" or "#1234" return the default.
            if( string.IsNullOrEmpty( value ) || ! System.Text.RegularExpressions.Regex.IsMatch( value, "^#([A-Fa-f0-9]{6}|[A-Fa-f0-9]{3})$" ) )
            {
                return default_color;
            }
            else
            {
                return ColorTranslator.FromHtml( value );
            }
        }
    }
}
