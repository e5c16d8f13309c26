namespace Privitix.Validation
{
    /// <summary>
    /// Marks an object the Validator checks: its public properties and methods carrying
    /// ValidationAttributes are checked, and IValidatable properties are searched for more.
    /// </summary>
    public interface IValidatable
    {
    }
}
