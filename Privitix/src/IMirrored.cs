namespace Privitix
{
    /// <summary>
    /// Mirrored interface
    /// </summary>
    public interface IMirrored
    {
        /// <summary>
        /// The change that has happened
        /// </summary>
        /// <param name="change">Mirrored change</param>
        void HasMutated(MirroredMutatedArgument change);
        
        /// <summary>
        /// Attached Mirrorer
        /// </summary>
        Mirrorer Mirrorer
        {
            // Mirrorer that receives HasMutated changes.
            get;
            set;
        }
        /// <summary>
        /// Set/Get to enable mirroring
        /// </summary>
        bool EnableMirroring
        {
            // Switches mirroring on and off.
            get;
            set;
        }
    }
}
