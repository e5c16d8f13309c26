/*
 * Parses and holds an IMEI string in one of three layouts after dashes and spaces are removed: 15
 * characters ending in a check digit, 16 characters ending in an SVN, or 17 characters with the
 * check digit followed by an SVN. Parse throws FormatException for anything else. TryParse first
 * rejects lengths outside 15 to 17, then turns any exception from Parse into false.
 */
using System;

namespace WelmeRel.Online.Directory
{
    public struct IMEI
    {
        private string m_strTAC;

        private string m_strFAC;

        private string m_strSNR;

        private string m_strCD;

        private string m_strSVN;

        private bool m_bISIMEISV;

		/// <summary>
		/// Private: instances come only from Parse, so each part has the fixed width Parse cut it
		/// to (6, 2, 6, then 1 and 2); strCD is null for the 16-character form.
		/// </summary>
		private IMEI(string strTAC, string strFAC, string strSNR, string strSVN, string strCD)
        {
			m_bISIMEISV = strSVN!=null;//true means we have IMEI-SV
            m_strTAC = strTAC;
            m_strFAC = strFAC;
            m_strSNR = strSNR;
            m_strSVN = strSVN;
            m_strCD = strCD;
        }

        public bool IsIMEISV
        {
            get
            {
                return m_bISIMEISV;
            }
        }

        public static bool TryParse(string strIMEI, out IMEI? imei)
        {
            bool bReturn = false;

            // format 
            strIMEI = m_Escape(strIMEI);

            // TAC + SNR + CD or IMEI-SV
            try
            {
                if (strIMEI.Length >= 15 && strIMEI.Length <= 17)
                {
                    imei = Parse(strIMEI);
                    bReturn = true;
                }
                else
                {
                    imei = null;
                }
            }
            catch
            {
                imei = null;
            }
            return bReturn;
        }

        public static IMEI Parse(string s)
        {
            IMEI? imei = null;
            string strTAC = null;
            string strFAC = null;
            string strSNR = null;
            string strCD = null;
            string strSVN = null;

            s = m_Escape(s);

			// The checksum runs before the length test, so a non-digit character anywhere makes
			// Int32.Parse throw FormatException even when the length would fail anyway.
			if (m_CalculateChecksum(s) && s.Length == 15)//Normal IMEI
			{
				// Extract values
				strTAC = s.Substring(0, 6);
				strFAC = s.Substring(6, 2);
				strSNR = s.Substring(8, 6);
				strCD = s.Substring(14, 1);
				// Create instance
				imei = new IMEI(strTAC, strFAC, strSNR, null, strCD);
			}
			else if (s.Length == 16)//IMEI-SV (what ever this is)
            {
                // No checksum is tested on this 16-character form; the SVN takes the last two
                // characters and there is no check digit.
                strTAC = s.Substring(0, 6);
                strFAC = s.Substring(6, 2);
                strSNR = s.Substring(8, 6);
                strSVN = s.Substring(14, 2);
                imei = new IMEI(strTAC, strFAC, strSNR, strSVN, null);
            }
            else if (s.Length == 17 && m_CalculateChecksum(s.Substring(0, 15)))// IMEI-SV
            {
                // Extract values
                strTAC = s.Substring(0, 6);
                // Only the first 15 characters go through the checksum; the trailing two SVN
                // characters are left out of it.
                strFAC = s.Substring(6, 2);
                strSNR = s.Substring(8, 6);
                strCD = s.Substring(14, 1);
                strSVN = s.Substring(15, 2);
                // Create instance
                imei = new IMEI(strTAC, strFAC, strSNR, strSVN, strCD);
            }

            if (!imei.HasValue)
            {
                throw new FormatException(String.Format("s = {0} was not recognized as a valid IMEI", s));
            }
            return imei.Value;
        }

        private static string m_Escape(string strIMEI)
        {
            return strIMEI.Replace("-", String.Empty).Replace(" ", String.Empty);
        }

        public override string ToString()
        {
            // Concatenates the parts in their parsed order, so it returns the escaped input; on
            // default(IMEI) every part is null and the result is the empty string.
            return m_strTAC + m_strFAC + m_strSNR + (m_strCD != null ? m_strCD : String.Empty) + (m_strSVN != null ? m_strSVN : String.Empty);
        }

        /// <summary>
        /// Luhn check read from the right: every second digit is doubled and reduced by 9 when
        /// above 9. For "59", 9 counts as 9 and 5 doubles to 10 and becomes 1, so the sum is 10 and
        /// the result is true; "58" sums to 9 and gives false.
        /// </summary>
        private static bool m_CalculateChecksum(string s)
        {
            char[] c = s.ToCharArray();

            int i32CheckSum = 0;
            bool bDouble = false;
            for (int i = c.Length - 1; i >= 0; --i)
            {
                int val = Int32.Parse(c[i].ToString());
                if (bDouble)
                {
                    val *= 2;
                    if (val > 9)
                        val -= 9;
                }
                i32CheckSum += val;
                bDouble = !bDouble;
            }
            return (i32CheckSum % 10) == 0;
        }
    }
}
