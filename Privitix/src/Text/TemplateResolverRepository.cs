/*
 * Finds, once per application domain, each non-abstract type implementing IDynamicTemplateResolver
 * in the DLLs of the application's probing directory. It creates one instance of each and groups
 * the instances by their Requires type. GetTemplateResolver triggers the scan on first use, then
 * looks up a type's list under the read lock. The scan runs under the write lock and rechecks the
 * done flag, so concurrent first callers scan only once.
 */
using System;
using System.Collections.Generic;
using NLog;
using Privitix.Threading;
using System.IO;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Threading;

namespace Privitix.Text
{
    public class TemplateResolverRepository
    {
        private static ReaderWriterLock m_rwLockType = new ReaderWriterLock();
        /// <summary>
        /// Written only during the scan; read under the read lock afterwards.
        /// </summary>
        private static Dictionary<Type, List<IDynamicTemplateResolver>> m_diResolvers = new Dictionary<Type, List<IDynamicTemplateResolver>>();
        private static bool m_bScanDone = false;

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();


        public static ReadOnlyCollection<IDynamicTemplateResolver> GetTemplateResolver(Type type)
        {
            List<IDynamicTemplateResolver> types = null;

            // Unlocked check is only a fast path; m_ScanTypes repeats it under the write lock.
            if (!m_bScanDone) { m_ScanTypes(); }

            using (TimedReaderWriterLock.ReaderLock(m_rwLockType, "TemplateResolverRepository.m_ScanTypes"))
            {
                // A type with no registered resolvers gets a fresh empty list rather than null.
                if (!m_diResolvers.TryGetValue(type, out types))
                    types = new List<IDynamicTemplateResolver>();
            }
            return types.AsReadOnly();
        }

        private static void m_ScanTypes()
        {
            using (TimedReaderWriterLock.WriterLock(m_rwLockType, "TemplateResolverRepository.m_ScanTypes"))
            {
                if (!m_bScanDone)
                {
                    // With a RelativeSearchPath set, only that path combined with the base
                    // directory is scanned, not the base directory itself.
                    if (AppDomain.CurrentDomain.RelativeSearchPath != null)
                        m_FindType(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath));
                    else
                        m_FindType(AppDomain.CurrentDomain.BaseDirectory);
                    m_bScanDone = true;
                }
            }
        }

        private static void m_FindType(string strBasePath)
        {
            Type tResolver = typeof(IDynamicTemplateResolver);
            foreach (String strPath in m_FindFiles(strBasePath, "*.dll", false))
            {
                try
                {
                    Assembly asm = Assembly.LoadFrom(strPath);
                    // Re-resolves the assembly by its simple name before enumerating its types.
                    asm = Assembly.Load(asm.GetName().Name);
                    foreach (Type t in asm.GetTypes())
                    {
                        // Interfaces count as abstract, so the interface itself is skipped; each
                        // match needs a public parameterless constructor for CreateInstance.
                        if (tResolver.IsAssignableFrom(t) && !t.IsAbstract)
                        {
                            IDynamicTemplateResolver resolver = (IDynamicTemplateResolver)Activator.CreateInstance(t);
                            // Resolvers whose Requires is null are created but not registered.
                            if (resolver.Requires != null)
                            {
                                if (!m_diResolvers.ContainsKey(resolver.Requires)) m_diResolvers[resolver.Requires] = new List<IDynamicTemplateResolver>();
                                m_diResolvers[resolver.Requires].Add(resolver);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one DLL is logged and the scan moves on; resolvers already
                    // registered from that DLL stay.
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                }
            }
        }

        static IEnumerable<string> m_FindFiles(string dir, string match, bool bRecursive)
        {
            Stack<DirectoryInfo> stack = new Stack<DirectoryInfo>();
            stack.Push(new DirectoryInfo(dir));

            // Lazily yields paths depth-first with an explicit stack; with bRecursive false only
            // the starting folder is read.
            while (stack.Count > 0)
            {
                DirectoryInfo folder = stack.Pop();
                FileInfo[] files = folder.GetFiles(match);
                foreach (FileInfo f in files)
                    yield return f.FullName;

                if (bRecursive)
                {
                    DirectoryInfo[] folders = folder.GetDirectories();
                    foreach (DirectoryInfo subFolder in folders)
                        stack.Push(subFolder);
                }
            }
        }
    }
}
