using System;

namespace WelmeRel.Archiving.Import
{
    /// <summary>
    /// What an import did; the flags of several files are OR-ed together.
    /// </summary>
    [Flags]
    public enum ImportOutcome
    {
        NotImported = 0,
        /// <summary>
        /// Data was imported.
        /// </summary>
        Imported = 1,
        /// <summary>
        /// Licences were taken for imported data.
        /// </summary>
        Licensed = 2
    }
}
