namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Represents an ESN.
    /// </summary>
    /// <remarks>
    /// An ESN is a unique device identifier defined by the mobile communications industry. With the introduction of 3GPP standards, it has been superseded by the IMEI.
    /// In EV-DO networks (used by e.g. Verizon in the United States), the ESN has been replaced MEID (Mobile Equipment Identifier).
    /// Informally, ESN is sometimes used to refer to MEID, regardless of whether the device is using EV-DO or not.
    /// MEID is a newer standard and fully supersedes ESN.
    /// </remarks>
    public class ESN
    {
        /// <summary>
        /// Check whether a possible ESN is indeed an ESN.
        /// </summary>
        /// <param name="strPossibleESN">A device identification.</param>
        /// <returns>True if it is an 11 digit number, otherwise false.</returns>
        public static bool IsESN(string strPossibleESN)
        {
            bool isESN = false;
            // Null or any length other than 11 is rejected before parsing, so "123" gives false.
            if (strPossibleESN != null && strPossibleESN.Length == 11)
            {
                long tmp = 0;
                // TryParse also accepts a leading sign, so "-1234567890" (11 characters) counts as
                // an ESN.
                isESN = long.TryParse(strPossibleESN, out tmp);
            }
            return isESN;
        }
    }
}
