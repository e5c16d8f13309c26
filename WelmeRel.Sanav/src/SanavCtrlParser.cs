using System;

namespace WelmeRel.Sanav
{
    /// <summary>
    /// Decides by keyword alone whether a device reply to a set command failed.
    /// </summary>
    public class SanavCtrlParser
    {
        public static bool IsErrorMessage(string strMessage)
        {
            bool isError = false;

            // in Sanav manual v.2.3.5.1 TIP 13; said there arevarious answers on the set command whether it was successful or not. There will be keywords such as "success" or "fail".

            // english
            string lowerMessage = strMessage.ToLower();
            // Any "fail" substring counts, so "without success" is also caught by its own check.
            isError |= !(lowerMessage.IndexOf("fail") == -1);
            isError |= !(lowerMessage.IndexOf("error") == -1);
            isError |= !(lowerMessage.IndexOf("without success") == -1); // QG-101, may not need it but who knows

            return isError;
        }
    }
}
