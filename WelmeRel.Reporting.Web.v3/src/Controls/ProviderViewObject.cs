/*
 * Adapts a report data provider for display, exposing its id, name and description and deriving a
 * type label and a sort key from its read-only flag.
 */
using System;
using WelmeRel.Reporting.v3.Provider;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class ProviderViewObject
    {
        private readonly ReportDataProvider provider;

        public ProviderViewObject(ReportDataProvider provider)
        {
            this.provider = provider;
        }

        public int ID
        {
            get { return provider.ID; }
        }

        public String Name
        {
            get { return provider.Name; }
        }

        public String Description
        {
            get { return provider.ProviderDescription; }
        }

        public String Type
        {
            get { return provider.ReadOnly ? "Template" : "User Defined"; }
        }

        /// <summary>
        /// Read-only providers get 1 and others 0, so an ascending sort puts user-defined providers
        /// before templates.
        /// </summary>
        public int Ordinal
        {
            get { return provider.ReadOnly ? 1 : 0; }
        }
    }
}
