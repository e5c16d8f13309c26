/*
 * Manages a job template row and its property definitions, which are grouped under a namespace
 * built from the application id and the template name. PropertyMetas loads the definitions once
 * from PropertyManager, and AddPropertyMeta appends to the same cached list. Update saves the row
 * and then the list, unless the template was removed.
 */
using System.Collections.Generic;

using Privitix.Geo;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Dispatch.DAO;
using Privitix.Directory;

namespace WelmeRel.Dispatch
{
	public class JobTemplate : BOItem
	{
		List<PropertyMeta> m_lstPropertyMetas;

		public JobTemplate()
		{
			SetDaoObject(new JobTemplateDAO());
		}

		public string TemplateName
		{
			get { return DAO.TemplateName; }
			set { DAO.TemplateName = value; }
		}

		public int ApplicationID
		{
			get { return DAO.ApplicationID; }
			set { DAO.ApplicationID = value; }
		}

		private string PropertyNamespace
		{
			get
			{
				// Example: template Delivery gives Delivery with ApplicationID 0 and 7_Delivery
				// with ApplicationID 7.
				return ApplicationID == 0 ? TemplateName : ApplicationID + "_" + TemplateName;
			}
		}

		public System.Collections.ObjectModel.ReadOnlyCollection<PropertyMeta> PropertyMetas
		{
			get 
			{
				if (m_lstPropertyMetas == null)
				{
					PropertyManager pm = new PropertyManager();
					m_lstPropertyMetas = pm.GetPropertyMetas(this.PropertyNamespace);
				}
				return m_lstPropertyMetas.AsReadOnly(); 
			}
		}

		protected virtual JobTemplateDAO DAO
		{
			get { return (JobTemplateDAO)DaoBaseObject; }
		}

		public void LoadByName(int iApplicationID, string strName)
		{
			DAO.LoadByName(iApplicationID, strName);
		}

		public Job NewJob(string strName, string strDescription, 
			Location startLocation, Location endLocation, 
			GateUserBag contact, GateUserBag user)
		{
			return new Job(0, strName, strDescription, TemplateName, startLocation, endLocation, contact, user);
		}

		public void AddPropertyMeta(string strName, object defaultValue)
		{
			// If PropertyMetas was never read, the list starts empty here and stored definitions
			// are not loaded into it. The namespace is taken at call time, so ApplicationID and
			// TemplateName must be set first.
			if (m_lstPropertyMetas == null)
			{
				m_lstPropertyMetas = new List<PropertyMeta>();
			}

			m_lstPropertyMetas.Add(new PropertyMeta(strName, this.PropertyNamespace, defaultValue));
		}

		public override void Update()
		{
			base.Update();

			if (base.IsRemoved == false)
			{
				PropertyManager pm = new PropertyManager();
				pm.SavePropertyMetas(m_lstPropertyMetas);
			}
		}
	}
}
