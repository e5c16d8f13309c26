/*
 * Collects, for one tag name, the usernames to add to that tag and the usernames to remove from it
 * in a batch update.
 */
using System.Collections.Generic;

namespace WelmeRel.Online.Batch.Bags
{
    public class BatchUpdateUserTagBag
    {
        readonly string                 _strTagName;
        readonly List<string>           _lstToAdd = new List<string>();
        readonly List<string>           _lstToRemove = new List<string>();

        public BatchUpdateUserTagBag(string strTagName)
        {
            _strTagName = strTagName;
        }

        /// <summary>
        /// bAdd picks the list: true appends to UsersToAdd and false to UsersToRemove. Duplicates
        /// are kept, and the same name can end up in both lists.
        /// </summary>
        public void AddToTag(string strUsername, bool bAdd)
        {
            if (bAdd)
                _lstToAdd.Add(strUsername);
            else
                _lstToRemove.Add(strUsername);
        }

        public string TagName
        {
            get
            {
                return _strTagName;
            }
        }

        /// <summary>
        /// Both list properties return the live lists, so callers can change their contents
        /// directly.
        /// </summary>
        public List<string> UsersToAdd
        {
            get
            {
                return _lstToAdd;
            }
        }

        public List<string> UsersToRemove
        {
            get
            {
                return _lstToRemove;
            }
        }

    }
}
