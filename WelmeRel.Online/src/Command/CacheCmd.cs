/*
 * Runs a Clear or Remove on a cache class chosen at run time. Incoming FRVAL sentences fill in the
 * assembly name, type name, key and action. Commit later loads that assembly, creates the type and
 * calls the chosen ICache method. Every sentence must be processed before Commit, because Commit
 * reads only the stored fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Privitix.Nmea;
using NLog;
using Privitix.Reflection;
using Privitix.Nmea.Command;

namespace WelmeRel.Online.Command
{
    [Loadable(Installable = true, Description = "Executes ICache methods on remote objects")]
    public class CacheCmd : SystemCmd
    {
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by DoProcessSentence and read by Commit. A repeated name overwrites the earlier
        /// value; a name never sent stays null, or for the action the enum's zero value.
        /// </summary>
        string m_strTypeName;
        string m_strAssemblyName;
        ICacheAction m_action;
        string m_strKey;

        #region CmdBase Overrides
        override public void Begin()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);
                if (frval.Name != null)
                {
                    // Names are compared in lower case, so 'TypeName' and 'typename' fill the same
                    // field. Unknown names are ignored.
                    switch (frval.Name.ToLower())
                    {
                        case "assemblyname":
                            m_strAssemblyName = frval.Value;
                            break;
                        case "typename":
                            m_strTypeName = frval.Value;
                            break;
                        case "keyname":
                            m_strKey = frval.Value;
                            break;
                        case "action":
                            int val;
                            if (!int.TryParse(frval.Value, out val))
                            {
                                m_nlog.Error("Failed to parse action '{0}'", frval.Value);
                            }
                            // A failed parse is only logged; val is then 0, so the action becomes
                            // the enum value 0.
                            m_action = (ICacheAction)val;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        override public void Rollback()
        {
        }

        override public void Commit()
        {
            try
            {
                AssemblyName aname = new AssemblyName(m_strAssemblyName);
                Assembly assLoaded = Assembly.Load(aname);
                Type cacheType = assLoaded.GetType(m_strTypeName);
                // GetType returns null for an unknown name, and the IsAssignableFrom check rejects
                // types that do not implement ICache; both cases end in the catch below.
                if (cacheType == null || !typeof(ICache).IsAssignableFrom(cacheType))
                    throw new InvalidOperationException(string.Format(
                        "Type '{0}' does not implement ICache", m_strTypeName));
                // Needs a public parameterless constructor; a new cache object is created on every
                // Commit.
                ICache icache = (ICache)Activator.CreateInstance(cacheType);
                switch (m_action)
                {
                    case ICacheAction.Clear:
                        icache.Clear();
                        break;
                    case ICacheAction.Remove:
                        icache.Remove(m_strKey);
                        break;
                }
                base.Commit();
                m_nlog.Info("Clear ICache = {0}, ICacheAction = {1}, Params = {2}", icache, m_action, m_strKey);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, and base.Commit is skipped for them.
                m_nlog.ErrorException(string.Format(
                    "Error executing Action: {0} to ICache = {1}", m_action, m_strTypeName), ex);
            }
        }

		public override string Name
		{
			get
			{
				return "_ICache";
			}
		}

		public override string Namespace
		{
			get
			{
				return "WelmeRel";
			}
		}
        #endregion
    }
}
