namespace Privitix.Link
{
    public enum LinkAction
    {
        /// <summary>
        /// Link direction. Unlink is 0.
        /// </summary>
        Unlink = 0,
        Link = 1
    }
}
