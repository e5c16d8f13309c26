using System;
using System.IO;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3.Rendering
{
    /// <summary> Report renderer reflection interface. Is loaded as a *Info type.</summary>
    /// <remarks>
    /// Each renderer can have its own set of InfoXxx extension classes
    /// that is used to specify renderer specific templates and
    /// convertion classes. See the base Info business rules for details.
    /// </remarks>
    public interface IReportRenderer : ILoadable
    {
        /// <summary> Renders the given report to the provided output stream. </summary>
        void Render(ReportGenerationContext ctx, Stream outStream, Report report);
        /// <summary>
        /// Display name of the renderer; ShortName is a compact form.
        /// </summary>
        String Name { get; }
        String ShortName { get; }
        Int32 ID { get; }
        OutputInfo OutputInfo { get; }
        /// <summary>
        /// HasResult and HasContent report what rendering produced for the caller.
        /// </summary>
        Boolean HasResult { get; }
        Boolean HasContent { get; }
    }
}
