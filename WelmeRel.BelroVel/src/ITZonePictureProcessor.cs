using Privitix.Nmea;

namespace WelmeRel_Shared
{
	/// <summary>
	/// Takes the text picture packets ("$V...#") of a TZ-AVL device off its TCP stream and stores the
	/// picture. Implemented by WelmeRel.BelroVel.Camera.BelroVelPictureProcessor, which BelroVelProtocol
	/// loads by name; Reset (of IPoolParser) drops what was buffered.
	/// </summary>
	public interface ITZonePictureProcessor : IPoolParser
	{
		/// <summary>
		/// Handles the picture packets in the data; true when the data held one.
		/// </summary>
		bool PictureFromDevice(byte[] arrData);
	}
}
