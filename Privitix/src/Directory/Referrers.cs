using System;
using System.IO;

using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory {
  abstract public class Referrers : BOList
  {
 		#region Public

    public override void Update()
    {
      m_DAO.Update();
    }
			/// <summary>
			/// Add a valid referrer to the list of allowable referrer sites
			/// </summary> 
			virtual
			public void AddAllowedRefererSite(Uri uriAllowedReferrerSite)
			{
        // Only the listed page and script extensions count as files; other extensions are accepted
        // as directories.
        if (m_checkIsFile(uriAllowedReferrerSite))
          throw new ReferrerException(string.Format("Url: {0} Is a file, must be a directory.", uriAllowedReferrerSite),
            ReferrerException.PredefinedLangKeys.EX_REFERREREXCEPTION_ISFILE);
        m_DAO.AddAllowedRefererSite(uriAllowedReferrerSite);

			}

			/// <summary>
			/// Remove valid referrer from the list of allowable referrer sites
			/// </summary> 
			virtual
			public void RemoveAllowedReferrerSite(Uri uriAllowedReferrerSite)
			{
        m_DAO.RemoveAllowedReferrerSite(uriAllowedReferrerSite);
			}

    private static bool m_checkIsFile(Uri uriToCheck)
    {
      bool bIsFile = false;

      if (uriToCheck.Segments.Length != 0)
      {
        string strLastSegment = uriToCheck.Segments[uriToCheck.Segments.Length - 1];

        if (strLastSegment.Contains("."))
        {
          // The suffix starts at the first dot, so "a.min.js" yields ".min.js" and matches no
          // case.
          int iLast = strLastSegment.IndexOf(".");
          string strPostFix = strLastSegment.Substring(iLast, strLastSegment.Length - iLast);
          switch (strPostFix.ToLower())
          {
            case ".html":
            case ".htm":
            case ".xhtml":
            case ".php":
            case ".jsp":
            case ".js":
            case ".aspx":
            case ".asp":
              bIsFile = true;
              break;
            default:
              // Only the most common types of files are checked.
              bIsFile = false;
              break;
          }
        }
      }

      return bIsFile;
    }

    /// <summary>
    /// Check if the uri is using the specified pattern string.
    /// </summary>
    virtual public bool ContainsFuzzyUri(Uri uriReferrer)
    {
      // A match is any non-null row returned by the DAO.
      return (m_DAO.FindFuzzyUriRow(uriReferrer) == null) ? false : true;
    }
 		#endregion
    protected override Type GetItemType()
    {
      return typeof(Uri);
    }

    override public object this[int index]
    {
      get { return m_DAO[index]; }
    }

    private ReferrersDAOSQL m_DAO
    {
      get { return (ReferrersDAOSQL)DaoBaseObject; }
    }
  }
}
