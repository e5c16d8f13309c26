/*
 * Wraps a track category record whose fields live in a DAO: each property reads or writes the DAO
 * directly, and LoadByID fills it from storage by string ID. The parameterless constructor takes
 * the DAO from the track DAO factory, and the other accepts one from the caller.
 */
using Privitix.DAO;
using WelmeRel.Tracks.DAO;
using Privitix.Serialization;

namespace WelmeRel.Tracks
{
	public class TrackCategory : BOItem
	{
		NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		private TrackCategoryDAOSQL m_DAO
		{
			get { return (TrackCategoryDAOSQL)DaoBaseObject; }
		}
		
		public TrackCategory()
		{
			this.SetDaoObject(TrackDAOFactory.GetDAOFactory().GetTrackCategoryDAO());
		}

		public TrackCategory(TrackCategoryDAOSQL trackCategoryDAO)
		{
			this.SetDaoObject(trackCategoryDAO);
		}

		virtual public void LoadByID(string strID)
		{
			m_DAO.LoadByID(strID);
		}

		virtual public string StringID
		{
			get { return m_DAO.StringID; }
			set { m_DAO.StringID = value; }
		}

		virtual public string Name
		{
			get { return m_DAO.Name; }
			set { m_DAO.Name = value; }
		}

		virtual public string Description
		{
			get { return m_DAO.Description; }
			set { m_DAO.Description = value; }
		}

		virtual public bool Virtual
		{
			get { return m_DAO.Virtual; }
			set { m_DAO.Virtual = value; }
		}

		virtual public bool Inherited
		{
			get { return m_DAO.Inherited; }
			set { m_DAO.Inherited = value; }
		}

		public override string ToString()
		{
			// Falls back to the base text when no name is set.
			return Name != null ? Name : base.ToString();
		}

	}
}
