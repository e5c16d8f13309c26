using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace Privitix.Mail
{
  /// <summary>
  /// Replaces ##key## placeholders with the values given.
  /// </summary>
  public class TemplateParser
  {
    static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <param name="strHTML">The template text which should be parsed</param>
    /// <param name="nameValuePairs">The key/value objekt which should be used</param>
    public static string Parse(string strHTML, NameValueCollection nameValuePairs)
    {
      // A null collection throws, but a null template with an empty collection is returned
      // unchanged.
      if (nameValuePairs == null)
      {
        var exArgument = new ArgumentException("No name value pairs was provided to parse against");
        logger.InfoException("Input parse name/values was null", exArgument);
        throw exArgument;
      }

      foreach (string strKey in nameValuePairs.AllKeys)
      {
        // The key and the value are both used literally; a missing value is replaced by empty text.
        string strValue = nameValuePairs[strKey] ?? string.Empty;
        strHTML = Regex.Replace(strHTML, Regex.Escape("##" + strKey + "##"), m => strValue);
      }

      return strHTML;
    }
  }
}
