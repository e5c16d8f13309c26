using Privitix.Geo;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// Class for velocity
	/// </summary>
	public class VelocityExposable : Exposable
	{
		#region Private data
		/// <summary>Velocity</summary>
		private Velocity m_velocity = null;
		#endregion

		#region Constructors
		/// <summary>
		/// Value constructor
		/// </summary>	
		public VelocityExposable(Velocity velocity)
		{
			m_velocity = velocity;
		}
		#endregion	
		#region Exposables
		/// <summary>Ground speed as reported in the message</summary>
		[EditorDescription("Speed over ground in meters per second. 3D velocity projected to ground speed.")]
		public double groundSpeed
		{
			// A null velocity reads as 0 speed and 0 heading rather than throwing.
			get { return null == m_velocity ? 0 : m_velocity.GroundSpeed; }
		}
		/// <summary>Heading as reported in the message</summary>
		[EditorDescription("Heading over ground. 3D velocity projected to heading over ground.")]
		public double heading
		{
			get { return null == m_velocity ? 0 : m_velocity.Heading; }
		}
		#endregion
	}
}
