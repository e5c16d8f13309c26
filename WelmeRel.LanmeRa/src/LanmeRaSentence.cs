/*
 * Splits one framed LanmeRa report into comma fields and reads device identity and layout from
 * them. A field 1 of six characters or fewer marks the layout in which field 1 holds a version and
 * the IMEI sits in field 2.
 */
using System;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaSentence : Sentence
    {
        /// <summary>
        /// Comma separated fields; the text ends at the '$' terminator (or CR), which is not part of
        /// the last field.
        /// </summary>
        internal LanmeRaSentence(byte[] arrSentence)
            : base(arrSentence, new char[] { ',' }, new string[] { "$", "\r" })
        {
        }

        public String IMEI
        {
            get
            {
                // E.g. field 1 "123456" (six characters) makes IMEI return field 2; a longer field
                // 1 is returned as it is.
                String imei = GetField(1);
                if (imei.Length <= 6)
                    imei = GetField(2);
                return imei;
            }
        }

        public bool IsGL
        {
            get
            {
                return GetField(1).Length <= 6;
            }
        }

        public bool IsVersion02
        {
            get
            {
                String version = GetField(1);
                // True only for a field 1 of at most six characters that starts with "02"; the 04
                // and 06 checks differ only in the prefix.
                return (version != null && version.Length <= 6 && version.StartsWith("02", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public bool IsVersion04
        {
            get
            {
                String version = GetField(1);
                return (version != null && version.Length <= 6 && version.StartsWith("04", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public bool IsVersion06
        {
            get
            {
                String version = GetField(1);
                return (version != null && version.Length <= 6 && version.StartsWith("06", StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public bool IsDeviceGL500
        {
            get
            {
                String version = GetField(3);
                // Exact, case-sensitive match on field 3.
                return (version != null && version == "GL500");
            }
        }
    }
}
