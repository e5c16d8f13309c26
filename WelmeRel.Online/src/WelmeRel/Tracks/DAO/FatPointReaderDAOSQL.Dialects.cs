using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Tracks.DAO
{
	#region MySQL impolementation

	/// <summary>
	/// Load a track represented by a FatPoint-object.
	/// </summary>
    public class FatPointReaderDAOMySQL : FatPointReaderDAOSQL { }

	#endregion MySQL impolementation

    #region MSSQL impolementation

	/// <summary>
	/// Load a track represented by a FatPoint-object.
	/// </summary>
    public class FatPointReaderDAOMSSQL : FatPointReaderDAOSQL { }

	#endregion MSSQL impolementation
}
