using System;

namespace WelmeRel.Reporting.v3.Provider
{
    /// <summary>
    /// Resolves the value of a data field.
    /// </summary>
    public delegate Object DataFieldResolver(DataField dataField);
}
