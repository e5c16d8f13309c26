using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Privitix.Serialization;
using Privitix.Directory.Security;
using Privitix.DAO;
using NLog;

namespace Privitix.Map
{
    [Serialize]
    public class ImportMapDataResult
    {
        [Serialize] public IList<MapData> NewMapData;
        [Serialize] public IList<String> ImportErrors;

        public ImportMapDataResult() : this(new List<MapData>(), new List<String>())
        { }
        public ImportMapDataResult(IList<MapData> newMapData, IList<String> importErrors)
        {
            NewMapData = newMapData;
            this.ImportErrors = importErrors;
        }
    }

    public static class MapManager
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        
        public static MapSearch GetMaps(int iAppID, Privitix.Directory.Session session)
        {
            List<int> mapLibIdsAvailable = new List<int>();
            PrivilegeManager pm = new PrivilegeManager();

            List<Privilege> plist = new List<Privilege>(pm.GetPrivileges(iAppID, session.UserID));

            // Find returns default(Privilege) when no privilege has this name, so the ID check
            // below depends on Privilege being a value type or on the name being present.
            Privilege privMapLibCustom = plist.Find(delegate(Privilege p) { return p.Name == "_UseMapCustom"; });
            // Only a privilege with a positive ID adds libraries; otherwise the search below runs
            // with an empty ID array.
            if (privMapLibCustom.ID > 0)
            {
                IEnumerable<IBORepresentation> repReader = privMapLibCustom.GetBORepresentationReader().GetByApplication(iAppID);
                AuthorizedReader<IBORepresentation> ar = new AuthorizedReader<IBORepresentation>();
                // Only representations the session's user is authorized for under this privilege
                // name reach the ID list.
                foreach (IBORepresentation ibo in ar.Read(repReader, session, privMapLibCustom.Name))
                {
                    mapLibIdsAvailable.Add(ibo.ID);
                }
            }

            MapSearch mapMS = new MapSearch();
            mapMS.LoadByIdArr(mapLibIdsAvailable.ToArray());
            return mapMS;
        }

        /// <summary>
        /// Searches a directory for "MapData.xml" files and creates valid MapData objects from the found XMLs.
        /// </summary>
        /// <param name="strPath">Absolute path to a folder on the file system</param>
        /// <returns>An ImportMapDataResult containing the newly created mapdatas and strings with any that resulted in exceptions</returns>
        public static ImportMapDataResult RefreshMapData(string strPath)
        {
            m_nlog.Info("Refreshing MapData in Directory = {0}", strPath);
            IList<MapData> mapDatasCreated = new List<MapData>();
            IList<String> importErrors = new List<String>();

            // The lazy directory walk is copied into a list so matched entries can be removed and
            // the tree is walked only once.
            IList<string> mapDataFiles = new List<string>(m_FindMapDataXMLFiles(strPath));

            // Remove those MapDatas that are already in the DB
            MapDataSearch mds = new MapDataSearch();
            mds.LoadAllMapData();
            foreach (MapData mdExisting in mds.MapDatas)
            {
                // A virtual path such as "Maps/North/Area1" becomes "North\Area1\MapData.xml" (on
                // Windows) here, the tail a file on disk must end with.
                string xmlPath = mdExisting.VirtualPath.Replace("Maps/", String.Empty);
                xmlPath = Path.Combine(xmlPath, "MapData.xml");
                // Slashes are turned into the directory separator after Combine, so the separator
                // Combine adds and the ones in the path all match the file paths found on disk.
                xmlPath = xmlPath.Replace('/', Path.DirectorySeparatorChar);
                foreach (string findFile in mapDataFiles)
                {
                    // The match is a case-insensitive suffix test, so a folder with the same
                    // relative path under any root also counts as already imported.
                    if (findFile.ToUpper().EndsWith(xmlPath.ToUpper()))
                    {
                        // Removing during foreach is allowed only because the break leaves the
                        // loop at once; only the first matching file is removed for each existing
                        // record.
                        mapDataFiles.Remove(findFile);
                        break;
                    }
                }
            }

            // Every remaining MapData.xml file is treated as new, and a file that
            // fails is recorded in the errors while the rest still import.
            foreach (string xmlFile in mapDataFiles)
            {
                using (FileStream fs = new FileStream(xmlFile, FileMode.Open, FileAccess.Read))
                {
                    using (XmlTextReader xmlReader = new XmlTextReader(fs))
                    {
                        // With no resolver, external entities and DTDs named in the file are not
                        // fetched.
                        xmlReader.XmlResolver = null;

                        try
                        {
                            m_nlog.Info("Found new Mapdata.xml at = {0}", xmlFile);
                            MapData newMD = MapData.CreateFromXML(xmlReader);

                            m_nlog.Info("Successfully created new MapData from XML Name = {0}", newMD.Name);
                            newMD.XmlFilePath = xmlFile;
                            
                            // Each map is saved on its own, so maps imported before a later
                            // failure stay in the database.
                            newMD.Update();
                            mapDatasCreated.Add(newMD);

                        }
                        catch (Exception ex)
                        {
                            m_nlog.ErrorException("Exception creating MapData from XML", ex);
                            importErrors.Add(xmlFile + ": " + ex.Message);
                        }
                    }
                }
            }
            m_nlog.Info("Refreshing MapData done. Found = {0} New", mapDatasCreated.Count);
            return new ImportMapDataResult(mapDatasCreated, importErrors);
        }

