/*
 * Normalizes raw custom field strings: checkbox values map to "yes", "no" or empty, and list
 * values are looked up in a choices string of alternating keys and display values.
 */
using System;
using System.Collections.Generic;

namespace WelmeRel.CustomFields
{
    public static class Util
    {
        /// <summary>
        /// Matches true, 1 and yes or false, 0 and no, ignoring case; anything else, such as "Y",
        /// gives an empty string.
        /// </summary>
        public static string ToCheckboxValue(string strValue)
        {
            List<string> listTrue = new List<string> { "true", "1", "yes" };
            List<string> listFalse = new List<string> { "false", "0", "no" };

            strValue = strValue.ToLowerInvariant();

            return 
                listTrue.Contains(strValue) ? "yes" :
                listFalse.Contains(strValue) ? "no" : String.Empty;
        }

        public static string ToCheckboxValue(string strValue, string strDefaultValue)
        { 
            string strTranslatedValue = ToCheckboxValue(strValue);        
            if (String.IsNullOrEmpty(strTranslatedValue)) // Get and compare to default value
            {
                strTranslatedValue = ToCheckboxValue(strDefaultValue);
            }
            return strTranslatedValue;
        }

        public static string ToListValue(string strValue, string strDefaultValue, string strChoices)
        {
            Dictionary<string, string> dictChoices = new Dictionary<string, string>();

            // The pattern string becomes a character array, so Split breaks on each of its
            // characters separately, not on a regex. For "a<Apple>b<Banana>" it yields a, Apple,
            // b, Banana and an empty tail, giving the pairs a to Apple and b to Banana; a repeated
            // key makes Add throw.
            string[] strParts = strChoices.Split(@"\<(.*?)\>".ToCharArray());

            int i = 1;
            while (i < strParts.Length)
            {
                dictChoices.Add(strParts[i - 1], strParts[i]);
                i += 2;
            }

            return dictChoices.ContainsKey(strValue) ? dictChoices[strValue] : strDefaultValue;
        }
    }
}
