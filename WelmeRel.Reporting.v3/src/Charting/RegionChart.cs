/*
 * Turns a range of data rows into a PNG chart, embedded as base64 data in an HTML img tag.
 * CreateImage stores the context, parser and rows in fields, switches the thread culture to the
 * locale and calls m_CreateChart. m_CreateChart first builds a DataTable through
 * m_CreateDataTable, then configures the axes, legend and series against it. m_CreateDataTable
 * groups rows by the optional split field and then by X value, and evaluates each Y expression
 * over each group into columns named Y{field}S{split}. It also records the largest time-span Y
 * value, which m_SetupAxis reads later, so the table must be built before the axes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Privitix.Serialization;
using System.Data;
using System.Web.UI.DataVisualization.Charting;
using System.IO;
using System.Globalization;
using Privitix.Text;
using System.Linq;

namespace WelmeRel.Reporting.v3.Charting
{
    [Serialize]
    public class RegionChart
    {
        /// <summary>
        /// Size in pixels, used both for the chart control and for the width and height style of
        /// the returned img tag.
        /// </summary>
        private int m_iWidth = 800;
        private int m_iHeight = 600;
        private TitleElement m_Title = new TitleElement();
        private LegendElement m_Legend = new LegendElement();

        private AxisElement m_xAxis = new AxisElement();
        private AxisElement m_yAxis = new AxisElement();
        /// <summary>
        /// Must be set before CreateImage runs on non-empty rows, because m_CreateDataTable and
        /// m_GetAxisDataType read its Expression without a null check.
        /// </summary>
        private ValueField m_xField = null;
        private ValueFieldCollection m_yFields = null;

        
        /// <summary>
        /// Must name a SeriesChartType member exactly, because Enum.Parse here is case-sensitive.
        /// The value is applied to every series.
        /// </summary>
        private string m_strChartType = "Column";
        private bool m_bIsMarginVisible = false;

        /// <summary>
        /// When null, all rows form one group; otherwise each distinct formatted value of this
        /// field's expression gets its own set of series.
        /// </summary>
        private ValueField m_splitByField = null;

        /// <summary>
        /// Maps each Y column name, such as Y0S1, to its evaluated legend text. m_CreateDataTable
        /// rebuilds it, and it is read when the series are added.
        /// </summary>
        private Dictionary<String, String> m_dictSeriesLabels;

        /// <summary>
        /// These four fields are set by CreateImage and read by the helpers and the Customize
        /// handler, so none of those can run before CreateImage has stored them.
        /// </summary>
        private ReportGenerationContext m_parentContext;
        private ReportExpressionParser m_parentParser;
        private CustomVariableResolveHandler m_parentCustVariableResolver;
        private List<DataRowContainer> m_groupRange;
        /// <summary>
        /// Starts at Double.MinValue so that the first time-span value always replaces it; it is
        /// only ever raised, in m_CreateDataTable.
        /// </summary>
        private double m_dMaxYValueFromData = Double.MinValue;


        #region Private helper methods.

        /// <summary>
        /// This method helps to parse some expression, where a result is expected to be a string.
        /// </summary>
        /// <param name="strExpression"></param>
        /// <returns></returns>
        private String m_ParseToString(String strExpression)
        {
            // Evaluates with the parser handed to CreateImage and formats with the locale and no
            // unit; a null expression is treated as empty.
            return this.m_parentParser.ParseReportExpression(strExpression == null ? "" : strExpression, this.m_parentCustVariableResolver).Format(m_parentContext.Locale, "");
        }

        private String m_ParseToString(String strExpression, IReportFunctionVariableResolver resolver)
        {
            // Builds a fresh parser around the given resolver, so the expression sees that
            // resolver's rows, while unknown variables still go to the custom resolver from
            // CreateImage.
            ReportExpressionParser iParser = new ReportExpressionParser(resolver);
            return iParser.ParseReportExpression(strExpression == null ? "" : strExpression, this.m_parentCustVariableResolver).Format(m_parentContext.Locale, "");
        }

        /// <summary>
        /// Helper function to parse an expression resulting the string as well as a unit.
        /// </summary>
        /// <param name="strExpression"></param>
        /// <param name="resolver"></param>
        /// <param name="strUnit"> it can be a null.</param>
        /// <returns></returns>
        private Object m_Parse(String strExpression, IReportFunctionVariableResolver resolver, String strUnit)
        {
            ReportExpressionParser iParser = new ReportExpressionParser(resolver);
            ParseResult iResult = iParser.ParseReportExpression(strExpression == null ? "" : strExpression, this.m_parentCustVariableResolver);

            // A template other than a bare {0} means text or several values surround the result,
            // so it is returned as a string formatted by the locale with the unit. An expression
            // that yields just one value has the template {0} and falls through to the typed
            // branches below.
            if (iResult.Template.Trim() != "{0}")                         //Check whether it's only text then, object type DB
            {    
                return iResult.Format(m_parentContext.Locale, strUnit);         //Format the value according to the units
            }

            //We have a double value. Now format it.
            if (IsUnitSpecified(strUnit))
            {
                // A single double with a unit is converted only when the unit's converter is a
                // LinearConverter; any other converter leaves the raw value to be returned at the
                // end.
                if (iResult.ResolvedValues[0].Value is Double)
                {
                    if (m_parentContext.Locale.Measurement.Measures[strUnit].Converter is Privitix.Localization.LinearConverter)
                    {
                        return ((Privitix.Localization.LinearConverter)m_parentContext.Locale.Measurement.Measures[strUnit].Converter).Convert((Double)iResult.ResolvedValues[0].Value);
                    }
                }
                else if (iResult.ResolvedValues[0].Value is DateTime)
                {
                    // A single DateTime with a unit is shifted into the locale's time zone.
                    DateTime? date = new DateTime?((DateTime)iResult.ResolvedValues[0].Value);
                    return m_parentContext.Locale.TimeZone.ToLocalTime(date.Value);
                }
            }

            // With no unit, or with another value type, the resolved value is returned unchanged
            // and keeps its type for the DataTable columns.
            return iResult.ResolvedValues[0].Value;


        }
        #endregion

        /// <summary>
        /// Create image.
        /// </summary>
        public String CreateImage(List<DataRowContainer> range, ReportGenerationContext context, ReportExpressionParser parser, CustomVariableResolveHandler custVariableResolver)
        {
            // Empty input gives an empty string. It also guarantees that m_GetAxisDataType can
            // read the first row later.
            if (range.Count == 0)
                return "";

            Boolean bIsAnyYFieldSpecified = false;

            //If not even one Y-valuefield expression is specified, we will not generated, because it cannot be computed/rendered.
            foreach (ValueField field in this.BaseYValueFields)
            {
                if (field.Expression.Trim() != "")
                {
                    bIsAnyYFieldSpecified = true;
                    break;
                }
            }
            if (!bIsAnyYFieldSpecified)
            {
                return "";
            }

        
            // Stored in fields because the helper methods and the Customize handler read them from
            // there instead of taking parameters.
            this.m_parentContext = context;
            this.m_parentParser = parser;
            this.m_parentCustVariableResolver = custVariableResolver;
            this.m_groupRange = range;

            // The thread culture is switched to the locale so that chart formatting, and the
            // current-culture Double.Parse in m_CustomizeChart, follow it. The finally block
            // restores it even when building the chart throws.
            CultureInfo tempCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = m_parentContext.Locale.CultureInfo;
                Chart chart = this.m_CreateChart();

                using (MemoryStream ms = new MemoryStream())
                {
                    // SaveImage renders the chart, which raises the Customize event attached in
                    // m_CreateChart.
                    chart.SaveImage(ms, ChartImageFormat.Png);
                    string strImgString = System.Convert.ToBase64String(ms.GetBuffer());

                    // Width and height are set separately, because Chrome does
                    // not recognize them otherwise.
                    return @"<img style=""width:" + Width + "px;height:" + Height + @"px"" src=""data:image/png;base64,"
                        + strImgString + @"""/>";
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = tempCulture;
            }
        }



        /// <summary>
        /// Create the Chart.
        /// </summary>
        /// <returns></returns>
        protected Chart m_CreateChart()
        {
            Chart chart = new Chart();
            chart.RenderType = RenderType.BinaryStreaming;

            chart.Width = new System.Web.UI.WebControls.Unit(this.Width);
            chart.Height = new System.Web.UI.WebControls.Unit(this.Height);


            if (Title.Show)
            {
                // The title text is an evaluated expression. Docking must name a Docking member
                // exactly or Enum.Parse throws, so the empty default throws whenever Show is true.
                chart.Titles.Add(new Title(m_ParseToString(Title.Expression), (Docking)Enum.Parse(typeof(Docking), this.Title.Docking)));
            }


            ChartArea chartArea = chart.ChartAreas.Add("default");
     
            // The table is built before the axes are set up, because m_SetupAxis reads the
            // time-span maximum that m_CreateDataTable collects.
            DataTable table = this.m_CreateDataTable();


            chart.DataSource = table;

            this.m_SetupAxis(chartArea.AxisX, this.XAxis);
            this.m_SetupAxis(chartArea.AxisY, this.YAxis);
     


            chartArea.AxisX.IsMarginVisible =  IsMarginVisible;
            chartArea.AxisX.Crossing = 0;


            if (this.Legend.Show)
            {
                chart.Legends.Add("default");
                // As with the title, the legend title is evaluated, and Docking must parse as a
                // Docking member.
                chart.Legends[0].Title = m_ParseToString(Legend.Expression);
                chart.Legends[0].Docking = (Docking)Enum.Parse(typeof(Docking), this.Legend.Docking);
                chart.Legends[0].BackColor = System.Drawing.Color.Transparent;
            }




            //Series Addition
            for (int i = 1; i < table.Columns.Count; i++)
            {
                // Column 0 is X, so the series start at column 1. Each Y column, for example Y0S0,
                // becomes one series that is bound to that column by name and labelled from
                // m_dictSeriesLabels.
                string strSeriesName = table.Columns[i].ColumnName;
                chart.Series.Add(strSeriesName);
                Series series = chart.Series[strSeriesName];

                series.XValueMember = "X";
                series.YValueMembers = strSeriesName;             
                series.LegendText = m_dictSeriesLabels[strSeriesName];
                // Parsed again for each series from ChartType; an unknown name throws
                // ArgumentException.
                series.ChartType = (SeriesChartType)Enum.Parse(typeof(SeriesChartType), this.ChartType);


            }


            
            chart.DataBind();

            chart.DataManipulator.IsEmptyPointIgnored = false;




            // The handler runs at render time and rewrites the Y axis labels for time-span units.
            chart.Customize += new EventHandler(this.m_CustomizeChart);


            chart.AntiAliasing = AntiAliasingStyles.Graphics;
            chart.BackColor = System.Drawing.Color.Transparent;
            
            chart.ChartAreas[0].BackColor = System.Drawing.Color.Transparent;
            return chart;
        }

        #region Event Handlers

        /// <summary>
        /// Handles event Chart.Customize
        /// Workaround for showing Minutes on timespan axis to avoid showing Hours as a artifact of 60 Minutes etc.
        /// </summary>
        protected void m_CustomizeChart(object sender, EventArgs e)
        { 
            Chart chart = (Chart)sender;
            
            // Only the two time-span units are reformatted. Each label is read as seconds, so a
            // label of 5400 becomes a TimeSpan of 1.5 hours, which the locale formats for that
            // unit.
            if (this.YAxis.Unit == "LONG_TIME_SPAN" || this.YAxis.Unit == "SHORT_TIME_SPAN")
            {
                CustomLabelsCollection labels = chart.ChartAreas[0].AxisY.CustomLabels;
                for (int i = 0; i < labels.Count; i++)
                {
                    // Double.Parse uses the thread culture, which CreateImage has set to the
                    // locale; label text that is not a number throws FormatException.
                    TimeSpan ts = TimeSpan.FromSeconds(Double.Parse(labels[i].Text));
                    labels[i].Text = m_parentContext.Locale.FormatTimeSpan(ts, this.YAxis.Unit);
                }
            }

        }
        #endregion


        /// <summary>
        /// Applies one AxisElement to a chart axis: title, unit format, optional minimum and
        /// maximum, then an interval whose rule depends on the unit.
        /// </summary>
        private void m_SetupAxis(Axis chartAxis, AxisElement axisElement)
        {
            
            
            //Setup Axis Title
            chartAxis.Title = m_ParseToString(axisElement.Title);          
            chartAxis.LabelStyle.IsEndLabelVisible = true;
            
            // Any unit other than empty or None takes its number format string from the locale's
            // measure of that name.
            if (IsUnitSpecified(axisElement.Unit))
                chartAxis.LabelStyle.Format = m_parentContext.Locale.Measurement.Measures[axisElement.Unit].Format;

            chartAxis.MajorGrid.Enabled = false;
            chartAxis.MinorGrid.Enabled = false;


            // Only FormatException is absorbed here; other exceptions from m_ParseMinMax propagate
            // out of CreateImage.
            if (axisElement.HasMinValue) 
                try
                {
                    chartAxis.Minimum = this.m_ParseMinMax(axisElement.MinValue, axisElement);

                }
                catch (FormatException)
                {
                    //Min value could not be determined, do not specify a minimum value.
                }
            
            if (axisElement.HasMaxValue) 
                try
                {
                    chartAxis.Maximum = this.m_ParseMinMax(axisElement.MaxValue, axisElement);
                }
                catch (FormatException)
                {
                    //Max value could not be determined, do not specify a maximum value.
                }

            //need to calculate max interval for time span
            if (axisElement.Unit.EndsWith("_TIME_SPAN"))
            {
                // An unset Maximum stays NaN, so this branch means a maximum was configured. A
                // quarter of it is rounded, so 28800 s gives 7200 s, a two-hour interval.
                if (!double.IsNaN(chartAxis.Maximum))
                {
                    chartAxis.Interval = this.m_RoundSeconds(chartAxis.Maximum / 4);
                }
                else
                {
                    //need to calculate from data
                    if (axisElement.Equals(YAxis))
                    {
                        // Only the Y axis can fall back to the data maximum gathered while
                        // building the table. An X axis with a time-span unit and no maximum keeps
                        // the automatic interval.
                        chartAxis.Interval = this.m_RoundSeconds(this.m_dMaxYValueFromData / 4);
                    }
                }
            }
            else if (axisElement.HasInterval)
            {
                // m ends up holding the interval type name and n the number; for non-date units n
                // is the whole trimmed text.
                String m = axisElement.Interval.Trim();
                String n = axisElement.Interval.Trim();
                List<String> lstDateTypes = new List<String>(new String[] { "LONG_DATE", "SHORT_DATE", "SHORT_DATE_TIME", "FULL_DATE_TIME", "MONTH_DAY", "SHORT_TIME", "LONG_TIME", "YEAR_MONTH" });
                if (lstDateTypes.Contains(axisElement.Unit))
                {

                    // Digits are stripped to leave the type name, so "2 Days" gives m = "Days",
                    // which is parsed case-insensitively as DateTimeIntervalType.Days.
                    foreach (Char c in "0123456789")
                    {
                        m = m.Replace(c.ToString(), "");
                    }
                    m = m.Trim();
                    try
                    {
                        chartAxis.IntervalType = (DateTimeIntervalType)Enum.Parse(typeof(DateTimeIntervalType), m, true);

                    }
                    catch
                    {
                        try
                        {
                            // A singular name is retried with an s appended, so "1 hour" becomes
                            // Hours. If both attempts throw, the interval type is left as it was.
                            chartAxis.IntervalType = (DateTimeIntervalType)Enum.Parse(typeof(DateTimeIntervalType), m + "s", true);

                        }
                        catch
                        { 
                        
                        }
                        
                    }
                    // The type name is removed from n, leaving "2" as the interval count. With
                    // digits only, m is empty and n is used as it is.
                    if (m != "")
                        n = n.Replace(m, "").Trim();
                }

                try
                {
                    // Parsed with the invariant culture, so a fractional interval is written with
                    // a point, for example "0.5". Text that does not parse leaves the interval
                    // unset.
                    chartAxis.Interval = Double.Parse(n, CultureInfo.InvariantCulture);

                }
                catch (FormatException)
                {
                    // do nothing
                }
                catch (OverflowException)
                {
                    // do nothing
                }
                catch (ArgumentNullException)
                {
                    // do nothing
                }
            }

                


        }
        /// <summary>
        /// this is for time span values: round to nearest of 24, 12, 6, 4, 2, 1 hour, 30 min, 15 min, 10 min, 5 min, 1 min or 30 seconds
        /// </summary>
        /// <param name="dValue"></param>
        /// <returns></returns>
        private double m_RoundSeconds(double dValue)
        {
            double dValueReturned = dValue;
                        
            // Steps run from one day down to 30 seconds, and the first step that divides the
            // value, or lies within 25% of it, decides the result. For 5000 s the 3600 step
            // applies, because 3600 × 1.25 = 4500 < 5000, so the value rounds down to 3600. For
            // 6000 s the 7200 step applies, because 6000 > 7200 × 0.75 = 5400, so the value rounds
            // up to 7200.
            double[] daSigDigitArray = { 86400, 43200, 21600, 14400, 7200, 3600, 1800, 900, 600, 300, 60, 30 };//all values in seconds
            foreach (double dSigDigit in daSigDigitArray)
            {
                //if divisible by the significant digit, just return
                if (dValueReturned % dSigDigit == 0)
                {
                    break;
                }
                //if slightly higher than the significant digit, round down
                else if (dValueReturned > (dSigDigit*1.25))
                {
                    dValueReturned = dValueReturned - (dValueReturned % dSigDigit);
                    break;
                }
                //if slightly lower than the significant digit, round up
                else if (dValueReturned > (dSigDigit*.75))
                {
                    dValueReturned = dValueReturned + dSigDigit;
                    dValueReturned = dValueReturned - (dValueReturned % dSigDigit);
                    break;
                }

            }
            
           // Values of at most 22.5 s match no step and come back unchanged; zero is divisible by
           // every step and stays zero.
           return dValueReturned;
        }
        private double m_ParseMinMax(String strExpression, AxisElement axis)
        {

            // Three attempts are made in turn, each entered only on FormatException. The first
            // evaluates the expression with the axis unit. The second converts the raw text to the
            // type of the axis data. The third reads the raw text as an invariant number.
            Object oParsedValue= this.m_Parse(strExpression, m_parentParser.Resolver, axis.Unit);

            Double min;
            try
            {
                min = this.m_ParseObjectToDouble(oParsedValue);
            }
            catch (FormatException)
            {
                try
                {
                    // Convert.ChangeType on the raw text, for example a date string when the X
                    // values are DateTime, which m_ParseObjectToDouble then turns into an OLE
                    // date.
                    oParsedValue = Convert.ChangeType(strExpression, this.m_GetAxisDataType(axis));
                    min = this.m_ParseObjectToDouble(oParsedValue);
                }
                catch (FormatException)
                {
                    try
                    {
                        min = Convert.ToDouble(strExpression, CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        // All three attempts threw; m_SetupAxis catches this and leaves the bound
                        // unset.
                        throw new FormatException("Could not parse min/max axis value expression: " + strExpression + " to double.");
                    }
                }
            }

            return min;

        }

        private double m_ParseObjectToDouble(Object oVal)
        {
            if (oVal is Double)
            {
                return (Double)oVal;
            }
            else if (oVal is DateTime)
            {
                // A DateTime becomes an OLE Automation date, the numeric form the chart uses for
                // date values, so bounds line up with date X values.
                return ((DateTime)oVal).ToOADate();
            }
            else
            {
                // Anything else, including strings, goes through invariant conversion and may
                // throw FormatException, which triggers the fallbacks in m_ParseMinMax.
                return Convert.ToDouble(oVal, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Creates the data for the Y-Axis Series.
        /// </summary>
        /// <returns></returns>
        protected DataTable m_CreateDataTable()
        {
            // dictGrouping holds the rows for each split value, dictMasterGrouping the rows for
            // each (X value, split value) pair, and dictColumnMapping the series suffix for each
            // split value.
            Dictionary<String, List<DataRowContainer>> dictGrouping = new Dictionary<string, List<DataRowContainer>>();
            Dictionary<KeyValuePair<Object, String>, List<DataRowContainer>> dictMasterGrouping = new Dictionary<KeyValuePair<object, string>, List<DataRowContainer>>();
            Dictionary<String, String> dictColumnMapping = new Dictionary<String, String>();

            if (this.SplitByValueField != null)
            {
                foreach (DataRowContainer parent in this.m_groupRange)
                {
                    // Each row's split expression is evaluated against that row alone and
                    // formatted as text, so rows are grouped by the string form of the value.
                    String strSplitByValue = this.m_ParseToString(this.SplitByValueField.Expression, new RegionRowVariableResolver(parent, this.m_parentContext));

                    if(!dictGrouping.ContainsKey(strSplitByValue))
                    {
                        List<DataRowContainer> rowContainer = new List<DataRowContainer>();
                        rowContainer.Add(parent);
                        dictGrouping.Add(strSplitByValue, rowContainer);
                        // Suffixes follow the order of first appearance: the splits "North",
                        // "South", "North" give S0 and S1.
                        dictColumnMapping.Add(strSplitByValue,"S"+dictColumnMapping.Count);
                    }
                    else
                    {
                        dictGrouping[strSplitByValue].Add(parent);
                    }                
                }
            }
            else
            {
                //We have no splitting. Put all DataRawContainers is s special group "" and nothing else.
                dictGrouping.Add("", this.m_groupRange);
                dictColumnMapping.Add("", "S0"); //Only one group, give a reference key for it.
            }



            //First create all labels for all the Y-Fields.

            this.m_dictSeriesLabels = new Dictionary<String, String>();
            foreach (KeyValuePair<String, List<DataRowContainer>> pair in dictGrouping)
            {
                for (Int32 i = 0; i < this.BaseYValueFields.Count; i++)
                {
                    // There is one label for each Y field in each split group; two Y fields and
                    // two splits give the keys Y0S0, Y1S0, Y0S1 and Y1S1. Each label is evaluated
                    // over all rows of its group.
                    String strKey = "Y" + i.ToString() + dictColumnMapping[pair.Key];
                    this.m_dictSeriesLabels.Add(strKey, m_ParseToString(this.BaseYValueFields[i].Label, new RegionRowVariableResolver(pair.Value, this.m_parentContext)));
                 
                }
            }




            //Create sub grouping based on the X-Field
            foreach (KeyValuePair<String, List<DataRowContainer>> outerPair in dictGrouping)
			{
                 foreach (DataRowContainer container in outerPair.Value)
                 {
                     // X values are parsed with the X unit, so they keep their type. Boxed keys
                     // compare by value, so equal numbers or dates from different rows share one
                     // pair.
                     Object oKey = this.m_Parse(this.XValueField.Expression, new RegionRowVariableResolver(container, this.m_parentContext), this.XAxis.Unit);

                    KeyValuePair<Object, String> pair = new KeyValuePair<Object, String>(oKey, outerPair.Key);
                    if (!dictMasterGrouping.ContainsKey(pair))
                    {
                        List<DataRowContainer> subRows = new List<DataRowContainer>();
                        subRows.Add(container);
                        dictMasterGrouping.Add(pair, subRows);
                    }
                    else
                    {
                        dictMasterGrouping[pair].Add(container);
                    }

                 }         
			} 

            

            DataTable dtable = new DataTable();
            dtable.Columns.Add("X");
            
            // Column types come from the first row: X from its X expression, and every Y column
            // from the first Y field's expression. A template with surrounding text gives String.
            dtable.Columns["X"].DataType = this.m_GetAxisDataType(XAxis);

         
            Int32 k = 0;
            foreach (String key in dictGrouping.Keys)
            {
                //Create a column for each of the Y-Fields specified in the RegionChart group.
                for (Int32 i = 0; i < this.BaseYValueFields.Count; i++)
                {
                    // Column names are built the same way as the label keys, so each series finds
                    // both its column and its legend text.
                    String strKey = "Y" + i.ToString() + dictColumnMapping[key];
                    dtable.Columns.Add(strKey);
                    dtable.Columns[strKey].DataType = this.m_GetAxisDataType(YAxis);
                }
                k++;
            }







            //Gather all the sorted keys and store their position in the dictionary, do not add any values.
            Dictionary<Object, Int32> dictSortedKeys = new Dictionary<Object, Int32>();

            //Its faster to run through the dictionary containing both splitting and X-value field(grouping).
            //For performance, sort order is not guaranteed unless done afterwards.
            foreach (KeyValuePair<Object, String> outerPair in dictMasterGrouping.Keys)
            {
                // The table gets one row for each distinct X value across all splits.
                // dictSortedKeys records the row index, so the Y values of every split land in the
                // same row.
                if (!dictSortedKeys.ContainsKey(outerPair.Key))
                {


                    DataRow row = dtable.NewRow();
                    row["X"] = outerPair.Key;
                    dtable.Rows.Add(row);
                    dictSortedKeys.Add(outerPair.Key, dtable.Rows.Count - 1); //Store position in table for quick later access.
                }
            }





            //Calculate Y-field values based on the X grouping and splitting grouping.
            foreach (KeyValuePair<KeyValuePair<Object, String>, List<DataRowContainer>> pair in dictMasterGrouping)
            {
                for (Int32 i = 0; i < this.BaseYValueFields.Count; i++)
                {
                    String strKey = "Y" + i.ToString() + dictColumnMapping[pair.Key.Value];
                    // The Y expression is evaluated over all rows that share this X value and
                    // split value, so aggregate expressions summarise that subgroup. Cells that
                    // are never written stay DBNull.
                    Object oExpressionParsedValue = this.m_Parse(this.BaseYValueFields[i].Expression, new RegionRowVariableResolver(pair.Value, this.m_parentContext), this.YAxis.Unit);

                    if(oExpressionParsedValue != (Object)"")
                    {
                        dtable.Rows[dictSortedKeys[pair.Key.Key]][strKey] = oExpressionParsedValue;
                    }
                    
                    //if Y Axis unit is a time span and the max value has not been set, need to compare all the values, so
                    //that we can get the maximum value and use that in calculating the interval
                    if (this.YAxis.Unit.EndsWith("_TIME_SPAN") && !this.YAxis.HasMaxValue)
                    {
                        // The cast requires a time-span Y expression to yield a Double, which is
                        // read as seconds to match m_RoundSeconds.
                        Double dValue = (Double)oExpressionParsedValue;
                        if (this.m_dMaxYValueFromData < dValue)
                            this.m_dMaxYValueFromData = dValue;
                    }
                }
            }




            //We must flush the DataSource, if we do not do this, data binding will break when it tries to match a column property for the Series.YValues.
            //There are many known bugs in the System.Web.UI.DataVisualization.Charting assembly.
            dtable.DefaultView.Sort = "X";
            // ToTable copies the rows in the view's X order into a new table, and that new table
            // is the one that gets bound.
            dtable=dtable.DefaultView.ToTable();
            return dtable;
        }

        /// <summary>
        /// Decides a column type by evaluating the X expression, or the first Y field's expression,
        /// against the first stored row only. The check comes before any unit conversion that
        /// m_Parse would apply.
        /// </summary>
        private Type m_GetAxisDataType(AxisElement axis)
        {
            RegionRowVariableResolver resolver = new RegionRowVariableResolver(this.m_groupRange[0], this.m_parentContext);
            ReportExpressionParser parser = new ReportExpressionParser(resolver);
            ParseResult result = null;
            // AxisElement does not override Equals, so this compares references, and only XAxis
            // and YAxis are handled; callers must pass one of those two.
            if(axis.Equals(XAxis))
            {
                result = parser.ParseReportExpression(XValueField.Expression, m_parentCustVariableResolver);
            }
            else if (axis.Equals(YAxis))
            {
                 result = parser.ParseReportExpression(BaseYValueFields[0].Expression, m_parentCustVariableResolver);
            }
            
            if (result.Template.Trim() != "{0}")
            {
                return typeof(String);
            }
            else
            {
                return result.ResolvedValues[0].Value.GetType();
            }
        }


        /// <summary>
        /// Determine whether the String we got is an actual unit or not.
        /// </summary>
        /// <param name="strUnit"></param>
        /// <returns></returns>
        private Boolean IsUnitSpecified(String strUnit)
        {
            // Null, empty and the literal "None" all mean that no unit is set.
            return !String.IsNullOrEmpty(strUnit) && strUnit != "None";
        }


        #region Public properties


        [Serialize("width")]
        [XmlAttribute("width")]
        public Int32 Width
        {
            get { return m_iWidth; }
            set { m_iWidth = value; }
        }

        [Serialize("height")]
        [XmlAttribute("height")]
        public Int32 Height
        {
            get { return m_iHeight; }
            set { m_iHeight = value; }
        }


        /// <summary>
        /// This controls the TitleElement.
        /// </summary>
        [Serialize("title")]
        [XmlElement("Title")]
        public TitleElement Title
        {
            get { return this.m_Title; }
            set { this.m_Title = value; }

        }

        /// <summary>
        /// This controls the Legend.
        /// </summary>
        [Serialize("legend")]
        [XmlElement("Legend")]
        public LegendElement Legend
        {
            get { return this.m_Legend; }
            set { this.m_Legend = value; }
        }

        /// <summary>
        /// This controls the X-Axis.
        /// </summary>
        [Serialize("xAxis")]
        [XmlElement("XAxis")]
        public AxisElement XAxis
        {
            get { return this.m_xAxis; }
            set { this.m_xAxis = value; }
        }


        /// <summary>
        /// This controls the Y-Axis.
        /// </summary>
        [Serialize("yAxis")]
        [XmlElement("YAxis")]
        public AxisElement YAxis
        {
            get { return this.m_yAxis; }
            set { this.m_yAxis = value; }
        }

        [Serialize("type")]
        [XmlAttribute("type")]
        public String ChartType
        {
            get { return this.m_strChartType; }
            set { this.m_strChartType = value; }
        }


        [Serialize("xValueField")]
        [XmlElement("XValueField")]
        public ValueField XValueField
        {
            get
            {
                return this.m_xField;
            }
            set
            {
                this.m_xField = value;
            }
        }

        [Serialize(Name="yValueFields", ArrayItemType=typeof(ValueField))]
        [XmlElement("YValueField")]
        public ValueFieldCollection BaseYValueFields
        {
            get
            {
                // The collection is created on first read, so the getter never returns null and
                // the Y-field loops see an empty collection instead.
                if (this.m_yFields == null)
                {
                    this.m_yFields = new ValueFieldCollection();
                }

                return this.m_yFields;
            }
            set
            {
                this.m_yFields = value;
            }
        }



        [Serialize("splitByValueField")]
        [XmlElement("SplitByValueField")]
        public ValueField SplitByValueField
        {
            get { return this.m_splitByField; }
            set { this.m_splitByField = value; }
        }

        [Serialize("isMarginVisible")]
        [XmlAttribute("isMarginVisible")]
        public Boolean IsMarginVisible
        {
            get { return m_bIsMarginVisible; }
            set { this.m_bIsMarginVisible = value; }
        }
        #endregion
    }
}
