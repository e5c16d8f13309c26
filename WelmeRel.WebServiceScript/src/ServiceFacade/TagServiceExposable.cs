/*
 * Exposes tag operations to scripts as the tags object. Reads go to a private TagScriptFacade with
 * this instance's application ID and come back wrapped as TagExposable. updateUsers first converts
 * the two script arrays of user IDs into integer lists, then lets the facade rewrite the tag's
 * members.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.Scripting.WebServiceScript;
using Jint;
using Jint.Native;
using WelmeRel.WebServiceScript.ServiceFacade;
using Privitix.Collections;
using Jint.Expressions;

namespace WelmeRel.WebServiceScript.ServiceFacade
{
    [TopEditorObject("tags")]
    [EditorDescription("tags api")]
    public class TagServiceExposable : WebServiceScriptExposable
    {
        #region attributes
        private readonly TagScriptFacade m_facade = new TagScriptFacade();
        #endregion

        #region ctor

        public TagServiceExposable(int iApplicationID, IGlobal global) :
            base(iApplicationID, global)
        {
            
        }
        #endregion

        #region methods
        [EditorDescription("Returns an array of all tags in the specified application.", "Returns an array of all tags in the specified application.\r\n",
            new Type[] { typeof(TagExposable) })]
        public JsArray getTags()
        {
            IEnumerable<Privitix.Directory.UserTag> tags = m_facade.GetTags(ApplicationID);
            IEnumerable<TagExposable> tagExposables = tags.ConvertAll(tag => new TagExposable(tag, Global));
            return this.CreateJsArray(tagExposables, Global);
        }

        [EditorDescription("Gets a tag by name.", "Gets a tag by name.\r\n",
            new Type[] { typeof(TagExposable) })]
        public TagExposable getTagByName(string strName)
        {
            // When the facade returns null, the script gets null too.
            Privitix.Directory.UserTag t = m_facade.GetTagByName(ApplicationID, strName);
            if (t != null)
                return new TagExposable(t, Global);
            else
                return null;
        }

        [EditorDescription("Adds/Removes users to/from the specified tag.", "Adds/Removes users to/from the specified tag.\r\n\r\n<b>tagId</b>: ID of tag to update" +
            "\r\n<b>addIds</b>: array of user IDs to add" + "\r\n<b>remIds</b>: array of user IDs to remove." +
            "\r\n\r\nReturns the updated tag.",
            new Type[] { typeof(TagExposable) })]
        public TagExposable updateUsers(int tagId, JsArray addIds, JsArray remIds)
        {
            // A missing array becomes an empty list, so calling with only addIds removes nobody; a
            // non-numeric element throws before any change is made.
            List<int> addList = GetIntItems(addIds);
            List<int> remList = GetIntItems(remIds);

            // A missing tag makes the facade return null, in which case null is returned.
            var t = m_facade.UpdateUsers(ApplicationID, tagId, addList, remList);
            // A tagId of 0 or less makes the facade throw ArgumentException rather than return
            // null.
            if (t != null)
                return new TagExposable(t, Global);
            else
                return null;
        }

        /// <summary>
        /// Accepts script numbers, converted with ToInteger, and CLR-wrapped int values; any other
        /// element, such as a string "5", throws InvalidOperationException, and a null array gives
        /// an empty list.
        /// </summary>
        protected List<int> GetIntItems(JsArray arr)
        {
            List<int> retVal = new List<int>();

            if (arr!=null)
            {
                foreach (JsInstance inst in arr.GetValues())
                {
                    if (inst is JsNumber)
                        retVal.Add(inst.ToInteger());
                    else if (inst is JsObject && inst.IsClr && inst.Value is int)
                        retVal.Add((int)inst.Value);
                    else
                        throw new InvalidOperationException("Number expected in JsArray");
                }
            }

            return retVal;
        }
        #endregion
        
        #region events
        #endregion
    }
}
