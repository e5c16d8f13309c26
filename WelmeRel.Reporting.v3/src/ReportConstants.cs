using System;
using Privitix.Localization;
using WelmeRel.Reporting.v3.StyleClasses;

namespace WelmeRel.Reporting.v3
{
    /// <summary>
    /// Whether or not to sort a column ascending or descending.
    /// </summary>
    public enum ColumnDirection
    {
        ASC = 0,
        DESC = 1,
    }

    /// <summary>
    /// Determine the result of a sortInfo string.
    /// </summary>
    public enum ColumnSortOrder
    {
        [System.Xml.Serialization.XmlEnum(Name = "none")]
        None = 0,
        [System.Xml.Serialization.XmlEnum(Name = "ascending")]
        Ascending = 1,
        [System.Xml.Serialization.XmlEnum(Name = "descending")]
        Descending = 2
    }

    /// <summary>
    /// Determines how a report should be delivered after it has been rendered. This property will be set regardless of the OutputType video, text or graphical.
    /// </summary>
    public enum ReportDeliveryTransport
    {
        /// <summary>
        /// -1 marks no delivery, apart from the positive transport codes.
        /// </summary>
        None        = -1,
        Email       = 1,
        FileSave    = 2
    }

    /// <summary>
    /// Called when a resolver resolves a key, and can supply the template variable for it.
    /// </summary>
    public delegate Privitix.Text.TemplateVariable VariableResolvedEventHandler(String strKey, Object oResolved);

    /// <summary>
    /// Used to setup an expression to lookup a custom field key.
    /// </summary>
    public delegate Object CustomVariableResolveHandler(String strKey, Int32 rangeIndex);

    /// <summary>
    /// Defines an interface that knows how to create headers and make calculations for these, footers, sub tables and summary tables.
    /// </summary>
    /// <remarks>
    /// A factory is setup from the XML file depending on the OutputInfo type and the ReportFormat type and returned from a 
    /// IReportRenderer.
    /// 
    /// If you want to create support for Footers/Header etc, then you must create a new renderer as well
    /// since rendering will be tied to such features.
    /// </remarks>
    public interface ITableFactory
    {
        /// <summary>
        /// Creates the table with the current State... The renderer must handled the nested tables.
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        WelmeRel.Reporting.v3.Output.Table CreateTable(System.Data.DataTable dataTable);
    }
    /// <summary>
    /// Expression resolver that looks up keys by row index and raises events for resolved and
    /// unknown keys.
    /// </summary>
    public interface IReportFunctionVariableResolver: Privitix.Text.IFunctionVariableResolver
    {
        /// <summary>
        /// Event for this resolver.
        /// </summary>
        event VariableResolvedEventHandler OnVariableResolved;
        /// <summary>
        /// Event for this resolver when such is needed.
        /// </summary>
        event CustomVariableResolveHandler OnUnknownVariable;

        /// <summary>
        /// Gets the value in the resolver.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        Object GetValue(String key, Int32 index);

    }
}
