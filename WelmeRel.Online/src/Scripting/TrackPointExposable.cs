/*
 * Script view of a track point. It offers position and velocity wrappers that are created on first
 * access and cached, the validity flag, and the timestamp as a script Date. The global is used
 * only to build that Date.
 */
using Privitix.Geo;
using Jint.Native;

namespace WelmeRel.Online.Scripting
{
	[TopEditorObject("trackPoint")]
	[EditorDescription("Current track point data")]
    public class TrackPointExposable : Exposable
    {
        protected TrackPoint m_trackPoint = null;

        protected PositionExposable m_positionExposable = null;
        public PositionExposable position
        {
            get
            {
                if (m_positionExposable == null)
                {
                    // Created once from the track point's position. Later reads return the same
                    // wrapper.
                    m_positionExposable = new PositionExposable(m_trackPoint.Position);
                }
                return m_positionExposable;				
            }
        }

        protected VelocityExposable m_velocityExposable = null;
        public VelocityExposable velocity
        {
            get
            {
                if (m_velocityExposable == null)
                {
                    // Created once from the track point's velocity. Later reads return the same
                    // wrapper.
                    m_velocityExposable = new VelocityExposable(m_trackPoint.Velocity);
                }
                return m_velocityExposable;
            }
        }

        private IGlobal m_global = null;
		[EditorDescription("Time stamp in UTC")]
		public JsDate utcTimestamp
		{
			// ToUniversalTime leaves a value whose Kind is Utc unchanged. It converts Local and
			// Unspecified values from local time, so the result depends on the server's time zone.
			get { return m_global.DateClass.New(m_trackPoint.UTC.ToUniversalTime());  }
		}
        
        [EditorDescription("True if track point is valid.")]
        public bool valid
        {
            get
            {
                // Read live from the track point on every access.
                return m_trackPoint.Valid;
            }
        }
        
        public TrackPointExposable(IGlobal global, TrackPoint tp)
        {
            m_trackPoint = tp;
            m_global = global;
        }
    }
}
