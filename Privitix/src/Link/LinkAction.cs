namespace Privitix.Link
{
    public enum LinkAction
    {
        /// <summary>
        /// Link direction. Unlink is 0.
        /// </summary>
        Unlink = 0,
        Link = 1,
        /// <summary>
        /// Another name for Unlink, used where records store the direction as is_detach.
        /// </summary>
        Detach = Unlink,
        /// <summary>
        /// Record that neither links nor unlinks; it closes the same user's open container.
        /// </summary>
        None = 2,
        /// <summary>
        /// Record that removes a link; it closes any open container of the item.
        /// </summary>
        Remove = 3
    }
}
