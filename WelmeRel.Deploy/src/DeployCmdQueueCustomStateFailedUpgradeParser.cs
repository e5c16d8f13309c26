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
    /// Contains methods for setting and parsing constants used for when deploy package upgrade fails.
    /// </summary>
    public class DeployCmdQueueCustomStateFailedUpgradeParser : DeployCmdQueueCustomStateParserBase
    {
        public DeployCmdQueueCustomStateFailedUpgradeParser()
            : base()
        {
        }

        public DeployCmdQueueCustomStateFailedUpgradeParser(string strCustomState)
            : base(strCustomState)
        {
        }

        /// <summary>
        /// Append the Deploy package ID (which can be appended multiple times...).
        /// </summary>
        /// <param name="iDeployPackageID"></param>
        public void AddDeployPackageID(int iDeployPackageID)
        {
            // Each call appends one more ID, e.g. "failedupgr:4" then "failedupgr:4,9"; duplicates
            // are kept.
            this.AddValueToCustomStateVariableName("failedupgr", iDeployPackageID.ToString());
        }
    }
}
