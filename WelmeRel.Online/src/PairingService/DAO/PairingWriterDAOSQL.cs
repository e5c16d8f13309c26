/*
 * Loads the device rows matching a phone number or a registration key, decides whether the matched
 * row may take an IMEI, and writes that IMEI into the loaded row. The write stays in memory until
 * the caller runs Update. Each check and the write act only when exactly one row was loaded.
 */
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Online.PairingService.DAO
{
    public class PairingWriterDAOSQL : DAOBase
    {
        protected static readonly string DEVICE_TABLE = "device";

        private readonly string registrationKey;

        public PairingWriterDAOSQL(string phoneNumber, string registrationKey)
            : base(DEVICE_TABLE)
        {
            this.registrationKey = registrationKey;
            // Both values pass through EscapeString before being joined into the query text. A
            // phone number and a key that match two different rows give two rows, and every method
            // below then answers false.
            Fill("select * from " + DEVICE_TABLE + " where phone_number = '" + EscapeString(phoneNumber) + "' OR imei = '" + EscapeString(registrationKey) + "'");
        }

        public bool CanPhoneNumberBePaired()
        {
            DataRowCollection rows = DataSet.Tables[DEVICE_TABLE].Rows;
            if (rows.Count != 1)
            {
                return false;
            }
            else
            {
                return (string.IsNullOrEmpty(GetString("IMEI", rows[0])));
            }
        }

        public bool CanTemporaryIMEIBePaired()
        {
            DataRowCollection rows = DataSet.Tables[DEVICE_TABLE].Rows;
            if (rows.Count != 1)
            {
                return false;
            }
            else
            {
                string imei = GetString("IMEI", rows[0]);
                // True only when the stored IMEI is not empty and equals the registration key the
                // row was looked up with.
                return (!string.IsNullOrEmpty(imei) && imei == registrationKey);
            }
        }

        public bool PairWithIMEI(string imei)
        {
            DataRowCollection rows = DataSet.Tables[DEVICE_TABLE].Rows;
            if (rows.Count != 1)
            {
                return false;
            }
            else
            {
                SetString(rows[0], "IMEI", imei);
                return true;
            }
        }
    }
}
