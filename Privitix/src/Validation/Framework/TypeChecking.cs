/*
 * Tells whether a type counts as simple: null gives false, and any value or primitive type,
 * String, Decimal, DateTime, DateTimeOffset, TimeSpan or Guid gives true.
 */
using System;
using Privitix.Functional.Linq;

namespace Privitix.Validation.Framework
{
    public static class TypeChecking
    {

        public static Boolean IsSimpleType(Type type)
        {
            if (type == null)
            {
                return false;
            }
            // String is listed because it is a reference type. typeof(int) and Nullable<int>
            // already pass through IsValueType.
            if ((type.IsValueType || type.IsPrimitive || 
                new Type[] { 
                    typeof(String), 
                    typeof(Decimal), 
                    typeof(DateTime), 
                    typeof(DateTimeOffset), 
                    typeof(TimeSpan), 
                    typeof(Guid)
                }.Contains(type)) 
                || Convert.GetTypeCode(type) != TypeCode.Object
            ) 
            {
                return true;
            }
            return false;
        }
    }
}
