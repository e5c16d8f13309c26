using System.Collections.Generic;
using WelmeRel.Archiving.Import.DAO;

namespace WelmeRel.Archiving.Import
{
    public class ImportRuleReader
    {
        /// <summary>
        /// Every import rule with its application tags, by ID.
        /// </summary>
        public IEnumerable<ImportRule> GetAll()
        {
            return new ImportRuleReaderDAO().GetAll();
        }
    }
}
