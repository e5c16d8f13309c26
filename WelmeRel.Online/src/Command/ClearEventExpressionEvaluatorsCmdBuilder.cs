/*
 * Builds an _ClearEventExpressionEvaluators command with one UID FRVAL sentence per user ID, in
 * enumeration order; an empty sequence adds no sentences.
 */
using System.Collections.Generic;
using Privitix.Nmea;
using NLog;
using Privitix.Reflection;
using System.Collections;

namespace WelmeRel.Online.Command
{
	public class ClearEventExpressionEvaluatorsCmdBuilder : FRCMD
    {
        public ClearEventExpressionEvaluatorsCmdBuilder(IEnumerable<int> iUserIDs) : base(null, "_ClearEventExpressionEvaluators", 0)
        {
            foreach (int uid in iUserIDs)
            {
                AddSentence(new FRVAL("UID", uid.ToString()));
            }
        }
    }
}
