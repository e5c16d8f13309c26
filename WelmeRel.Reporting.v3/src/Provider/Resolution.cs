using System;
using System.Collections.Generic;
using System.Text;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3.Provider
{
    /// <summary>
    /// Registers this abstract type as the base type of resolution types.
    /// </summary>
    [BaseType(Description = "Resolution")]
    public abstract class Resolution : ILoadable
    {
        /// <summary>
        /// Zero means no stored ID; Load also falls back to it.
        /// </summary>
        private int m_iID = 0;
        private ReportDataProvider m_Provider = null;
        private string m_strCustomData = null;
        /// <summary>
        /// Starts as a one-element array holding DataField.Empty rather than an empty array, so
        /// Provides.Length is 1 by default and callers must check for Empty themselves.
        /// </summary>
        private DataField[] m_Provides = new DataField[] { DataField.Empty };

        /// <summary>
        /// Internal break check.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="fncResolver"></param>
        /// <returns></returns>
        protected abstract bool CheckBreak(ReportDataProviderContext context, DataFieldResolver fncResolver);
        /// <summary>
        /// Reset
        /// </summary>
        public abstract void Reset();
        /// <summary>
        /// name of resolution
        /// </summary>
        public abstract string DisplayName { get; }
        /// <summary>
        /// The resolution ID, used to identify the Resolution
        /// </summary>
        public int ID
        {
            get { return m_iID; }
            set { m_iID = value; }
        }
        /// <summary>
        /// Gets or sets the data provider
        /// </summary>
        public ReportDataProvider Provider
        {
            get { return m_Provider; }
            set { m_Provider = value; }
        }
        /// <summary>
        /// A custom storage which can be used for storing resolution settings and restoring
        /// the resolution state. This property will be preserved and loaded during installations and 
        /// upgrade.
        /// </summary>
        public virtual string CustomData
        {
            get
            {
                // Carries the string read from "res_cust_data" in Load; subclasses may override it
                // to parse or rebuild their settings.
                return m_strCustomData;
            }
            set
            {
                m_strCustomData = value;
            }
        }
        /// <summary>
        /// Break when true.
        /// </summary>
        /// <param name="context"></param> 
        /// <param name="fncDataResolver">Used to resolve data fields</param>
        /// <returns></returns>
        public virtual bool Break(ReportDataProviderContext context, DataFieldResolver fncDataResolver)
        {
            // Public entry point; subclasses can override it to wrap the abstract CheckBreak
            // without changing how callers invoke it.
            return CheckBreak(context, fncDataResolver);
        }
        /// <summary>
        /// Return true if this Resolution adds values to a provider (real provider).
        /// false if only breaks on values we get from other providers.
        /// </summary>
        public virtual bool Unmanaged
        {
            get
            {
                // Base steps only break on values from other providers and add none of their own.
                return false;
            }
        }
        /// <summary>
        /// True if this resolution requires a PreRun.
        /// </summary>
        public virtual bool RequiresPreRun
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Called after a prerun has been performed.
        /// </summary>
        public virtual void PreRunDone()
        {
        }
        /// <summary>
        /// PreRun
        /// Called when a ReportDataProvider might need to scan the data it's going to use.
        /// For example when Columns are generated.
        /// Should return true if a ReInit is required or false if not.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="fncItemValueProvider"></param>
        /// <returns></returns>
        public virtual bool PreRun(ReportDataProviderContext context, DataFieldResolver fncItemValueProvider)
        {
            // The base step never asks for a ReInit; only subclasses that also return true from
            // RequiresPreRun are expected to scan data here.
            return false;
        }
        /// <summary>
        /// Get the provider column for the first value this resolution provides.
        /// </summary>
        public virtual Column GetProviderColumn()
        {
            Column cRet = null;
            

            // Provides defaults to a single DataField.Empty, so the base class returns null here;
            // only an override that supplies a real first field gets a ValueColumn, named after
            // that field.
            if (Provides.Length > 0 && !Provides[0].Equals(DataField.Empty))
            {
                cRet = new ValueColumn(Provides[0].Name, "", Provides[0]);
            }

            return cRet;
        }
        /// <summary>
        /// Resolve the value a column will display. This method is used when
        /// a column is renamed and we need to get it's value.
        /// </summary>
        /// <param name="df"></param>
        /// <returns></returns>
        public virtual object ResolveDataField(DataField df)
        {
            // The base step has no value for a renamed column and returns null.
            return null;
        }
        /// <summary>
        /// Return true if this Resolution supports that columns, which are given values
        /// after a break according to this Resolution, have a value when the break occurs.
        /// This is normall false for resolutions which add new values (when break occurs) to a column.
        /// This is normall true for resolutions which request data from a column (break according to values from columns).
        /// </summary>
        public virtual bool IncludeValuesWhenBreaking
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// DataField this Resolution uses.
        /// DataField.Empty if resolutions doesn't depend on any datafield.
        /// </summary>
        public virtual DataField UsingDataField
        {
            get
            {
                // DataField.Empty means the step depends on no data field.
                return DataField.Empty;
            }
        }
        /// <summary>
        /// The values this resolution provide.
        /// </summary>
        public virtual DataField[] Provides
        {
            get { return m_Provides; }
        }
        /// <summary>
        /// Return true if this resolution should be be added more than once.
        /// </summary>
        public virtual bool Multi
        {
            get
            {
                // By default a step is added at most once.
                return false;
            }
        }
        /// <summary>
        /// Restore the state of this Resolution.
        /// Only used when caching is activated for this resolution.
        /// </summary>
        /// <param name="oState">The object containing the state, the same Object SaveState returns</param>
        public virtual void RestoreState(object oState)
        {
        }
        /// <summary>
        /// Save the current state of this Resolution.
        /// Used to be able to restore the state using RestoreState.
        /// </summary>
        /// <returns>The current state</returns>
        public virtual object SaveState()
        {
            // A null state is what the base RestoreState accepts, so the default save and restore
            // pair is a no-op.
            return null;
        }
        public virtual void Load(LoadableType loadableType)
        {
            try
            {
                // A missing "res_id" key is treated as ID 0, the same value a new instance starts
                // with, so settings stored without an ID still load.
                m_iID = loadableType.GetInteger("res_id");
            }
            catch (KeyNotFoundException)
            {
                m_iID = 0;
            }
           
            

            // Unlike the ID, no exception is caught here, so whatever GetString does for a missing
            // key reaches the caller after the ID is already set.
            m_strCustomData = loadableType.GetString("res_cust_data");
        }
        public virtual void Install(LoadableType loadableType)
        {
        }
        public virtual void Upgrade(LoadableType loadableType)
        {
        }
        public virtual List<Type> Dependencies
        {
            get
            {
                // A new empty list is returned on each call, so callers adding to it never change
                // the step's dependencies.
                return new List<Type>();
            }
        }
    }
}
