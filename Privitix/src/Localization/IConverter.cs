using System;


namespace Privitix.Localization
{
    /// <summary>
    /// Interface to a converter which implements conversion between two units for example distance.
    /// </summary>
    [Privitix.Serialization.Serialize]
    public interface IConverter
    {
        /// <summary>
        /// Convert the unit
        /// </summary>
        /// <param name="dblValue">Value to convert</param>
        /// <returns>New converted value</returns>
        double Convert(double dblValue);
        /// <summary>
        /// Returns the inverted converter.
        /// </summary>
        /// <returns>The inverted converter.</returns>
        IConverter GetInverse();
    }
}
