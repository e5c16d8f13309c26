/*
 * Turns hex data templates into bytes and bytes back into readable text. Parse copies literal text
 * as ASCII, turns each [0xNN] group into one byte, and passes other bracketed names to the
 * ResolveVariable handler, whose bytes are inserted; BeginParse fires first with the escaped
 * template. The static GetBytes and GetString use one private shared parser that has no handler
 * attached, so variables are dropped there. GetString writes printable ASCII as it is and
 * everything else as [0xNN].
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace WelmeRel.Online.Command.Template
{
    public class TemplateParserHex
    {
        #region "static"
        static TemplateParserHex _staticParser = new TemplateParserHex();

        public static byte[] GetBytes(String hex)
        {
            return _staticParser.Parse(hex);
        }

        public static String GetString(byte[] data)
        {
            return GetString(data, 0, data.Length);
        }

        /// <summary>
        /// index and length are ignored; the whole array is always formatted.
        /// </summary>
        public static String GetString(byte[] data, Int32 index, Int32 length)
        {
            var s = new StringBuilder();
            Encoding encoding = Encoding.ASCII;

            var prev = (byte)0;
            for (var i = 0; i < data.Length; ++i)
            {
                var curr = data[i];
                // Example: bytes 41 00 42 give "A[0x00]B".
                if (curr > 32 && curr <= 126) // Visible ASCII
                {
                    s.Append(encoding.GetString(data, i, 1));
                }
                // Allow for spaces between words
                else if (curr == 32 && curr != prev && i != 0 && i != data.Length - 1)
                {
                    s.Append(encoding.GetString(data, i, 1));
                }
                else
                {
                    // Hex is lowercase and padded to two digits, so 10 gives [0x0a].
                    s.AppendFormat("[0x{0}]", curr.ToString("x").PadLeft(2, '0'));
                }

                prev = curr;
            }

            return s.ToString();
        }
        #endregion

        public delegate byte[] ResolveVariableHandle(TemplateParserHex parser, String strVariable);
        public event ResolveVariableHandle ResolveVariable;

        /// <summary>
        /// BeginParse starts with an empty delegate, so OnBeginParse can raise it without a null
        /// check.
        /// </summary>
        public event EventHandler<TemplateParserHexEventArgs> BeginParse = delegate { };

        /// <summary>
        /// Parses hex data template and creates a byte array that can be sent to a device.
        /// </summary>
        public byte[] Parse(String strTemplate)
        {
            if (strTemplate == null) throw new ArgumentException("Template may not be null");

            //Escape brackets. replace  ]] with [0x5D] and [[ with [0x5B]
            strTemplate = strTemplate.Replace("]]", "[0x5D]").Replace("[[", "[0x5B]");

            this.OnBeginParse(strTemplate);

            List<Byte> list = new List<byte>();
            // Lazy match of the shortest bracket group that has no "[" inside it.
            Match m = Regex.Match(strTemplate, @"\[[^\[]*?\]");
            Int32 iLastIndex = 0;

            // Because a group may not contain '[', an unmatched '[' stays literal text, so
            // "a[b[0x41]" gives a, [, b and then 0x41.
            for (; m.Success; m = m.NextMatch())
            {
                //Text before the match is appended as ascii.
                if (iLastIndex != m.Index)
                {
                    String strBefore = strTemplate.Substring(iLastIndex, m.Index - iLastIndex);
                    this.m_AppendAscii(list, strBefore);
                }

                iLastIndex = m.Index + m.Length;

                String strPropName = m.Value;
                // "[]" has length 2 and adds nothing.
                if (strPropName.Length > 2)
                {
                    strPropName = strPropName.Substring(1, strPropName.Length - 2);

                    //if inread string is hex
                    if (strPropName.Length == 4 && strPropName.IndexOf("0x") == 0)
                    {
                        list.Add((Byte)Int32.Parse(strPropName.Substring(2), System.Globalization.NumberStyles.HexNumber));
                    }
                    else if (this.ResolveVariable != null)
                    {
                        Byte[] value = ResolveVariable(this, strPropName);
                        // A null result from the handler adds nothing.
                        this.m_AppendBytes(list, value);
                    }
                }
            }

            // Text after the last group is appended last, or the whole template when no group
            // matched.
            this.m_AppendAscii(list, strTemplate.Substring(iLastIndex));

            return list.ToArray();
        }

        protected virtual void OnBeginParse(String strTemplate)
        {
            this.BeginParse(this, new TemplateParserHexEventArgs(strTemplate));
        }

        private void m_AppendAscii(List<Byte> list, String strAscii)
        {
            if (strAscii == null || list == null) return;

            // ASCII encoding turns non-ASCII characters into '?' (0x3F).
            Byte[] arrAnsiByte = System.Text.ASCIIEncoding.ASCII.GetBytes(strAscii);
            this.m_AppendBytes(list, arrAnsiByte);
        }

        private void m_AppendBytes(List<Byte> list, Byte[] arrData)
        {
            if (arrData == null || list == null) return;

            for (var i = 0; i < arrData.Length; i++)
            {
                list.Add(arrData[i]);
            }
        }
    }
}
