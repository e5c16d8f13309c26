/*
 * Decides whether a session may export a set of tracks. The session needs an application and the
 * "_Export" application privilege. The distinct owner ids of the given tracks are then passed
 * together to the application's IsInApplication check.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory.Security;
using Privitix.Directory;

namespace WelmeRel.Tracks.Security
{
    public class ExportAuthorize : AuthorizeOperation
    {
        private IEnumerable<TrackInfoBag> m_TrackInfos = null;

        public ExportAuthorize(IEnumerable<TrackInfoBag> trackInfos)
        {
            m_TrackInfos = trackInfos;
        }

        public override bool Authorize(Session session)
        {
            bool bAuthorized = false;

            if (session.Application != null)
            {
                if (session.CheckApplicationPrivilege("_Export"))
                {
                    List<int> lIDs = new System.Collections.Generic.List<int>();

                    foreach (TrackInfoBag b in m_TrackInfos)
                    {
                        // The Contains test keeps duplicates out, so five tracks of owner 7 add 7
                        // only once.
                        if (!lIDs.Contains(b.OwnerId))
                        {
                            lIDs.Add(b.OwnerId);
                        }
                    }

                    // An empty track set passes on the privilege alone, with no owner check.
                    if (lIDs.Count == 0)
                    {
                        bAuthorized = true;
                    }
                    else
                    {
                        bAuthorized = session.Application.IsInApplication(lIDs, true);
                    }
                }
            }

            return bAuthorized;
        }
    }
}
