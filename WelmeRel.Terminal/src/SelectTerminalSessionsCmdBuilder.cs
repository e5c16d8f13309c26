/*
 * Builds the _SelectTerminalSessions request as named value sentences that
 * SelectTerminalSessionsCmdExe reads back by name. An AppID of 0 asks for the listing filtered by
 * the include flags, and any other AppID asks for that application's sessions.
 */
using System;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using Privitix.Nmea;

namespace WelmeRel.Terminal
{
    public class SelectTerminalSessionsCmdBuilder : FRCMD
    {
        public SelectTerminalSessionsCmdBuilder(DateTime dtLastUsed, bool bIncludeUnknown, bool bIncludeAuthenticated) : base(null, "_SelectTerminalSessions", 0)
        {
            AddSentence(new FRVAL("AppID", 0));
            AddSentence(new FRVAL("LastUsed", dtLastUsed));
            AddSentence(new FRVAL("IncludeUnknown", bIncludeUnknown));
            AddSentence(new FRVAL("IncludeAuthenticated", bIncludeAuthenticated));
        }

        public SelectTerminalSessionsCmdBuilder(int iAppID, DateTime dtLastUsed) : base(null, "_SelectTerminalSessions", 0)
        {
            // Zero is refused because the executor would read it as the flag-filtered query, and
            // this overload sends no include flags.
            if (iAppID == 0)
                throw new ArgumentException("Do not use this constructor to get unknown sessions");

            AddSentence(new FRVAL("AppID", iAppID));
            AddSentence(new FRVAL("LastUsed", dtLastUsed));
        }
    }
}
