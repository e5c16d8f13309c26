/*
 * Base for data-level aspects that check a value; ValidateData returns an exception for a failing
 * value and null for a passing one.
 */
using System;

namespace Privitix.Aspects
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public abstract class DataValidationAspectAttribute : DataLevelAspectAttribute
    {
		public abstract Exception ValidateData(DataLocationType locationType, string locationName, Type type, object value);
        protected DataValidationAspectAttribute()
        {
        }
    }
}
