/*
 * Accepts a request when its referrer is on the same host and under the application path.
 * Otherwise it accepts the request only if the referrer fuzzily matches a site listed for the
 * group. A request with no referrer, or any exception, gives false.
 */
namespace Privitix.Web.Services.Security
{
	using System;
	using System.Web;
	using Privitix.Directory;
	using NLog;

	public class GroupReferrerValidator : Validator
	{
		private Group m_grpGroup = null;
		private bool m_bReferrerRequired = false;
		protected static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public GroupReferrerValidator(string strGroupName, string iAppId) : this(strGroupName, iAppId, false)
		{
		}

		/// <summary>
		/// The group and app arguments are not values. They are the keys under which Validate finds
		/// the group name and application id in requestParameters.
		/// </summary>
		public GroupReferrerValidator(string strGroupName, string iAppId, bool bReferrerRequired)
		{
			m_bReferrerRequired = bReferrerRequired;
			ValidatingParams.Add("groupName", strGroupName);
			ValidatingParams.Add("appId", iAppId);
		}

		protected Group Group
		{
			get 
			{
				return m_grpGroup;
			}
			set 
			{
				m_grpGroup = value;
			}
		}

		public override bool Validate(HttpRequest httpReq, System.Collections.IDictionary requestParameters)
		{
			bool bValidated = false;
			try
			{
				// With no referrer, bValidated stays false.
				if(httpReq.UrlReferrer != null)
				{
					string urlHost    = httpReq.UrlReferrer.Host;
					string requestHost = httpReq.Url.Host;
			
					// With ApplicationPath "/", every local path contains it, so any referrer from
					// the same host passes.
					if(urlHost.Equals(requestHost) && httpReq.UrlReferrer.LocalPath.Contains(httpReq.ApplicationPath))
					{
						m_nlog.Info("Referrer and Request URL from same server Referrer = {0} Requester = {1}", urlHost, requestHost);
						bValidated = true;
					}
					else
					{
						string strGroupName = (string)requestParameters[ValidatingParams["groupName"]];
						// A missing or non-numeric application id makes int.Parse throw, and the
						// catch below turns that into false.
						int    iAppId = int.Parse((string)requestParameters[ValidatingParams["appId"]]);
						bValidated	= m_Validate(httpReq.UrlReferrer.ToString(), iAppId, strGroupName);
					}
				}
			}
			catch(Exception e)
			{
				m_nlog.ErrorException(e.GetType().FullName, e);
				m_nlog.Error("Error validating request. Message: {0}", e.Message);
				bValidated = false;
			}
		
			return bValidated;
		}

		private bool m_Validate(string strUrlRefferer, int iAppId, string strGroupName)
		{
			bool bValidated = false; 

			try
			{
				GroupReferrers grpRefs = new GroupReferrers();
				// A group preset by a subclass is reused by its ID. Otherwise the group and its
				// referrers are loaded by name and application.
				if(m_grpGroup == null)	
				{
					m_grpGroup = new Group();
					m_grpGroup.LoadByNameAndApplication(strGroupName, iAppId);

					grpRefs.LoadByGroupNameAndApplication(strGroupName, iAppId);
				}
				else
				{
					grpRefs.LoadByGroupId(m_grpGroup.ID);
				}

				// A group with no listed referrers is allowed only when a referrer is not
				// required.
				if(grpRefs.Count > 0)
				{
					m_nlog.Info("Found referrer sites Count = {0} For Group = {1}", grpRefs.Count, m_grpGroup);
					bValidated = grpRefs.ContainsFuzzyUri(new Uri(strUrlRefferer));
					m_nlog.Info("Group = {0} Contains Referrer = {1} Allow Request = {2}", m_grpGroup, bValidated, bValidated);
				}
				else if(!m_bReferrerRequired)
				{
					m_nlog.Info("Found no referrer sites to group = {0} Allow Request", m_grpGroup);
					bValidated = true;
				}
			}
			catch(Exception e)
			{
				m_nlog.ErrorException(e.GetType().FullName, e);
				m_nlog.Error("Error validating request. Message: {0}", e.Message);
				bValidated = false;
			}

			return bValidated;
		}
	}
}
