/*
 * Requires an integer value: the client rule is "digits" with the value true, and the server check
 * reports an error when the value's invariant text does not parse as a long.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Validation.Client
{
    [Obsolete("Client side validation now found under Privitix.Validation.Framework")]
    public class DigitsAttribute : ClientValidationAttribute
    {
        public DigitsAttribute() : base("Please enter a valid integer.")
        {
        }

        public override string ClientKey
        {
            get
            {
                return "digits";
            }
        }

        public override object ClientValue
        {
            get
            {
                return true;
            }
        }

        public override IEnumerable<ValidationError> DoCheck(string strKey, object oValue, IValidatable validatable)
        {
            long iValue;
            // A null property becomes an empty string and fails this parse, so an unset value is
            // also reported.
            if (!GetDigitValue(oValue, out iValue))
            {
                yield return new ValidationError(Key, strKey);
            }
        }
    }
}
