using System;
namespace WelmeRel.Client
{
    /// <summary>
    /// String extensions
    /// </summary>
    internal class string_net1
    {
        /// <summary>
        /// Whether or not string IsNullOrEmpty
        /// </summary>
        static internal bool IsNullOrEmpty(string str)
        {
            return (null == str) || (string.Empty == str);
        }
    }
}
