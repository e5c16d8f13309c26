using Privitix.Serialization;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// One choice of a parameter: the text shown and the value stored.
	/// </summary>
	[Serialize]
	public class GenericParameterValue
	{
		public GenericParameterValue()
		{
		}

		public GenericParameterValue(string strName, object value)
		{
			Name = strName;
			Value = value;
		}

		[Serialize]
		public string Name { get; set; }

		[Serialize]
		public object Value { get; set; }
	}
}
