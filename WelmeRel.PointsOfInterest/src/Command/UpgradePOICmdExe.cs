/*
 * Reads a from-version and a to-version from FRVAL sentences, then runs data migrations on stored
 * locations when committed, choosing which ones by the from-version. Sentences arrive through
 * DoProcessSentence before Commit, and Commit throws if either version is missing. For
 * from-versions up to 3.1.0.4307 it recomputes each location's Hilbert key. For from-versions up
 * to 4.0.0.4091 it rewrites or creates import references tied to a vehicle-tracker application's
 * template. Both passes page through locations from the maintenance reader in batches of 1000, and
 * the base Commit runs last.
 */
using System;
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Import;
using Privitix.Geo;
using Privitix.Geo.Index;
using WelmeRel.PointsOfInterest.DAO;
using Privitix.Directory;
using Privitix.Templating;
using Privitix.Directory.DAO;
using Privitix.DAO;

namespace WelmeRel.PointsOfInterest.Command
{
    [Loadable(Installable=true,Description="Executes POI upgrade operations")]
    public class UpgradePOICmdExe : OutgoingSystemCmd
    {   

        /// <summary>
        /// Both stay null until a matching FRVAL sentence arrives, and Commit rejects either one
        /// still being null.
        /// </summary>
        private Version m_vFrom, m_vTo;

