using Privitix.IO;
using System;
using System.Xml;
using System.Threading;
using NLog;
using System.IO;

namespace WelmeRel.Deploy
{
    public class ImportableXmlReader : Privitix.IO.FileAccess
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructor for ImportableXmlReader
        /// </summary>
        /// <param name="strXmlFilePath">File path of the xml file to read</param>
        public ImportableXmlReader(string strXmlFilePath)
            : base(strXmlFilePath)
        {
        }

        /// <summary>
        /// Do the actual XML read
        /// </summary>
        /// <param name="importable">The importable to load</param>
        public void ReadXML(Privitix.Serialization.Xml.IImportable importable)
        {
            // Up to 30 attempts spaced 2 seconds apart, so a file held open by another writer can
            // wait roughly a minute before this gives up.
            XmlReader reader = TryCreateReader(30, 2000);

            if (reader != null)
            {
                try
                {                                        
                    Privitix.Serialization.Xml.Deserialize(importable, reader);
                }                
                finally 
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            else
            {
                // A null reader means every retry failed; the cause was already logged by
                // TryCreateReader, so only the path is reported here.
                throw new IOException("Could not get XML reader for file " + m_strXmlFilePath);
            }
        }

        /// <summary>
        /// Try to get an XmlReader for the ImportableXmlReader file.
        /// If the file is in use, try again for a while.
        /// </summary>
        /// <param name="iMaxTries">Number of times to try to get the reader</param>
        /// <param name="iSleepMilliseconds">Time in milliseconds to wait between each attempt</param>
        /// <returns>An XmlReader if success, otherwise null.</returns>
        private XmlReader TryCreateReader(int iMaxTries, int iSleepMilliseconds)
        {
            XmlReader reader = null;
            int iSleep = iSleepMilliseconds;
            int iMaxTime = iMaxTries;

            bool bRetry = true;
            int iCount = 0;

            while (bRetry)
            {
                try
                {
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // Fragment conformance lets the file hold more than one top-level element or
                    // no single root without the reader rejecting it.
                    settings.ConformanceLevel = ConformanceLevel.Fragment;

                    reader = XmlReader.Create(m_strXmlFilePath, settings);                    

                    bRetry = false;
                }
                catch (Exception e)
                {
                    // Only exceptions from XmlReader.Create land here. After the last allowed
                    // failure the loop stops and null is returned instead of throwing.
                    if (++iCount > iMaxTime)
                    {
                        bRetry = false;
                        m_nlog.Error("Could not access file: {0}. Stop retrying. Error message: {1}",
                                                                                           this.m_strXmlFilePath,
                                                                                           e.ToString());
                    }
                    else if (iCount < iMaxTime)
                    {
                        Thread.Sleep(iSleep);
                    }
                }
            }

            return reader;
        }
    }
}
