using System;
using System.Collections.Generic;
using System.Text;

namespace WelmeRel.Jalneria.Camera
{
    /// <summary>
    /// Writes and reads the lists of an operation state as "&lt;a,b,c&gt;". Items must not contain
    /// ',', '&lt;', '&gt;', ':' or '|'; "&lt;&gt;" reads back as one empty item.
    /// </summary>
    public static class CameraStateHelper
    {
        public static string WriteList<T>(IEnumerable<T> list, Converter<T, string> toString)
        {
            StringBuilder sb = new StringBuilder("<");
            bool bFirst = true;
            foreach (T item in list)
            {
                if (!bFirst)
                    sb.Append(',');
                sb.Append(toString(item));
                bFirst = false;
            }
            sb.Append('>');
            return sb.ToString();
        }

        /// <summary>
        /// Throws FormatException when the text is not enclosed in '&lt;' and '&gt;'.
        /// </summary>
        public static IEnumerable<T> ReadList<T>(string strList, Converter<string, T> fromString)
        {
            if (strList == null || strList.Length < 2 || strList[0] != '<' || strList[strList.Length - 1] != '>')
                throw new FormatException(string.Format("Not a list: {0}", strList));

            List<T> list = new List<T>();
            foreach (string strItem in strList.Substring(1, strList.Length - 2).Split(','))
            {
                list.Add(fromString(strItem));
            }
            return list;
        }
    }
}
