using System;
using System.Collections.Generic;
using Privitix.Serialization;
using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.v3.StyleClasses;

namespace WelmeRel.Reporting.Web.v3.Service
{
    /// <summary>
    /// What the layout editor works with: the latest layout revision of a report definition and
    /// the names it can place in cells (query fields and functions, measures, accumulators).
    /// </summary>
    [Serialize]
    public class LayoutResult
    {
        public LayoutResult(int iRevisionID, TableDefinition tableDefinition, List<string> lstFields, List<string> lstMeasures, List<AccumulatorField> lstAccumulators)
        {
            RevisionID = iRevisionID;
            TableDefinition = tableDefinition;
            Fields = lstFields;
            Measures = lstMeasures;
            Accumulators = lstAccumulators;
        }

        /// <summary>
        /// The revision the layout comes from; 0 when the definition has none.
        /// </summary>
        [Serialize]
        public int RevisionID { get; private set; }

        [Serialize]
        public TableDefinition TableDefinition { get; private set; }

        [Serialize]
        public List<string> Fields { get; private set; }

        [Serialize]
        public List<string> Measures { get; private set; }

        [Serialize]
        public List<AccumulatorField> Accumulators { get; private set; }
    }
}
