namespace WelmeRel.Online
{
	/// <summary>
	/// A set of predefined html colors in hexadecimal format.
	/// </summary>
	public class HexaColorCodes
	{
		/// <summary> Black  </summary>
		public const string Black = "000000";
        /// <summary> White  </summary>
		public const string White = "FFFFFF";
        /// <summary> Red  </summary>
		public const string Red = "FF0000";
        /// <summary> Green  </summary>
		public const string Green = "00FF00";
        /// <summary> Blue  </summary>
		public const string Blue = "0000FF";
        /// <summary> Yellow  </summary>
		public const string Yellow = "FFFF00";
        /// <summary> Cyan  </summary>
		public const string Cyan = "00FFFF";
        /// <summary> Magenta  </summary>
		public const string Magenta = "FF00FF";
	}

   
}
