using System.Text;
using System.Xml;

namespace Privitix.IO
{
    /// <summary>
    /// Loads and saves ConfigurationFile.
    /// </summary>
    public static class ConfigurationFileWriter
    {
        public static ConfigurationFile Load(string strFilePath)
        {
            XmlDocument doc = new XmlDocument();
            // No external DTDs or entities are fetched while the file is parsed.
            doc.XmlResolver = null;
            // Keeps the file's own whitespace, so a Load followed by Save leaves the untouched
            // parts laid out as before.
            doc.PreserveWhitespace = true;
            doc.Load(strFilePath);
            return new ConfigurationFile(doc);
        }

        /// <summary>
        /// Writes the file as UTF-8, replacing an existing one.
        /// </summary>
        public static void Save(ConfigurationFile configurationFile, string strFilePath)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            // false writes no byte order mark.
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(strFilePath, settings))
            {
                configurationFile.Document.Save(writer);
            }
        }
    }
}
