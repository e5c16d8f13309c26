/*
 * Validation aspect that fails a null value with an ArgumentNullException naming the location,
 * such as the parameter name.
 */
using System;

namespace Privitix.Aspects
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class NotNullAttribute : DataValidationAspectAttribute
    {
        public override Exception ValidateData(DataLocationType locationType, string locationName, Type type, object value)
        {
	        return (value != null) ? null : new ArgumentNullException(locationName);
        }
    }
}
