using System;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// Custom state parser that updates a string with name-value pairs. The string may be set initially (usually from the stored custom state when the user action 
    /// or deploy operation is about to be executed) and then used for parsing the needed param values. The string may also be extended when a new user action or 
    /// deploy operation is created. 
    /// 
    /// The format of the custom state string is:
    /// "dpid:value1,value2,...;dpguid:value1,value2,...;owner:value1,value2"
    /// 
    /// Contains methods for setting and parsing constants used for deploy package installation.
    /// </summary>
    public class DeployCmdQueueCustomStateDeployPackageParser : DeployCmdQueueCustomStateParserBase
    {
        public DeployCmdQueueCustomStateDeployPackageParser()
            : base()
        {
        }

        public DeployCmdQueueCustomStateDeployPackageParser(string strCustomState)
            : base(strCustomState)
        {
        }

        /// <summary>
        /// Set the Deploy package ID.
        /// </summary>
        /// <param name="iDeployPackageID"></param>
        public void SetDeployPackageID(int iDeployPackageID)
        {
            // Stored as decimal text; GetDeployPackageID reads it back with Int32.TryParse, so a
            // value that no longer parses comes back as 0.
            this.SetSingleValueOfCustomStateVariableName("dpid", iDeployPackageID.ToString());
        }

        /// <summary>
        /// Set the Deploy package name.
        /// </summary>
        public void SetDeployPackageName(string strDeployPackageName)
        {
            // The name goes in unescaped, so a name holding ';', ':' or ',' would split into extra
            // fields on the next read.
            this.SetSingleValueOfCustomStateVariableName("dpname", strDeployPackageName);
        }

        /// <summary>
        /// Set the guid which is stored when a new user action is inserted in the database.
        /// </summary>
        public void SetUserActionGuid(string strGuid)
        {
            // Set overwrites any earlier guid rather than appending, so only one guid is kept per
            // state string.
            this.SetSingleValueOfCustomStateVariableName("dpguid", strGuid);
        }


        /// <summary>
        /// Get the Deploy package ID.
        /// </summary>
        /// <returns></returns>
        public int GetDeployPackageID()
        {
            // Returns 0 when the variable is absent, empty or not a valid integer, so 0 doubles as
            // "no package ID".
            int iRetVal = 0;
            string strValue = this.GetSingleValueOfCustomStateVariableName("dpid");
            if (strValue != null)
            {
                Int32.TryParse(strValue, out iRetVal);
            }
            return iRetVal;
        }

        /// <summary>
        /// Get the Deploy package name.
        /// </summary>
        /// <returns></returns>
        public string GetDeployPackageName()
        {
            // Returns null when no "dpname" variable is present.
            return this.GetSingleValueOfCustomStateVariableName("dpname");
        }

        /// <summary>
        /// Get the guid which is stored when a new user action is inserted in the database.
        /// </summary>
        /// <returns></returns>
        public string GetUserActionGuid()
        {
            return this.GetSingleValueOfCustomStateVariableName("dpguid");
        }
    }
}
