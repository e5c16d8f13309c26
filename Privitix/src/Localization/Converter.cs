/*
 * Base for numeric converters: keeps the type name passed to the constructor and leaves
 * conversion, parameter setup and inversion to subclasses.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Localization
{
	using Privitix.Serialization;

	[Serialize]
	public abstract class Converter : IConverter
	{
		String m_strType;

		public abstract void Initialize(Dictionary<String, String> parameters);

		public abstract Double Convert(Double dblValue);

		public abstract IConverter GetInverse();

		public Converter(String strType)
		{
			m_strType = strType;
		}

		[Serialize]
		public String TypeName
		{
			get { return m_strType; }
		}
	}
}
