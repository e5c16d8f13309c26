namespace Privitix.DAO
{
    /// <summary>
    /// BOType is a holding class to all BO Classes under it. 
    /// By having that it is easy to reference all BO's
    /// </summary>
    public abstract class BOType
    {
    }
}
