using System.Collections.Generic;
using System.Xml;

namespace Privitix.Nmea.Command
{
    /// <summary>
    /// Reads the XML form of commands written by CmdBase.ToXML: &lt;cmd name="..." a0="..."&gt; or
    /// &lt;ret ...&gt; elements, each with &lt;nmea&gt; children whose &lt;d&gt; elements are the
    /// sentence fields (the first is the sentence command). The XML has no username; it is left
    /// empty.
    /// </summary>
    public class CmdParserXML
    {
        private XmlReader m_reader = null;

        public CmdParserXML(XmlReader reader) {
            m_reader = reader;
        }

        /// <summary>
        /// Reads every cmd and ret element of the document.
        /// </summary>
        public GenericCmd[] Parse() {
            List<GenericCmd> listCmds = new List<GenericCmd>();

            while(m_reader.Read()) {
                if(m_reader.NodeType == XmlNodeType.Element && (m_reader.Name == "cmd" || m_reader.Name == "ret")) {
                    listCmds.Add(m_ReadCmd());
                }
            }

            return listCmds.ToArray();
        }

        /// <summary>
        /// Reads one cmd or ret element; the reader stands on its start tag.
        /// </summary>
        private GenericCmd m_ReadCmd() {
            string strNmeaCmd = (m_reader.Name == "cmd") ? "$FRCMD" : "$FRRET";
            string strName = m_reader.GetAttribute("name");

            // Inline parameters are written as a0, a1...; empty ones are left out.
            SortedDictionary<int, string> dicParams = new SortedDictionary<int, string>();
            if(m_reader.MoveToFirstAttribute()) {
                do {
                    int iIndex;
                    if(m_reader.Name.Length > 1 && m_reader.Name[0] == 'a' && int.TryParse(m_reader.Name.Substring(1), out iIndex)) {
                        dicParams[iIndex] = m_reader.Value;
                    }
                } while(m_reader.MoveToNextAttribute());
                m_reader.MoveToElement();
            }

            List<Sentence> listSentences = new List<Sentence>();
            if(!m_reader.IsEmptyElement) {
                int iDepth = m_reader.Depth;
                while(m_reader.Read() && !(m_reader.NodeType == XmlNodeType.EndElement && m_reader.Depth == iDepth)) {
                    if(m_reader.NodeType == XmlNodeType.Element && m_reader.Name == "nmea") {
                        listSentences.Add(m_ReadNmea());
                    }
                }
            }

            SentenceBuilder sb = new SentenceBuilder();
            sb.SetCommand(strNmeaCmd);
            sb.SetField(1, "");
            sb.SetField(2, strName);

            int iShift = 0;
            if(listSentences.Count > 0) {
                sb.SetField(3, ParameterType.Nmea.ToString());
                sb.SetField(4, listSentences.Count);
                iShift = 1;
            } else {
                sb.SetField(3, ParameterType.Inline.ToString());
            }

            int iParamCount = 0;
            foreach(int iIndex in dicParams.Keys) {
                iParamCount = iIndex + 1;
            }
            for(int i = 0; i < iParamCount; i++) {
                string strValue;
                sb.SetField(i + iShift + 4, dicParams.TryGetValue(i, out strValue) ? strValue : "");
            }

            GenericCmd cmd = new GenericCmd(sb.ToSentence());
            foreach(Sentence sentence in listSentences) {
                cmd.AddArgument(sentence);
            }
            return cmd;
        }

        /// <summary>
        /// Reads one nmea element into a sentence; the reader stands on its start tag.
        /// </summary>
        private Sentence m_ReadNmea() {
            SentenceBuilder sb = new SentenceBuilder();
            int iField = 0;

            if(!m_reader.IsEmptyElement) {
                int iDepth = m_reader.Depth;
                m_reader.Read();
                while(!m_reader.EOF && !(m_reader.NodeType == XmlNodeType.EndElement && m_reader.Depth == iDepth)) {
                    if(m_reader.NodeType == XmlNodeType.Element && m_reader.Name == "d") {
                        string strValue = "";
                        if(m_reader.IsEmptyElement) {
                            m_reader.Read();
                        } else {
                            // Leaves the reader on the node after </d>.
                            strValue = m_reader.ReadElementContentAsString();
                        }

                        if(iField == 0) {
                            sb.SetCommand(strValue);
                        } else {
                            sb.SetField(iField, strValue);
                        }
                        iField++;
                    } else {
                        m_reader.Read();
                    }
                }
            }

            return sb.ToSentence();
        }
    }
}
