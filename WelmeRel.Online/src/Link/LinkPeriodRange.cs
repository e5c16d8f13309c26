/*
 * Collects link periods and answers which items a user was linked to at a given moment within a
 * namespace; Extend merges another collection without adding periods already present.
 */
using System;
using System.Collections.Generic;
using Privitix.Link;

namespace WelmeRel.Online.Link
{
    public class LinkPeriodRange : List<LinkPeriod>
    {
        public LinkPeriodRange()
		{}

        public LinkPeriodRange(List<LinkPeriod> list) : base(list)
        {}

        public IEnumerable<ILinkable> GetLinks(GateUser user, DateTime dtTimestamp, LinkNamespace ns)
        {
            List<LinkPeriod> periods = FindAll((x) =>
            {
                // Start is inclusive and End exclusive: a period from 10:00 to 11:00 matches 10:00
                // and 10:30 but not 11:00.
                return (x.Namespace == ns &&
                    x.User.ID == user.ID &&
                    x.Start <= dtTimestamp && x.End > dtTimestamp);
            });

            foreach (LinkPeriod lp in periods)
                yield return lp.Link;
        }

        public void Extend(LinkPeriodRange ext)
        {
            foreach (LinkPeriod per in ext)
            {
                if (FindIndex(x => x == per) == -1)
                {
                    Add(per);
                }
            }
        }
    }
}
