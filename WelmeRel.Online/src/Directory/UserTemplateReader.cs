/*
 * Reads user templates, for an application or for one template ID, through a DAO object that the
 * constructor creates. Every result passes through one post-processing step, so callers always get
 * a bag with a non-null item map that holds a "userImages" entry.
 */
using System.Collections.Generic;


using Privitix.DAO;

using WelmeRel.Online.Directory.DAO;

using Privitix.Functional.Linq;

namespace WelmeRel.Online.Directory
{
	public class UserTemplateReader : BOReaderBase, Privitix.IBORepresentationReader
	{
		public UserTemplateReader()
		{
			base.DaoBaseObject = new UserTemplateReaderDAO();
		}

		/// <summary>
		/// The cast holds because the constructor stores a UserTemplateReaderDAO in DaoBaseObject.
		/// Any other object there makes this getter throw.
		/// </summary>
		protected UserTemplateReaderDAO DAO
		{
			get { return (UserTemplateReaderDAO)base.DaoBaseObject; }
		}
		
		/// <summary>
		/// This is an iterator, so the DAO query runs only when the result is enumerated, and it
		/// runs again on each new enumeration.
		/// </summary>
		public IEnumerable<UserTemplateBag> GetUserTemplates(int iApplicationID)
		{
			foreach (var userTemplateBag in DAO.GetUserTemplates(iApplicationID))
			{
				yield return m_postProcessUserTemplate(userTemplateBag);
			}
		}
        
        public IEnumerable<UserTemplateBag> GetUserTemplateAccessMasks(int iApplicationID)
        {
            foreach (var userTemplateBag in DAO.GetUserTemplateAccessMasks(iApplicationID))
            {
                yield return m_postProcessUserTemplate(userTemplateBag);
            }
        }

		public UserTemplateBag GetUserTemplatesByID(int iTemplateID)
		{
			// A null from the DAO becomes an empty bag that holds only the default "userImages"
			// item, so callers cannot test for null to detect a missing ID.
			var userTemplateBag = DAO.GetUserTemplatesByID(iTemplateID);
            userTemplateBag = m_postProcessUserTemplate(userTemplateBag);
            return userTemplateBag;
		}
		
		public IEnumerable<Privitix.IBORepresentation> GetByApplication(int iApplicationID)
		{
			foreach (var ut in GetUserTemplates(iApplicationID))
			{
				yield return ut;
			}
		}
	
		private UserTemplateBag m_postProcessUserTemplate(UserTemplateBag userTemplateBag)
		{
			if (userTemplateBag == null)
                userTemplateBag = new UserTemplateBag();

			if (userTemplateBag.Items == null)
				userTemplateBag.Items = new Dictionary<string, UserTemplateItemBag>();
            			
			if (!userTemplateBag.Items.Any(i => i.Key == "userImages"))
			{
				userTemplateBag.Items.Add("userImages", new UserTemplateItemBag() { Visible = true, Required = false, DefaultValue = true });
			}

			return userTemplateBag;
		}
	
	}
}
