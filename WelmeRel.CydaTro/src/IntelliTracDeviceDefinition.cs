using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Geo;
using Privitix.Message;
using WelmeRel.Online.Directory;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Base of the CydaTro device definitions (IntelliTrac X family, CAREU A family): the
    /// "CydaTro" field namespace, the default mappings, and the model's part in turning reports
    /// into status values.
    /// </summary>
    public abstract class IntelliTracDeviceDefinition : DeviceDefinition
    {
        /// <summary>
        /// Number of inputs and outputs read from the bit masks of a $RP report.
        /// </summary>
        private const int IO_COUNT = 8;

        protected IntelliTracDeviceDefinition()
        {
        }

        protected override string NamespaceName
        {
            get { return "CydaTro"; }
        }

        /// <summary>
        /// True when the unit can report on heading change; the GPRS settings command then sends
        /// the owner's direction filter.
        /// </summary>
        public virtual bool SupportsAngularTracking
        {
            get { return false; }
        }

        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = null;
            MessageNamespace ns = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();
            switch (inField.Name)
            {
                case "Ignition":
                    entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("Ignition", ns).Value, true);
                    break;
                case "PictureName":
                    entry = defaultMapper.NewFieldEntry(inField, reader.FindMessageField("PictureName", ns).Value, false);
                    break;
            }
            return entry;
        }

        /// <summary>
        /// Status values of a $RP report: those the report set itself (harsh events), the report
        /// ID, and the input and output bit masks (fields 10 and 11) as Input1.. and Output1...
        /// </summary>
        public virtual void AddStatusMessages(CydaTroRP rp, Dictionary<string, object> dicStatus)
        {
            foreach (KeyValuePair<string, object> kvp in rp.StatusValues)
            {
                dicStatus[kvp.Key] = kvp.Value;
            }
            dicStatus["ReportID"] = (double)rp.ReportID;

            CydaTroSentence sentence = (CydaTroSentence)rp.ToSentence();
            m_AddBits(sentence.GetField(10), "Input", dicStatus);
            m_AddBits(sentence.GetField(11), "Output", dicStatus);
        }

        /// <summary>
        /// Status values of a binary report: the message ID is also given as ReportID, the name
        /// the X family fields use.
        /// </summary>
        public virtual void AddStatusMessages(CydaTroBinaryBase binBase, Dictionary<string, object> dicStatus)
        {
            object oMessageID;
            if (dicStatus.TryGetValue("MessageID", out oMessageID) && !dicStatus.ContainsKey("ReportID"))
            {
                dicStatus["ReportID"] = oMessageID;
            }
        }

        /// <summary>
        /// An ASCII sentence other than $RP: a text message from the unit ($SNDTXT) becomes the
        /// Text status. Such sentences carry no position, so null is returned.
        /// </summary>
        public virtual TrackPoint ProcessCustomSentence(CydaTroSentence sentence, Dictionary<string, object> dicStatus)
        {
            if (string.Compare(sentence.GetCommand(), "SNDTXT", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                string strText = sentence.ToString().Trim();
                int iIndexOfEqual = strText.IndexOf('=');
                if (iIndexOfEqual != -1)
                {
                    dicStatus["Text"] = strText.Substring(iIndexOfEqual + 1);
                }
            }
            return null;
        }

        private static void m_AddBits(string strMask, string strPrefix, Dictionary<string, object> dicStatus)
        {
            int iMask;
            if (strMask != null && int.TryParse(strMask, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out iMask))
            {
                for (int i = 0; i < IO_COUNT; i++)
                {
                    dicStatus[strPrefix + (i + 1)] = (iMask & (1 << i)) != 0;
                }
            }
        }
    }
}
