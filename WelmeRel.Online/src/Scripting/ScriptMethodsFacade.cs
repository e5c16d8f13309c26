using System;
using System.Collections.Generic;
using System.Globalization;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Plain functions exposed to scripts as globals (format in event scripts, nonLinear in field
    /// scripts).
    /// </summary>
    public static class ScriptMethodsFacade
    {
        /// <summary>
        /// A number or date as text, with a .NET format string and the culture of the current
        /// session; with bLocalTime a date (UTC) is first converted to the session's time zone.
        /// Other values are written as they are.
        /// </summary>
        [EditorDescription("format(value, format, localTime) - Formats a number or date with a .NET format string (e.g. '0.00', 'yyyy-MM-dd HH:mm') in the culture of the current user.\r\nIf localTime is true, a date is converted from UTC to the user's time zone first.")]
        public static string format(object value, string strFormat, bool bLocalTime)
        {
            if (value == null)
                return null;

            SessionLocaleDelegator locale = new SessionLocaleDelegator();
            CultureInfo culture = locale.GetCultureInfo();

            if (value is DateTime)
            {
                DateTime dt = (DateTime)value;
                if (bLocalTime)
                    dt = locale.ConvertToLocalTime(dt);

                return dt.ToString(strFormat, culture);
            }

            IFormattable formattable = value as IFormattable;
            if (formattable != null)
                return formattable.ToString(strFormat, culture);

            return Convert.ToString(value, culture);
        }

        /// <summary>
        /// Maps a value through a conversion table of points "x1:y1;x2:y2;..." (e.g. a tank
        /// calibration), interpolating linearly between the two neighbouring points; values outside
        /// the table get the y of the nearest end. Numbers are written with '.' as decimal point.
        /// A value that is not a number gives null.
        /// </summary>
        [EditorDescription("nonLinear(table, value) - Converts value through the table 'x1:y1;x2:y2;...' (e.g. '0:0;50:20;100:60'), interpolating linearly between the neighbouring points.\r\nValues below the first or above the last point get the first or last y. Returns null if value is not a number.")]
        public static object nonLinear(string strTable, object value)
        {
            double dValue;
            if (value == null || !double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
                return null;

            List<KeyValuePair<double, double>> listPoints = new List<KeyValuePair<double, double>>();
            foreach (string strPoint in (strTable ?? "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] arrXY = strPoint.Split(':');
                if (arrXY.Length != 2)
                    throw new ScriptingException("Invalid point '" + strPoint + "' in the nonLinear table; points are written x:y and separated by ';'.");

                listPoints.Add(new KeyValuePair<double, double>(
                    double.Parse(arrXY[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture),
                    double.Parse(arrXY[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)));
            }

            if (listPoints.Count == 0)
                throw new ScriptingException("The nonLinear table has no points.");

            listPoints.Sort((a, b) => a.Key.CompareTo(b.Key));

            if (dValue <= listPoints[0].Key)
                return listPoints[0].Value;

            for (int i = 1; i < listPoints.Count; i++)
            {
                if (dValue <= listPoints[i].Key)
                {
                    KeyValuePair<double, double> low = listPoints[i - 1];
                    KeyValuePair<double, double> high = listPoints[i];
                    return low.Value + (high.Value - low.Value) * (dValue - low.Key) / (high.Key - low.Key);
                }
            }

            return listPoints[listPoints.Count - 1].Value;
        }
    }
}
