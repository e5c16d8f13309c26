/*
 * Attribute for web methods that validates selected arguments. Validate runs a Validator on each
 * IValidatable argument, and on each element of an IValidatable array, and collects every error.
 * Arguments of any other type are skipped.
 */
namespace Privitix.Web.Services.Validation
{
	using System;
	using System.Web.Services.Protocols;
	using System.Collections;
	using System.Collections.Generic;
	using Privitix.Validation;
	using Privitix.Localization;
	
	[AttributeUsage(AttributeTargets.Method)]
	public class ValidateAttribute : Attribute, ICloneable
	{
		private string[] m_arrParameters = null;

		public string[] Parameters
		{
			get 
			{
				return m_arrParameters;
			}
			set 
			{
				m_arrParameters = value;
			}
		}

		public IEnumerable<ValidationError> Validate(IDictionary<string, object> parameters)
		{
			List<ValidationError> errors = new List<ValidationError>();
			foreach(KeyValuePair<string, object> kvp in parameters)
			{
				// A null or empty Parameters array checks every argument. With Parameters {
				// "order" } and arguments order and user, only order is checked.
				if (Parameters != null && Parameters.Length > 0 && Array.Exists<string>(Parameters, delegate(string strKey) { return strKey.Equals(kvp.Key); }) == false)
					continue;

				object ojValidateParam = kvp.Value;
				if(ojValidateParam is IValidatable)
				{
					IValidatable valParam = (IValidatable)ojValidateParam;
					Validator v = new Validator();
					errors.AddRange(v.Validate(valParam));
				}
				else
					if(ojValidateParam is IValidatable[])
				{
					IValidatable[] valParams = (IValidatable[])ojValidateParam;
					foreach(IValidatable val in valParams)
					{
						Validator vArr = new Validator();
						errors.AddRange(vArr.Validate(val));
					}
				}
			}

			return errors;
		}

		#region ICloneable Members

		public object Clone()
		{
			ValidateAttribute attr = new ValidateAttribute();
			// The clone refers to the same Parameters array.
			attr.Parameters				= this.Parameters;
			return attr;
		}

		#endregion
	}
}