        public override bool RequiresAck
        {
            get { return false; }
        }
        #region command impl
        public override void Begin()
        {
            
        }
        /// <summary>
        /// Only FRVAL sentences named FromVersion or ToVersion are used, and a later sentence with
        /// the same name replaces the earlier value; Version's constructor throws on malformed
        /// text.
        /// </summary>
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL val = new FRVAL(sentence);
                if (val.IsName("FromVersion")){
                    m_vFrom = new Version(val.Value);
                }
                else if (val.IsName("ToVersion"))
                {
                    m_vTo = new Version(val.Value);
                }
            }
        }
        
        
            
        public override void Commit()
        {
            if (m_vFrom == null)
                throw new ArgumentException("From Version was not provided");
            if (m_vTo == null)
                throw new ArgumentException("To Version was not provided");

            //move to hilbert
            if (m_vFrom >  new Version("0.0.0.0") && m_vFrom <= new Version("3.1.0.4307"))
            {
                HilbertIndex2D index = HilbertIndex2D.Default();

                LocationMaintenanceReaderDAO readerDAO = new LocationMaintenanceReaderDAO();

                // Paging cursor that starts at 0 and then becomes the ID of the last point of each
                // batch, which is passed to Get with a batch size of 1000.
                Int64 nextToken = 0;
                List<LocationMaintenanceReaderDAO.LocationPoint> pois = null;
                LocationCategoryWriterDAO writer = new LocationCategoryWriterDAO();
                do
                {
                    pois = new List<LocationMaintenanceReaderDAO.LocationPoint>(readerDAO.Get(nextToken, 1000));
                    foreach (LocationMaintenanceReaderDAO.LocationPoint point in pois)
                    {
                        ((DAOBase)writer).ExecuteNonQuery("UPDATE location SET hid = " + index.PositionToKey(point.Position) + " WHERE location_id = " + point.ID);
                    }
                    // An empty batch leaves the cursor as it is and ends the loop.
                    if (pois.Count > 0)
                    {
                        nextToken = pois[pois.Count - 1].ID;
                    }
                } while (pois.Count > 0);
            }


            if (m_vFrom > new Version("0.0.0.0") && m_vFrom <= new Version("4.0.0.4091"))
            {
                _fixPOIImportRefs();
            }

            // Reached only if both passes finish; an exception in either pass skips the base
            // commit.
            base.Commit();
        }

        /// <summary>
        /// Locations that already have an import ref and a CustomID of the form appID_rest are
        /// re-saved under their vehicle-tracker template with only the rest as the ID. Locations
        /// with no ref get a new GUID ref, unless their category's name starts with '_'.
        /// </summary>
        private void _fixPOIImportRefs()
        {
            WelmeRel.Import.ImportRefReader reader = new ImportRefReader();
            LocationMaintenanceReaderDAO readerDAO = new LocationMaintenanceReaderDAO();

            Int64 nextToken = 0;
            List<LocationMaintenanceReaderDAO.LocationPoint> pois = null;
            LocationCategoryWriterDAO writer = new LocationCategoryWriterDAO();
            do
            {
                pois = new List<LocationMaintenanceReaderDAO.LocationPoint>(readerDAO.Get(nextToken, 1000));
                foreach (LocationMaintenanceReaderDAO.LocationPoint point in pois)
                {
                    ImportRefBag bag = reader.GetByIDAndRefBOType(point.ID, typeof(Location).FullName);
                    if (bag.RefID > 0)
                    {
                        //for some reason some ids are only refid
                        if (bag.CustomID.Contains("_"))
                        {
                            // For "12_abc_d" the parts are "12", "abc" and "d", and parts[0] is
                            // taken as the application ID.
                            string[] parts = bag.CustomID.Split(new char[] { '_' });
                            if (parts.Length > 1)
                            {
                                int appID;
                                if (int.TryParse(parts[0], out appID))
                                {
                                    // A missing application raises ApplicationNotFoundException,
                                    // which is caught so only this location is skipped and paging
                                    // continues.
                                    try
                                    {
                                        Application app = new Application();
                                        ((BOItem)app).LoadByID(appID);
                                        if (app.BOType == "WelmeRel.VehicleTracker.VehicleTrackerApplication")
                                        {
                                            TemplateManager manager = new TemplateManager();
                                            TemplateBag temp = manager.GetTemplateByObject(app.ID, app.BOType);
                                            if (temp.ID > 0)
                                            {
                                                // Skips parts[0] and its underscore, so "12_abc_d"
                                                // keeps "abc_d".
                                                string sID = bag.CustomID.Substring(parts[0].Length + 1); //remove the appID;
                                                ImportRefWriter importWriter = new ImportRefWriter(temp.TemplateGuid.ToString());
                                                // The old ref is removed before the same RefID and
                                                // RefBOType are saved again with the shortened ID.
                                                importWriter.Remove(bag.RefID, bag.RefBOType);
                                                importWriter.Save(bag.RefID, bag.RefBOType, sID);                                                
                                            }
                                        }
                                    }
                                    catch (Privitix.Directory.DAO.ApplicationNotFoundException)
                                    {
                                        //do nothing
                                    }                                   
                                }
                            }                            
                        }
                    }
                    else
                    {
                        // Stays empty unless a vehicle-tracker template is found, in which case it
                        // holds that template's GUID for the writer.
                        string id = "";

                        LocationReader locReader = new LocationReader();
                        Location loc = locReader.GetByID(point.ID);

                        LocationCategoryWriter cReader = new LocationCategoryWriter();
                        ((BOItem)cReader).LoadByID(loc.CategoryID);
                        // Categories that fail to load (ID 0) or whose name begins with '_' get no
                        // new import ref.
                        if (cReader.ID > 0 && cReader.Name[0] != '_')
                        {
                            try
                            {
                                if (cReader.ApplicationID > 0)
                                {
                                    // If the category's application cannot be found, the catch
                                    // below also skips the save.
                                    Application app = new Application();
                                    ((BOItem)app).LoadByID(cReader.ApplicationID);
                                    if (app.BOType == "WelmeRel.VehicleTracker.VehicleTrackerApplication")
                                    {
                                        TemplateManager manager = new TemplateManager();
                                        TemplateBag temp = manager.GetTemplateByObject(app.ID, app.BOType);
                                        if (temp.ID > 0)
                                        {
                                            id = temp.TemplateGuid.ToString();
                                        }
                                    }
                                }
                                ImportRefWriter importWriter = new ImportRefWriter(id);
                                // Each location without a ref gets a fresh random GUID as its
                                // custom ID.
                                importWriter.Save(point.ID, typeof(Location).FullName, Guid.NewGuid().ToString());
                            }
                            catch (Privitix.Directory.DAO.ApplicationNotFoundException)
                            {
                                //do nothing
                            }
                        }
                    }
                }
                if (pois.Count > 0)
                {
                    nextToken = pois[pois.Count - 1].ID;
                }
            } while (pois.Count > 0);
        }

        /// <summary>
        /// Empty, so rows already updated by Commit are not undone by this method.
        /// </summary>
        public override void Rollback()
        {
        }


        #endregion

        #region ICommand implementation
        public override string Name
        {
            get { return "_UpgradePOI"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
        public override Privitix.Message.QueueExecuteMode QueueExecuteMode
        {
            get { return Privitix.Message.QueueExecuteMode.DoNotCare; }
        }
        #endregion

    }
}
