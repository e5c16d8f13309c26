/*
 * Writes a jagged string array to a caller's stream as delimited text, one line per inner array,
 * escaping each cell and joining cells with a separator. The separator comes from the current
 * session's locale and is resolved once per exporter instance, so joining and escaping always use
 * the same value.
 */
using System.IO;
using System.Collections.Generic;
using System.Text;
using Privitix.Directory;
using System.Globalization;

namespace WelmeRel.Online.ApplicationConsole
{
  public class ApplicationConsoleCSVExporter
  {
    /// <summary>
    /// Cached list separator; null means Separator has not resolved it yet.
    /// </summary>
    private string m_strSeparator= null;

    public void ExportApplicationConsole(int iApplicationID, Stream stream, string[][] csvArr)
    {
      TextWriter textWriter = new StreamWriter(stream, Encoding.UTF8);

      foreach (var arr in csvArr)
      {
        List<string> listToOutput = new List<string>();
        foreach (var p in arr)
        {
          string strEscapeString = escapeString(p);
          listToOutput.Add(strEscapeString);
        }
        textWriter.WriteLine(string.Join(Separator, listToOutput.ToArray()));
      }
      // Flushing without disposing the writer pushes the buffered text into the stream and leaves
      // the stream open for the caller.
      textWriter.Flush();
    }

    protected string Separator
    {
      get
      {
        if (m_strSeparator == null)
        {
          if (Session.CurrentSession != null)
          {
            m_strSeparator = Session.CurrentSession.Locale.CultureInfo.TextInfo.ListSeparator;
          }
          // A missing session or an empty locale separator falls back to the invariant culture's
          // comma.
          if (string.IsNullOrEmpty(m_strSeparator))
          {
            m_strSeparator = CultureInfo.InvariantCulture.TextInfo.ListSeparator;
          }
        }
        return m_strSeparator;
      }
    }

    public string escapeString(string strValue)
    {
      // first double quotes
      strValue = strValue.Replace("\"", "\"\"");
      // then enclose in quotes where needed
      if (
        strValue.IndexOf(Separator, System.StringComparison.Ordinal) > -1 ||
        strValue.IndexOf("\"\"", System.StringComparison.Ordinal) > -1 ||
        strValue.IndexOf("\r", System.StringComparison.Ordinal) > -1 ||
        strValue.IndexOf("\n", System.StringComparison.Ordinal) > -1
        )
      {
        // With a comma separator, say "hi" becomes say ""hi"", which contains a doubled quote and
        // so is written as "say ""hi"""; a,b becomes "a,b".
        strValue = "\"" + strValue + "\"";
      }
      return strValue;
    }
  }
}
