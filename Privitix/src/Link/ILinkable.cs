namespace Privitix.Link
{
    /// <summary>
    /// An object that can be linked to other objects.
    /// </summary>
    public interface ILinkable
    {
        /// <summary>
        /// An object that can be linked, loaded by int ID or by string ID.
        /// </summary>
        int ID
        {
            get;
        }

        string BOType
        {
            get;
        }

        string FriendlyName
        {
            get;
        }

        void LoadByID(int iID);

        /// <summary>
        /// Re-declared on the interface, so implementations provide their own hash code.
        /// </summary>
        int GetHashCode();

        string StringID
        {
            get;
        }

        void LoadByStringID(string strID);

        /// <summary>
        /// Returns a new empty instance to load into.
        /// </summary>
        ILinkable NewInstance();
    }
}
