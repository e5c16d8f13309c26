

/*
 * Holds one field setting of a user template: its own ID, the owning template's ID, the field ID,
 * visibility, required flag and default value, each stored in a private field and set without
 * checks.
 */
namespace WelmeRel.Online.Directory
{
	public class UserTemplateItem
	{
		
		
		
		private int m_iID;
		
		
		private int m_iUserTemplateID;
		
		
		private string m_strFieldID;
		
		
		private bool m_bVisible;
		
		
		private bool m_bRequired;
		
		
		private object m_oDefaultValue;


		public UserTemplateItem()
				{
				}


		public int ID
				{
					get
					{
						return m_iID;
					}
					
					set
					{
						m_iID = value;
					}
				}


		public int UserTemplateID
				{
					get
					{
						return m_iUserTemplateID;
					}
					
					set
					{
						m_iUserTemplateID = value;
					}
				}


		public string FieldID
				{
					get
					{
						return m_strFieldID;
					}
					
					set
					{
						m_strFieldID = value;
					}
				}


		public bool Visible
				{
					get
					{
						return m_bVisible;
					}
					
					set
					{
						m_bVisible = value;
					}
				}


		public bool Required
				{
					get
					{
						return m_bRequired;
					}
					
					set
					{
						m_bRequired = value;
					}
				}


		public object DefaultValue
				{
					get
					{
						return m_oDefaultValue;
					}
					
					set
					{
						m_oDefaultValue = value;
					}
				}

		/// <summary>
		/// Formats as FieldID=DefaultValue; for example, FieldID email with an empty default gives
		/// "email=", and a null default also prints nothing after the equals sign.
		/// </summary>
		public override string  ToString()
		{
			return string.Format("{0}={1}", this.FieldID, this.DefaultValue);
		}

    }
}
