/*
 * Keeps one custom state string of ";"-separated segments, each "name:value1,value2,...", and
 * reads or rewrites it in place. Derived parsers choose the segment names and call the protected
 * getters and setters, and ToString returns the rebuilt string, which the string constructor
 * accepts back to resume parsing. A segment is found by checking whether its text contains the
 * name. It is then split on ":" and, where needed, on ",", and a segment with other than exactly
 * one ":" counts as having no value. Set replaces a segment's whole value list, while Add appends
 * to it.
 */
using System;
using NLog;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Custom state parser that updates a string with name-value pairs. The string may be set initially (usually from the stored custom state when the user action 
    /// or deploy operation is about to be executed) and then used for parsing the needed param values. The string may also be extended when a new user action or 
    /// deploy operation is created. 
    /// 
    /// The format of the custom state string is:
    /// "dpid:value1,value2,...;dpguid:value1,value2,...;owner:value1,value2"
    /// </summary>
    public abstract class DeployCmdQueueCustomStateParserBase
    {
        /// <summary>
        /// The custom state string.
        /// </summary>
        private string m_strCustomState = null;

        /// <summary>
        /// Starting from an empty string lets the first Set or Add write "name:value" with no
        /// leading ";".
        /// </summary>
        public DeployCmdQueueCustomStateParserBase()
        {
            m_strCustomState = "";
        }

        /// <summary>
        /// Wraps an existing state string, such as one returned by ToString. A null string throws
        /// ArgumentException, and Set and Add only build new strings from the current one, so the
        /// field is never null and Add can call Contains without a null check.
        /// </summary>
        public DeployCmdQueueCustomStateParserBase(string strCustomState)
        {
            if (strCustomState == null)
            {
                throw new ArgumentException("Custom state can not be null. Use parameter-less constructor to start from an empty custom state.");
            }

            this.m_strCustomState = strCustomState;
        }


        /// <summary>
        /// For variableName:value1 will return value1.
        /// Works for custom state variables that has exactly one variable in the value part.
        /// </summary>
        /// <param name="strCustomStateVariableName"></param>
        /// <returns></returns>
        protected string GetSingleValueOfCustomStateVariableName(string strCustomStateVariableName)
        {
            // Stays null when the name is absent or the matched segment is malformed;
            // GetDeployPackageID then falls back to 0.
            string strRetVal = null;

            if (this.m_strCustomState != null)
            {
                // This whole-string check matches the name anywhere in the text. When there is no
                // ";", the single segment below is read without comparing its name again, so
                // passing this check is enough.
                if (this.m_strCustomState.Contains(strCustomStateVariableName))
                {
                    // Without ";" the whole string is one segment and is handled by the else
                    // branch.
                    if (this.m_strCustomState.Contains(";"))
                    {
                        string[] stringSeparators = new string[] { ";" };
                        // Example: "dpid:5;dpguid:ab,cd" splits into "dpid:5" and "dpguid:ab,cd",
                        // and asking for "dpguid" matches the second.
                        string[] strSingleVariableAndValues = this.m_strCustomState.Split(stringSeparators, StringSplitOptions.None);

                        foreach (string strVariableAndValues in strSingleVariableAndValues)
                        {
                            // Only the first segment whose text contains the name is used. The
                            // break below stops the search even when that segment turns out
                            // malformed, leaving the result null.
                            if (strVariableAndValues.Contains(strCustomStateVariableName))
                            {
                                string[] stringSeparators2 = new string[] { ":" };
                                string[] strVariableAndValuesArray = strVariableAndValues.Split(stringSeparators2, StringSplitOptions.None);

                                // Exactly one ":" is required, so a value that itself contains ":"
                                // yields null.
                                if (strVariableAndValuesArray.Length == 2)
                                {
                                    string strValues = strVariableAndValuesArray[1];
                                    if (!strValues.Contains(","))
                                    {
                                        strRetVal = strValues;
                                    }
                                    else
                                    {
                                        string[] stringSeparators3 = new string[] { "," };
                                        string[] strVariables = strValues.Split(stringSeparators3, StringSplitOptions.None);
                                        // Only the first listed value is returned: "ab,cd" gives
                                        // "ab", while ",cd" gives the empty string.
                                        strRetVal = strVariables[0];
                                    }
                                }

                                break;
                            }
                        }
                    }
                    else
                    {
                        // There is only one variableName:value1,value2,... setting in the custom state, split this
                        string[] stringSeparators = new string[] { ":" };
                        // Example: "owner:x,y" splits into "owner" and "x,y", so the first value
                        // "x" is returned.
                        string[] strVariableAndValuesArray = this.m_strCustomState.Split(stringSeparators, StringSplitOptions.None);
                        if (strVariableAndValuesArray.Length == 2)
                        {
                            string strValues = strVariableAndValuesArray[1];
                            if (!strValues.Contains(","))
                            {
                                strRetVal = strValues;
                            }
                            else
                            {
                                string[] stringSeparators3 = new string[] { "," };
                                string[] strVariables = strValues.Split(stringSeparators3, StringSplitOptions.None);
                                strRetVal = strVariables[0];
                            }
                        }

                    }

                }
            }

            return strRetVal;
        }


        /// <summary>
        /// For variableName:value1,value2 will return value1,value2.
        /// </summary>
        /// <param name="strCustomStateVariableName"></param>
        /// <returns></returns>
        protected string GetValuesOfCustomStateVariableName(string strCustomStateVariableName)
        {
            // Unlike GetSingleValueOfCustomStateVariableName, this returns the value list unsplit,
            // so the caller must split it on ",".
            string strRetVal = null;

            if (this.m_strCustomState != null)
            {
                if (this.m_strCustomState.Contains(strCustomStateVariableName))
                {
                    if (this.m_strCustomState.Contains(";"))
                    {
                        string[] stringSeparators = new string[] { ";" };
                        string[] strSingleVariableAndValues = this.m_strCustomState.Split(stringSeparators, StringSplitOptions.None);


                        foreach (string strVariableAndValues in strSingleVariableAndValues)
                        {
                            if (strVariableAndValues.Contains(strCustomStateVariableName))
                            {
                                string[] stringSeparators2 = new string[] { ":" };
                                string[] strVariableAndValuesArray = strVariableAndValues.Split(stringSeparators2, StringSplitOptions.None);

                                if (strVariableAndValuesArray.Length == 2)
                                {
                                    // Example: "faileduninst:3,7" gives "3,7", and "faileduninst:"
                                    // gives the empty string, not null.
                                    strRetVal = strVariableAndValuesArray[1];
                                }

                                break;
                            }
                        }
                    }
                    else
                    {
                        // There is only one variableName:value1,value2,... setting in the custom state, split this
                        string[] stringSeparators = new string[] { ":" };
                        // Once the whole-string check has passed, the list after the only ":" is
                        // returned without comparing the name again.
                        string[] strVariableAndValuesArray = this.m_strCustomState.Split(stringSeparators, StringSplitOptions.None);
                        if (strVariableAndValuesArray.Length == 2)
                        {
                            strRetVal = strVariableAndValuesArray[1];
                        }

                    }

                }
            }

            return strRetVal;
        }


        /// <summary>
        /// For variableName:value1 will set variableName to strValue and will overwrite any existing values.
        /// </summary>
        /// <param name="strCustomStateVariableName"></param>
        /// <param name="strValue"></param>
        protected void SetSingleValueOfCustomStateVariableName(string strCustomStateVariableName, string strValue)
        {
            // The state starts as the current string, so if no branch below assigns it, the state
            // is written back unchanged.
            string strNewCustomState = this.m_strCustomState;

            if (this.m_strCustomState != null)
            {
                // A name that is present is rewritten in place. When the state has no ";" (the
                // else branch below), the whole string becomes "name:value", so "dpid:5,6" set to
                // 9 becomes "dpid:9".
                if (this.m_strCustomState.Contains(strCustomStateVariableName))
                {
                    // Yes, contains the variable name

                    if (this.m_strCustomState.Contains(";"))
                    {
                        string[] stringSeparators = new string[] { ";" };
                        string[] strSingleVariableAndValues = this.m_strCustomState.Split(stringSeparators, StringSplitOptions.None);

                        foreach (string strVariableAndValues in strSingleVariableAndValues)
                        {
                            // Only the first segment containing the name is rewritten; later
                            // segments keep their values.
                            if (strVariableAndValues.Contains(strCustomStateVariableName))
                            {
                                string strNewVariableAndValues = "";

                                string[] stringSeparators2 = new string[] { ":" };
                                string[] strVariableAndValuesArray = strVariableAndValues.Split(stringSeparators2, StringSplitOptions.None);

                                // With other than exactly one ":" the replacement stays empty, so
                                // the matched segment's text is removed instead of rewritten.
                                if (strVariableAndValuesArray.Length == 2)
                                {
                                    // replace the current value with the new.
                                    strNewVariableAndValues = strCustomStateVariableName + ":" + strValue;
                                }

                                // String.Replace swaps every occurrence of the segment text in the
                                // whole state. Example: "dpid:5;dpname:x" with
                                // SetDeployPackageID(9) becomes "dpid:9;dpname:x".
                                strNewCustomState = this.m_strCustomState.Replace(strVariableAndValues, strNewVariableAndValues);

                                break;
                            }
                        }
                    }
                    else
                    {
                        // There is only one variableName:value1,value2,... setting in the custom state, replace it
                        strNewCustomState = strCustomStateVariableName + ":" + strValue;
                    }

                }
                else
                {
                    // Create a new value
                    if (this.m_strCustomState != "")
                    {
                        // A name that is absent is appended as a new segment: "dpid:5" plus dpname
                        // "x" gives "dpid:5;dpname:x".
                        strNewCustomState = this.m_strCustomState + ";" + strCustomStateVariableName + ":" + strValue;
                    }
                    else
                    {
                        // An empty state gets the segment alone, so no leading ";" is written.
                        strNewCustomState = strCustomStateVariableName + ":" + strValue;
                    }
                }
            }

            this.m_strCustomState = strNewCustomState;
        }



        /// <summary>
        /// This assumes the format of variableName:value1,value2,...
        /// </summary>
        /// <param name="strCustomStateVariableName"></param>
        /// <param name="strValue"></param>
        protected void AddValueToCustomStateVariableName(string strCustomStateVariableName, string strValue)
        {
            // Uses the same segment search as SetSingleValueOfCustomStateVariableName but appends
            // to the list instead of replacing it. There is no duplicate check, so adding 3 to
            // "faileduninst:3" gives "faileduninst:3,3".
            string strNewCustomState = this.m_strCustomState;

            if (this.m_strCustomState.Contains(strCustomStateVariableName))
            {
                // Yes, contains the variable name

                if (this.m_strCustomState.Contains(";"))
                {
                    string[] stringSeparators = new string[] { ";" };
                    string[] strSingleVariableAndValues = this.m_strCustomState.Split(stringSeparators, StringSplitOptions.None);


                    foreach (string strVariableAndValues in strSingleVariableAndValues)
                    {
                        // As in the getters, only the first segment containing the name is
                        // extended.
                        if (strVariableAndValues.Contains(strCustomStateVariableName))
                        {
                            string strNewVariableAndValues = "";

                            string[] stringSeparators2 = new string[] { ":" };
                            string[] strVariableAndValuesArray = strVariableAndValues.Split(stringSeparators2, StringSplitOptions.None);

                            // With other than exactly one ":" the replacement stays empty, and the
                            // segment's text is removed.
                            if (strVariableAndValuesArray.Length == 2)
                            {
                                // add a new value if not empty
                                string strValues = strVariableAndValuesArray[1];
                                if (strValues.Length > 0)
                                {
                                    // Example: "dpid:5;faileduninst:3" with AddDeployPackageID(7)
                                    // on the failed-uninstall parser becomes
                                    // "dpid:5;faileduninst:3,7".
                                    strNewVariableAndValues = strCustomStateVariableName + ":" + strValues + "," + strValue;
                                }
                                else
                                {
                                    // An empty list, as in "faileduninst:", takes the value alone,
                                    // so no leading "," is written.
                                    strNewVariableAndValues = strCustomStateVariableName + ":" + strValue;
                                }
                            }

                            // Replace acts on every occurrence of the segment text in the state,
                            // not just the one found.
                            strNewCustomState = this.m_strCustomState.Replace(strVariableAndValues, strNewVariableAndValues);

                            break;
                        }
                    }
                }
                else
                {
                    // There is only one variableName:value1,value2,... setting in the custom state, split this
                    string[] stringSeparators = new string[] { ":" };
                    string[] strVariableAndValuesArray = this.m_strCustomState.Split(stringSeparators, StringSplitOptions.None);
                    if (strVariableAndValuesArray.Length == 2)
                    {
                        // add a new value if not empty
                        string strValues = strVariableAndValuesArray[1];
                        // If the only segment has an empty value list, e.g. "failedupgr:", the
                        // new value becomes its only value.
                        if (strValues.Length > 0)
                        {
                            // Example: "failedupgr:4" with 8 added becomes "failedupgr:4,8". The
                            // requested name is written back in front of the list.
                            strNewCustomState = strCustomStateVariableName + ":" + strValues + "," + strValue;
                        }
                        else
                        {
                            strNewCustomState = strCustomStateVariableName + ":" + strValue;
                        }

                    }
                }

            }
            else
            {
                // Create a new value
                if (this.m_strCustomState != "")
                {
                    // Example: "dpid:5" with failedupgr 4 added becomes "dpid:5;failedupgr:4".
                    strNewCustomState = this.m_strCustomState + ";" + strCustomStateVariableName + ":" + strValue;
                }
                else
                {
                    strNewCustomState = strCustomStateVariableName + ":" + strValue;
                }
            }

            this.m_strCustomState = strNewCustomState;
        }

        /// <summary>
        /// Returns the current text. A parser built without a string and never set returns "".
        /// </summary>
        public override string ToString()
        {
            return this.m_strCustomState;
        }
    }
}
