namespace Privitix.Nmea
{
	/// <summary>
	/// Summary description for FRSCHType.
	/// </summary>
	public enum FRSCHType{Unknown = -1, ColumnNames, ColumnTypes};
}
