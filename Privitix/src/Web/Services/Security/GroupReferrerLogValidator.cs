/*
 * Runs the public-group referrer check. When the check passes and the request has a referrer
 * different from its own URL, it records that referrer against the group. Every outcome is logged,
 * and the base result is returned unchanged.
 */
namespace Privitix.Web.Services.Security
{
	using System.Web;
	using Privitix.Directory;
	using NLog;

	using Privitix.Configuration;

	public class GroupReferrerLogValidator : PublicGroupValidator
	{
		public GroupReferrerLogValidator(string strGroupName, string iAppId, bool bRequireReferrer) : base(strGroupName, iAppId, bRequireReferrer)
		{

		}

		public override bool Validate(HttpRequest httpReq, System.Collections.IDictionary requestParameters)
		{
			bool b = base.Validate (httpReq, requestParameters);
			if (httpReq.UrlReferrer != null && httpReq.Url != httpReq.UrlReferrer && b)
			{
				GroupReferrersLog grpRefLog = new GroupReferrersLog(); 
				// Group was set inside the base Validate call above, so the logging must come
				// after that call.
				grpRefLog.LogUrl(Group.ID, httpReq.UrlReferrer);

				m_nlog.Info("ReferrerURL = {0} Logged", httpReq.UrlReferrer);
			}
			else
			{
				m_nlog.Info("Not logged = {0}", httpReq.UrlReferrer);
			}
			return b;
		}

	}
}
