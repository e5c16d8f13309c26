namespace Privitix.Geo
{
	/// <summary>
	/// Factors to convert a distance in metres into each unit.
	/// </summary>
	public class DistanceUnits
	{
		public DistanceUnits()
		{
		}
		
		/// <summary>
		/// Represents a Foot.
		/// </summary>
		public static readonly double Foot = 3.2808399;

		/// <summary>
		/// Represents a Yard.
		/// </summary>
		public static readonly double Yard = 1.0936133;
		
		/// <summary>
		/// Represents a Mile.
		/// </summary>
		public static readonly double Mile = 0.000621371192;

	}
}
