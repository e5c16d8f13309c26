namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// A position of a stored report data row: where it starts ("Start") or stops ("Stop").
	/// </summary>
	public class ReportDataStoreBag
	{
		public long ReportDataStoreID { get; set; }

		/// <summary>
		/// "Start" or "Stop".
		/// </summary>
		public string Column { get; set; }

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public double Altitude { get; set; }
	}
}
