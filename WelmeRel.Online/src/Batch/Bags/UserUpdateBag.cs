/*
 * Carries a partial update for one user. Every field except Username has a companion flag that its
 * setter turns on, so a consumer can tell a field that was supplied, even as null or zero, from
 * one that was never set. Flags only ever become true, and nothing clears them once set.
 */
namespace WelmeRel.Online.Batch.Bags
{
	public class UserUpdateBag
	{
		/// <summary>
		/// Username has no flag; it is stored as given.
		/// </summary>
		private string _strUsername;
		private string _strName;
		private bool _bContainsName = false;
		private string _strPassword;
		private bool _bContainsPassword = false;
		private string _strPhoneNumber;
		private bool _bContainsPhoneNumber = false;
		private string _strSurname;
		private bool _bContainsSurname = false;
		private string _strEmail;
		private bool _bContainsEmail = false;
		private string _strDescription;
		private bool _bContainsDescription = false;
		private double _dExpectedFuelConsumption             ;
		/// <summary>
		/// With the flag false, ExpectedFuelConsumption reads as 0.0, the same as an explicit zero,
		/// so ContainsExpectedFuelConsumption is the only way to tell the two apart.
		/// </summary>
		private bool _bContainsExpectedFuelConsumption       ;
		private string _strDriverId                          ;
		private bool _bContainsDriverId                      ;

		public string Username
		{
			get { return _strUsername; }
			set { _strUsername = value; }
		}

		public string Name
		{
			get { return _strName; }
			set
			{
				// Setting Name to null, for example, leaves Name null but makes ContainsName true.
				_bContainsName = true;
				_strName = value;
			}
		}

		public bool ContainsName
		{
			get { return _bContainsName; }
		}

		public string Password
		{
			get { return _strPassword; }
			set
			{
				_bContainsPassword = true;
				_strPassword = value;
			}
		}

		public bool ContainsPassword
		{
			get { return _bContainsPassword; }
		}

		public string PhoneNumber
		{
			get { return _strPhoneNumber; }
			set
			{
				_bContainsPhoneNumber = true;
				_strPhoneNumber = value;
			}
		}

		public bool ContainsPhoneNumber
		{
			get { return _bContainsPhoneNumber; }
		}

		public string Surname
		{
			get { return _strSurname; }
			set
			{
				_bContainsSurname = true;
				_strSurname = value;
			}
		}

		public bool ContainsSurname
		{
			get { return _bContainsSurname; }
		}

		public string Email
		{
			get { return _strEmail; }
			set
			{
				_bContainsEmail = true;
				_strEmail = value;
			}
		}

		public bool ContainsEmail
		{
			get { return _bContainsEmail; }
		}

		public string Description
		{
			get { return _strDescription; }
			set
			{
				_bContainsDescription = true;
				_strDescription = value;
			}
		}

		public bool ContainsDescription
		{
			get { return _bContainsDescription; }
		}

    public double ExpectedFuelConsumption
    {
      get { return _dExpectedFuelConsumption; }
      set
      {
        _bContainsExpectedFuelConsumption = true;
        _dExpectedFuelConsumption = value;
      }
    }

    public bool ContainsExpectedFuelConsumption
    {
      get { return _bContainsExpectedFuelConsumption; }
    }

    public string DriverID
    {
      get { return _strDriverId; }
      set
      {
        _bContainsDriverId = true;
        _strDriverId = value;
      }
    }

    public bool ContainsDriverId
    {
      get { return _bContainsDriverId; }
    }

	}
}
