/*
 * Turns CSV text into user update records: the header row names the columns, and each later row
 * becomes one UserUpdateBag whose properties are filled from the cells under known column names.
 * Rows that end up without a username are left out of the result.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Privitix.Parsers;
using System.IO;
using System.Globalization;
using WelmeRel.Online.Batch.Bags;
using Privitix.Functional.Linq;

namespace WelmeRel.Online.Services.Directory
{
    public class CsvUserUpdateParser : CsvParser<UserUpdateBag>
    {
        public CsvUserUpdateParser(Stream stream)
            : base(stream)
        { }

        /// <summary>
        /// Reads all rows through GetData. An empty table or an empty header row gives an empty
        /// list rather than an error.
        /// </summary>
        public override List<UserUpdateBag> Parse()
        {
            List<UserUpdateBag> lstAccounts = new List<UserUpdateBag>();

            string[][] data = GetData();
            if (data.Length == 0)
                return lstAccounts;

            if (data[0].Length == 0)
                return lstAccounts;

            // Lower-casing the header makes column matching case-insensitive, so "UserName" and
            // "USERNAME" both map to Username; the cell values keep their case.
            List<string> columns = data[0].ToList().ConvertAll(p => p.ToLowerInvariant());

            for (int i = 1; i < data.Length; i++)
            {
                string[] e = data[i];
                UserUpdateBag uab = new UserUpdateBag();

                // A row with no cells is skipped outright.
                if (e.Length == 0)
                    continue;

                // A column whose name matches none of the branches is ignored, so extra columns in
                // the file have no effect.
                for (int j = 0; j < columns.Count; j++)
                {
                    string columnName = columns[j];
                    if (columnName == "username")
                        uab.Username = e[j];

                    else if (columnName == "password")
                        uab.Password = e[j];

                    else if (columnName == "name")
                        uab.Name = e[j];

                    else if (columnName == "userphonenumber")
                        uab.PhoneNumber = e[j];

                    else if (columnName == "surname")
                        uab.Surname = e[j];

                    else if (columnName == "email")
                        uab.Email = e[j];

                    else if (columnName == "description")
                        uab.Description = e[j];

                    else if (columnName == "driver.id")
                        uab.DriverID = e[j];

                    else if (columnName == "fuelconsumption")
                    {
                        // Parsed with the invariant culture so "7.5" reads as seven and a half on
                        // any server locale. A cell such as "abc" stops the whole parse with a
                        // UserImportException that carries the bad text and the original error.
                        try { uab.ExpectedFuelConsumption = Convert.ToDouble(e[j], CultureInfo.InvariantCulture); }
                        catch (Exception ex) { throw new UserImportException(String.Format("Cannot Convert fuel consumption {0}", e[j]), ex); }
                    }                            
                } 

                // Only rows with a non-empty username are kept, which also drops every row when
                // the file has no username column.
                if(!string.IsNullOrEmpty(uab.Username))
                    lstAccounts.Add(uab);
                                
            }


            return lstAccounts;
        }      
    }
}