        /// <summary>
        /// Searches a directory for missing "MapData.xml" files.
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static List<MapData> GetMissingMapData(string strPath)
        {
            m_nlog.Info("Searching Deprecated MapData in Directory = {0}", strPath);
            List<MapData> deprecated = new List<MapData>();
            IList<string> mapDataFiles = new List<string>(m_FindMapDataXMLFiles(strPath));

            MapDataSearch mds = new MapDataSearch();
            mds.LoadAllMapData();
            foreach (MapData mdExisting in mds.MapDatas)
            {
                // Directory separators are set before Combine here, giving the same
                // "North\Area1\MapData.xml" form as in RefreshMapData.
                string xmlPath = mdExisting.VirtualPath.Replace("Maps/", String.Empty);
                xmlPath = xmlPath.Replace('/', Path.DirectorySeparatorChar);
                xmlPath = Path.Combine(xmlPath, "MapData.xml");
                bool found = false;
                foreach (string findFile in mapDataFiles)
                {
                    if (findFile.ToUpper().EndsWith(xmlPath.ToUpper()))
                    {
                        found = true;
                        break;
                    }
                }
                // A record is reported when no .xml file under the root ends with its path; it is
                // returned but not deleted.
                if (!found)
                {
                    m_nlog.Info("Found Deprecated MapData at = {0} ID = {1}", xmlPath, mdExisting.ID);
                    deprecated.Add(mdExisting);
                }
            }
            m_nlog.Info("Searching Deprecated MapData done. Found = {0}", deprecated.Count);
            return deprecated;
        }

        private static IEnumerable<String> m_FindMapDataXMLFiles(string dir)
        {
            return FindFiles(dir, "MapData.xml");
        }

        /// <summary>
        /// Walks the tree depth-first with an explicit stack instead of recursion, yielding file
        /// paths lazily; an unreadable folder throws during enumeration.
        /// </summary>
        private static IEnumerable<String> FindFiles(string dir, string match)
        {
            Stack<DirectoryInfo> dirs = new Stack<DirectoryInfo>();
            dirs.Push(new DirectoryInfo(dir));

            while (dirs.Count > 0)
            {
                DirectoryInfo currentDir = dirs.Pop();
                foreach (FileInfo fileInfo in currentDir.GetFiles(match))
                {
                    yield return fileInfo.FullName;
                }

                foreach (DirectoryInfo newDir in currentDir.GetDirectories())
                {
                    dirs.Push(newDir);
                }
            }
        }

        private static IEnumerable<String> FindFiles(string dir)
        {
            return FindFiles(dir, "*");
        }
    }
}
