using System;
using System.Reflection;

namespace Privitix.Validation.Framework
{
    /// <summary>
    /// Supports validating objects based on reflection.
    /// </summary>
    public interface IDescribePropertiesWithValidation
    {
        /// <summary>
        /// Determines if we should validate a property.
        /// </summary>
        /// <param name="propertyInfo">The reflection information describing the property.</param>
        /// <returns>True if we should validate the property.</returns>
        Boolean ShouldBeValidated( PropertyInfo propertyInfo );

        /// <summary>
        /// Determines if we should even scan an object of a specific type.
        /// <para>
        /// If we e.g. use a class for BOs we might want to scan all subclasses of IBusinessObject.
        /// </para>
        /// <para>
        /// This means that type parameter is never null, since then we don't know what we should scan.
        /// </para>
        /// </summary>
        /// <param name="type">The type of the object we should validate.</param>
        /// <returns>True if we should scan it for child objects needing validation.</returns>
        Boolean ShouldBeScannedForValidation( Type type );

        /// <summary>
        /// Formats a path name so it's suitable for use when identifying validation errors
        /// probably by calling ToString on each IValidationError.
        /// </summary>
        /// <param name="pathname">The path name to format.</param>
        /// <returns>The path name as a string.</returns>
        String FormatPathName( String pathname );

        /// <summary>
        /// <para>
        /// A character seperating the path names.
        /// </para>
        /// 
        /// </summary>
        Char PathnameSeperatingCharacter
        {
            // Character placed between segments of a property path.
            get;
        }

        /// <summary>
        /// <para>
        /// If needed types can return other type names, in order to provide readable names instead of a ToString output.
        /// </para>
        /// </summary>
        /// <param name="type">The CLR type for which we want a readable name</param>
        /// <returns>A string hopefully containing a readable type name.</returns>
        String FormatTypeName( Type type );
    }
}
