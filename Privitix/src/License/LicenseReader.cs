/*
 * Hands license loading to the license DAO created in the constructor. Each method forwards
 * unchanged to LicenseReaderDAOSQL. The generic overload limits results to one WelmeRelLicense
 * subclass, which is how LicenseManager loads only ServerLicense rows.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.License.DAO;

namespace Privitix.License
{
    public class LicenseReader : BOReaderBase
    {
        public LicenseReader()
        {
            this.DaoBaseObject = LicenseDAOFactory.GetDAOFactory().GetLicenseReaderDAOSQL();
        }

        protected virtual LicenseReaderDAOSQL DAO
        {
            // Casts the base class's DaoBaseObject back to the license DAO that the constructor
            // stored there.
            get { return (LicenseReaderDAOSQL)this.DaoBaseObject; }
        }

        public IEnumerable<WelmeRelLicense> LoadAll()
        {
            return this.DAO.LoadAll();
        }

        public IEnumerable<WelmeRelLicense> LoadAll(Type bo_type)
        {
            return this.DAO.LoadAll(bo_type);
        }

        public IEnumerable<T> LoadAll<T>()
            where T : WelmeRelLicense
        {
            return this.DAO.LoadAll<T>();
        }

        public WelmeRelLicense LoadById(int id)
        {
            return this.DAO.LoadById(id);
        }
    }
}
