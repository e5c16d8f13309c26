using Privitix.IO;
using static Privitix.Serialization.Xml;
using System;
using System.Text;
using System.Xml;
using System.Threading;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Helper class used for writing an object implementing the Privitix.Serialization.Xml.IExportable to an xml file.
    /// </summary>
    public class ExportableXmlWriter : FileAccess
    {
        public ExportableXmlWriter(string strXmlFilePath)
            : base(strXmlFilePath)
        {
        }

        /// <summary>
        /// An existing file is deleted before writing, so failing to delete or to open the file
        /// throws IOException before anything is serialized.
        /// </summary>
        public void WriteXML(IExportable exportable)
        {
            // Remove the file if it exists
            if (DeleteXmlFile())
            {
                // Try to create a writer
                XmlWriter writer = TryCreateWriter(30, 2000);

                if (writer != null)
                {
                    try
                    {
                        // Serialize the object.
                        Privitix.Serialization.Xml.Serialize(exportable, writer);
                        writer.Flush();
                        writer.Close();
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException(ex.GetType().ToString(), ex);
                        m_nlog.Error("Error when XML serializing IExportable object");
                        throw;
                    }
                    finally
                    {   // Make sure we close the writer
                        if (writer != null)
                            writer.Close();
                    }
                }
                else
                {
                    throw new System.IO.IOException("Could not get XML writer for file " + m_strXmlFilePath);
                }
            }
            else
            {
                throw new System.IO.IOException("Could not delete existing XML file " + m_strXmlFilePath);
            }
        }

        /// <summary>
        /// Returns null once the retries are used up, and WriteXML turns that into an IOException.
        /// </summary>
        private XmlWriter TryCreateWriter(
            int iMaxTries,
            int iSleepMilliseconds)
        {
            // Try to create a writer
            XmlWriter writer = null;

            int iFileAccessTry = iSleepMilliseconds;
            int iTotalNumberOfTries = iMaxTries;
            bool blnTryWriteFile = true;
            int iTryCounter = 0;
            while (blnTryWriteFile)
            { // To handle the situation when something else accesses the file while we are about to
                // write it. We wait a specified amount of time between each try and try up to a 
                // specified amount of times.
                try
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    // Most file transfers are using UTF8.
                    settings.Encoding = new UTF8Encoding(false);
                    // Use Fragment to allow for top level text nodes.
                    settings.ConformanceLevel = ConformanceLevel.Fragment;

                    writer = XmlWriter.Create(m_strXmlFilePath, settings);
                    blnTryWriteFile = false;
                }
                catch (Exception e)
                {
                    if (++iTryCounter > iTotalNumberOfTries)
                    {
                        blnTryWriteFile = false;
                        m_nlog.Error(
                            "Could not access file: {0}. Stop retrying. Error message: {1}",
                            m_strXmlFilePath, e.ToString());
                    }
                    else if (iTryCounter < iTotalNumberOfTries)
                    {
                        Thread.Sleep(iFileAccessTry);
                    }
                }
            }
            return writer;
        }

        #region logging

        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #endregion


    }
}
