using System;
using System.Collections;

namespace Privitix.Nmea.Command
{
    /// <summary>
    /// Summary description for TableCmdBuilder.
    /// </summary>
    public class TableCmdBuilder : CmdBase
    {
        private IList m_listRows = null;

        /// <summary>
        /// Copies the header of the received command, then parses its sentences into FRROW rows.
        /// </summary>
        public TableCmdBuilder(GenericCmd genericCmd) : base(genericCmd.NmeaCmd, genericCmd.Username, genericCmd.Command, genericCmd.SentenceCount) {
            
            // Parse
            m_Parse(genericCmd);
        }

        /// <summary>
        /// Returns the stored list itself, not a copy; it is empty when the command holds no rows.
        /// </summary>
        public IList GetRows() {
            return this.m_listRows;
        }

        /// <summary>
        /// A schema applies only to the rows that follow it. Each FRROW is parsed with the latest
        /// column names and types seen so far, or null if none has been seen yet, and a later FRSCH
        /// replaces the earlier one. Other sentences are ignored.
        /// </summary>
        private void m_Parse(GenericCmd genericCmd) {
            FRSCH frschColumnNames = null;
            FRSCH frschColumnTypes = null;
            ArrayList listRows = new ArrayList();
            
            // Loop over all sentences
            for(int i=0; i < genericCmd.SentenceCount; i++) {
                Sentence sentence = genericCmd.GetSentenceArgument(i);
                
                // Is this sentence a FRSCH?
                if(FRSCH.IsFRSCH(sentence)) {
                    FRSCH frsch = new FRSCH(sentence);
                    
                    // Type of FRSCH
                    if(frsch.FRSCHType == FRSCHType.ColumnNames) {
                        // Store the FRSCH that tells the column names
                        frschColumnNames = frsch;
                    }
                    else if(frsch.FRSCHType == FRSCHType.ColumnTypes) {
                        // Store the FRSCH that tells the column types
                        frschColumnTypes = frsch;
                    }
                }
                else if(FRROW.IsFRROW(sentence)) {
                    // Parse
                    FRROW frrow = new FRROW(sentence, frschColumnNames, frschColumnTypes);
                    listRows.Add(frrow);
                }
            }

            // Store
            this.m_listRows = listRows;
        }
    }
}
