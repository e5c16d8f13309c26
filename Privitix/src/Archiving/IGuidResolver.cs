using System;

namespace Privitix.Archiving
{
    /// <summary>
    /// Resolves a required guid for an asking guid.
    /// </summary>
    public interface IGuidResolver
    {
        /// <summary>
        /// Guid that must be resolved for AskerGuid.
        /// </summary>
        Guid RequiredGuid
        {
            get;
            set;
        }

        Guid AskerGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Re-declares object.GetType on the interface.
        /// </summary>
        Type GetType();

        /// <summary>
        /// Tries to resolve RequiredGuid and reports success.
        /// </summary>
        bool Resolve();
    }
}
