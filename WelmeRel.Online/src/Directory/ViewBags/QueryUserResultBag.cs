/*
 * A UserDataBag copied through the base constructor, plus a serialized string-to-string match
 * dictionary that is kept as passed and is settable only here.
 */
using System.Collections.Generic;

using WelmeRel.Online.Directory.Net;

using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class QueryUserResultBag : UserDataBag
    {
        public QueryUserResultBag(UserDataBag bag, Dictionary<string, string> searchMatches)
            : base(bag)
        {
            Matches = searchMatches;
        }

        [Serialize]
        public Dictionary<string, string> Matches { get; private set; }
    }
}
