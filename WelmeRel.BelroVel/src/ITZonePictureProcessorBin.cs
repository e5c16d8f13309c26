using Privitix.Nmea;
using WelmeRel.BelroVel;

namespace WelmeRel_Shared
{
	/// <summary>
	/// Stores the picture packets of the binary TZ protocol (BelroVel4ReportPicture). Implemented by
	/// WelmeRel.BelroVel.Camera.BelroVelPictureProcessorBin, which BelroVelProtocol loads by name.
	/// </summary>
	public interface ITZonePictureProcessorBin : IPoolParser
	{
		void PictureFromDevice(BelroVel4ReportPicture pictureReport);
	}
}
