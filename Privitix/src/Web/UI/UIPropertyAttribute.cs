/*
 * Attribute placed on properties to describe how each is edited in the UI. It holds the kind of
 * control, a fixed list of values or the name of a method that supplies them, a default value and
 * a label. It only stores these settings, which are set through named arguments where the
 * attribute is applied.
 */
namespace Privitix.Web.UI
{
	using System;


	[AttributeUsage( AttributeTargets.Property )]
	public class UIPropertyAttribute : Attribute
	{
		public enum ControlKind
		{
			DropDownList,
			TextBox,
		}

		ControlKind m_Kind;
		string[] m_Values;
		string m_strDefaultValue;
		string m_strLabel;
		string m_strValueMethodName;

		public ControlKind Kind
		{
			get
			{
				return m_Kind;
			}
			set
			{
				m_Kind = value;
			}
		}

		public string[] Values
		{
			get
			{
				return m_Values;
			}
			set
			{
				m_Values = value;
			}
		}

		public string ValueMethodName
		{
			get
			{
				return m_strValueMethodName;
			}
			set
			{
				m_strValueMethodName = value;
			}
		}


		public string DefaultValue
		{
			get
			{
				return m_strDefaultValue;
			}
			set
			{
				m_strDefaultValue = value;
			}
		}

		public string Label
		{
			get
			{
				return m_strLabel;
			}
			set
			{
				m_strLabel = value;
			}
		}

	}
}
