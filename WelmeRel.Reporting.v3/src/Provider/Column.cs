/*
 * Base for report columns that turn a stream of rows into one value per report period. A column is
 * set up either in code or by Load from a stored record, which fills its name, description, custom
 * field, the data field it reads and the store slot it writes to. During a run the caller sets
 * Context, calls Eval once per row (forwarding to the subclass DoEval with a resolver) and finally
 * Flush to take the result; Peek and PeekEval read the running value without consuming it.
 * SaveState and RestoreState let subclasses persist that running value, and Clone copies the
 * configuration and, if asked, that state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WelmeRel.Online;
using System.Globalization;
using WelmeRel.Reporting.v3;
using System.Data;
using Privitix;
using Privitix.DAO;

using Privitix.Reflection ;


namespace WelmeRel.Reporting.v3.Provider
{
    [ BaseType]
    public abstract class Column : ILoadable
    {
        #region Private Fields

        private int m_iColumnID = 0;
        private string m_strName = null;
        private string m_strDescription = null;
        private string m_strCustomField = null ;
        
      
        private ReportDataProviderContext m_context = null;
      
        #endregion

        #region Constructor & Destructor
        public Column()
        {
        }
        public Column(string strName, string strDescription, DataField dataField)
        {
            m_strName = strName;
            m_strDescription = strDescription;
            m_dataField = dataField;
        }
        #endregion


        #region Public Members
        public int ID
        {
            get
            {
                return m_iColumnID;
            }
            set
            {
                m_iColumnID = value;
            }
        }
        public string Name
        {
            get
            {
                return m_strName ;
            }
            set
            {
                m_strName = value;
            }
        }
        public string Description
        {
            get
            {
                return m_strDescription;
            }
            set
            {
                m_strDescription = value;
            }
        }

        public virtual string CustomField
        {
            get
            {
                return m_strCustomField;
            }
            set
            {

                // Values longer than 255 characters are cut to their first 255, e.g. a
                // 300-character string keeps characters 0 to 254; null is stored as null.
                m_strCustomField = (value != null && value.Length > 255) ? value.Substring(0, 255) : value;
                }
        }

        public DataField DataField
            {
            get
            {
                return m_dataField;
            }
            set
            {
                m_dataField = value;
            }
            }
        

        /// <summary>
        /// The data store column the flushed value is written to; ColumnMapping assigns a free one
        /// of matching type when this is empty.
        /// </summary>
        public DbColumn  ReportDataStoreSlot
        {
            get
            {
                return m_dbSlot;
            }
            set
            {
                m_dbSlot = value;
            }
        }

        public ReportDataProviderContext Context
            {
            set
            {
                m_context = value;
            }
            get
            {
                return m_context  ;
            }
            }
        
        /// <summary>
        /// Subclasses return true to have ColumnMapping call PreEval on them and to mark the whole
        /// mapping as needing a prerun.
        /// </summary>
        public virtual bool RequiresPrerun
            {
            get { return false ; }
            }

     

        #endregion

        #region public abstract

        /// <summary>
        /// ColumnMapping picks a store slot by this type, so it must match the DataType of some
        /// slot in the schema or Add rejects the column.
        /// </summary>
        public abstract System.Type OutputType { get; }
      
        public abstract System.Type[] InputTypes { get; }
        /// <summary>
        /// Does the actual evaluation.
        /// </summary>
        /// <param name="fncItemValueProvider">Resolver for data field values.</param>
        protected abstract void DoEval(DataFieldResolver fncItemValueProvider);
        #endregion

        #region public virtual
        public virtual void PreRunDone()
            {
            }
        public virtual string TypeDisplayName
            {
            get
            {
                return this.GetType().Name ;
            }
            }
        #endregion

        #region abstract members

        /// <summary>
        /// Flushes the state.
        /// </summary>
        /// <returns>Final result.</returns>
        public abstract object Flush();

        /// <summary>
        /// Gets the current result but does not changes the state.
        /// </summary>
        /// <returns>Result.</returns>
        public abstract object Peek();
        /// <summary>
        /// Resets the evaluation state.
        /// </summary>
        public abstract void Reset();

        #endregion


        #region Public Methods
        /// <summary>
        /// Evaluates column.
        /// </summary>
        public void Eval(DataFieldResolver fncItemValueProvider)
        {
            // Only Eval checks the resolver; PeekEval hands it to DoEval without a check.
            if (fncItemValueProvider == null) throw new System.ArgumentNullException("fncItemValueProvider", "fncItemValueProvider is null.");

            DoEval(fncItemValueProvider);
        }

        /// <summary>
        /// Returns false unless overridden; PreEvaluateColumns ORs the results of all columns that
        /// require a prerun.
        /// </summary>
        public virtual bool PreEval(DataFieldResolver fncItemValueProvider)
            {
            return false;
            }

        /// <summary>
        /// The column ends up as it was only to the extent that the subclass's SaveState and
        /// RestoreState cover everything DoEval changes; the base versions save and restore
        /// nothing.
        /// </summary>
        public virtual object PeekEval(DataFieldResolver fncItemvalueProvider)
            {
            //Save state
            object oState = this.SaveState();
            DoEval(fncItemvalueProvider);
            object oResult = this.Peek();
            //Restore state
            this.RestoreState(oState);
            return oResult;

            }

        /// <summary>
        /// Restore state stored using SaveState method.
        /// </summary>
        /// <param name="oState"></param>
        public virtual void RestoreState(object oState)
        {
        }

        /// <summary>
        /// Save state to be able to output intermediate values.
        /// </summary>
        /// <returns>State information.</returns>
        public virtual object SaveState()
        {
            // Null means there is no state; ColumnMapping.SaveState stores nothing for a null
            // result.
            return null;
        }

        public virtual void Load(Privitix.Reflection.LoadableType loadableType)
            {
        
            // A record without col_id gives ID 0, caught through the KeyNotFoundException that the
            // lookup throws.
            try
            {
                this.m_iColumnID = loadableType.GetInteger("col_id");
            } catch(System.Collections.Generic.KeyNotFoundException) {
                this.m_iColumnID = 0;
            }
            
            this.m_strName = loadableType.GetString("col_name");
            // A missing description becomes an empty string, while a missing custom data field
            // stays null.
            this.m_strDescription = loadableType.ContainsField("col_description") ? loadableType.GetString("col_description") : string.Empty;
            this.m_strCustomField = loadableType.ContainsField("col_custom_data") ? loadableType.GetString("col_custom_data") : null;
          
            string strTypeName = loadableType.GetString("col_data_field_type");
            // Type.GetType finds a type by plain name only in the calling assembly or the core
            // library, so every assembly loaded in the domain is tried in turn until one knows the
            // name.
            Type dataFieldType = System.Type.GetType(strTypeName);
            if (dataFieldType == null)
            {
                foreach (System.Reflection.Assembly asm in System.AppDomain.CurrentDomain.GetAssemblies())
                {
                    dataFieldType = asm.GetType(strTypeName, false);
                    if (dataFieldType != null)
                    {
                        break;
                    }
                }
            }
            this.m_dataField = new DataField(loadableType.GetString("col_data_field"), dataFieldType);

            // It must even be possible to join reports together as long as the column names don't clash.
            // In that case there can never be an ReportDataStoreSlot.
            if (!string.IsNullOrEmpty(loadableType.GetString("col_data_store_slot")))
            {
                // The slot's table defaults to reportv3_data_store unless the record names one,
                // and its type comes from OutputType, so the subclass must already answer
                // OutputType while loading.
                string strSlotName = loadableType.GetString("col_data_store_slot");
                string strTableName = "reportv3_data_store";

                if (loadableType.ContainsField("col_data_store_table"))
                {
                    strTableName = loadableType.GetString("col_data_store_table");
                }

                this.m_dbSlot = new DbColumn(strTableName, strSlotName, OutputType);
            }
        }

        #endregion

        /// <summary>
        /// Virutal method to be overridden by classes that needs
        /// general information about the column type when creating new columns
        /// </summary>
        /// <param name="loadableType"></param>
        public virtual void Install(LoadableType loadableType)
        {
        }
        
        public virtual void  Upgrade(Privitix.Reflection.LoadableType loadableType)
        {
        }

        public virtual List<Type> Dependencies
        {
            get
            {
                // A new empty list is built on each get.
                return new List<Type>();
            }
        }

        public override bool Equals(object obj)
        {
            // Equality compares hashes, and the hash mixes only the name and the runtime type, so
            // ID, slot and state play no part; a null name hashes like an empty one.
            return obj is Column && obj.GetHashCode().Equals(GetHashCode());
        }

        public override int GetHashCode()
        {
            return (m_strName == null ? string.Empty : m_strName).GetHashCode() ^ GetType().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", this.Name, this.TypeDisplayName);
        }

        public virtual Column Clone(bool bKeepState)
        {
            // The clone is built with the parameterless constructor of the runtime type, so every
            // subclass needs one; configuration is copied field by field, and running state is
            // carried over only when bKeepState is set, through SaveState and RestoreState.
            Column col = (Column)Activator.CreateInstance(this.GetType());

            col.ID = this.ID;
            col.Name = this.Name;
            col.Description = this.Description;
            col.Context = this.Context;
            col.ReportDataStoreSlot = this.ReportDataStoreSlot;
            col.DataField = this.DataField;
            col.CustomField = this.CustomField;

            if (bKeepState)
            {
                col.RestoreState(this.SaveState());
            }

            return col;
        }

        private DbColumn m_dbSlot ;
        private DataField m_dataField ;
        }
}
