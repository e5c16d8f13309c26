using System;

namespace WelmeRel.Archiving.Archives
{
    /// <summary>
    /// One archived item: its ID and revision are kept per rule in archiving_rule_export_state,
    /// under the item's type name.
    /// </summary>
    public interface IArchive
    {
        int ArchiveID { get; }

        int Revision { get; }

        /// <summary>
        /// Re-declares object.GetType on the interface.
        /// </summary>
        Type GetType();
    }
}
