using System;
using System.Xml;
using Privitix.Nmea;
using Privitix.Nmea.Command;

namespace WelmeRel.Online.Net.Http
{
    /// <summary>
    /// WelmeRel protocol over HTTP using XML
    /// </summary>
    public class WelmeRelXmlProtocol : WelmeRelProtocol
    {
        /// <summary>
        /// Turns outgoing sentences back into commands, which the GenericCmdFound handler writes as
        /// XML to the current writer.
        /// </summary>
        private CmdParser m_cmdParserNmea = null;
        private XmlWriter m_xmlToDevice = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="nmeaConn"></param>
        public WelmeRelXmlProtocol(NmeaConnection nmeaConn)
            : base(nmeaConn)
        {
            m_cmdParserNmea = new CmdParser();
            m_cmdParserNmea.GenericCmdFound += new CmdParser.GenericCmdFoundHandle(m_cmdParserNmea_GenericCmdFound);
            m_cmdParserNmea.ErrorFound += new CmdParser.ErrorFoundHandle(m_cmdParserNmea_ErrorFound);
        }

        /// <summary>
        /// Processes XML.
        /// </summary>
        /// <param name="xmlFromDevice">The XML from device.</param>
        /// <param name="xmlToDevice">The XML to device.</param>
        /// <returns>The result is ouput via the parameter xmlToDevice.</returns>
        public virtual void ProcessXML(XmlReader xmlFromDevice, XmlWriter xmlToDevice)
        {
            // Replies raised through TranslateToDevice while the commands run are written into
            // this same writer, so all output sits inside one "welmerel" root element.
            m_xmlToDevice = xmlToDevice;
            m_xmlToDevice.WriteStartElement("welmerel");

            CmdParserXML parserXml = new CmdParserXML(xmlFromDevice);
            GenericCmd[] arrCmd = parserXml.Parse();
            foreach(GenericCmd cmd in arrCmd)
            {
                int i = 0;
                // Each command expands to sentences at indices 0, 1, 2 and so on until ToSentence
                // returns null; a command with no sentences produces nothing.
                for (Sentence s = null; null != (s = cmd.ToSentence(i++)); )
                {
                    ToWelmeRel(s);
                }
            }

            m_xmlToDevice.WriteEndElement();
        }

        /// <summary>
        /// Translate from NMEA to device.
        /// </summary>
        /// <param name="sentence">Sentence</param>
        public override void TranslateToDevice(Sentence sentence)
        {
            // Must convert NMEA back.

            m_cmdParserNmea.WriteSentence(sentence);
        }

        /// <summary>
        /// NOT IMPLEMENTED. Use ProcessXML insted.
        /// </summary>
        /// <param name="arrData"></param>
        /// <param name="iStart"></param>
        /// <param name="iLength"></param>
        /// <returns></returns>
        public override void TranslateFromDevice(byte[] arrData,int iStart, int iLength)
        {
            throw new InvalidOperationException("Use ProcessXML() instead");
        }

        /// <summary>
        /// Just return FRERR and continue.
        /// </summary>
        protected override bool EncapsulateErrors
        {
            get { return true; }
        }

        /// <summary>
        /// Shouldn't be called since we have encapulated errors.
        /// So this won't be called.
        /// </summary>
        /// <param name="parser"></param>
        /// <param name="err"></param>
        private void m_cmdParserNmea_ErrorFound(CmdParser parser, FRERR err)
        {
            throw new InvalidOperationException("Should not be called when using encapsulated FRERR");
        }

        /// <summary>
        /// Found just add as XML node.
        /// </summary>
        /// <param name="parser">Parser.</param>
        /// <param name="cmd">Command.</param>
        private void m_cmdParserNmea_GenericCmdFound(CmdParser parser, GenericCmd cmd)
        {
            cmd.ToXML(m_xmlToDevice);
        }

        /// <summary>
        /// Get string ID.
        /// </summary>
        public override string StringID
        {
            get { return "WelmeRel"; }
        }
    }
}
