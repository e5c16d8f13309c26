/*
 * Loads the group named in the request and stores it in Group, so the base referrer check reuses
 * it instead of loading it again. The referrer check runs only for public groups, and any other
 * group is rejected.
 */
namespace Privitix.Web.Services.Security
{
	using System.Web;
	using Privitix.Directory;
	using NLog;
	using Privitix.Configuration;

	public class PublicGroupValidator : GroupReferrerValidator
	{
		public PublicGroupValidator(string strGroupName, string iAppId, bool bRequireReferrer) : base(strGroupName, iAppId, bRequireReferrer)
		{
		}

		public override bool Validate(HttpRequest httpReq, System.Collections.IDictionary requestParameters)
		{
			bool bIsValid = false;
			string strGroupName = (string)requestParameters[ValidatingParams["groupName"]];
			// Unlike the base class, this parse is not inside a try block, so a bad or missing
			// application id throws to the caller.
			int    iAppId = int.Parse((string)requestParameters[ValidatingParams["appId"]]);
			
			m_nlog.Info("Validating group: {0}, app: {1}", strGroupName, iAppId);

			Group g = new Group();
			g.LoadByNameAndApplication(strGroupName, iAppId);

			Group = g;
				
			if(g.IsPublic)
			{	
				bIsValid = base.Validate(httpReq, requestParameters);
			}
			
			return bIsValid;
		}
	}
}
