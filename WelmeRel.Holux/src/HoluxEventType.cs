/*
 * Event codes that a tracker report can carry. HoluxParser.ParseHoluxEventType maps text tags onto
 * these values and returns Unknown (0) for an unrecognised tag.
 */
namespace WelmeRel.Holux
{
	/// <summary>
	/// Event types reported by the trackers.
	/// </summary>
	public enum HoluxEventType
	{
		Unknown = 0,
		LowBattery = 1,
		PowerOn = 2,
		PowerOff = 3,
		SystemOff = 4,
		SOS = 5,
		ContinuousTracking = 6,
		GeofenceExit = 7,
		GeofenceArrival = 8,
		ParkExit = 9,
		ParkArrival = 10,
		PositionRequest = 11,
		TrackMode = 12,
		MotionSensorWakeUp = 13,
		SystemReset = 14,
		HotaStart = 15,
		HotaSuccess = 16,
		HotaFailDownload = 17,
		HotaFailChecksum = 18,
	}
}
