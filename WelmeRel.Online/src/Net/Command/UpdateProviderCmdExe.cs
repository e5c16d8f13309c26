/*
 * Updates a provider's settings from a series of named FRVAL sentences. The builder turns a
 * ProviderBag into one FRVAL per field and skips null strings. The executor's DoProcessSentence
 * stores each recognised FRVAL in a private field. Commit then assembles a ProviderBag from those
 * fields, passes it to the provider manager's UpdateProvider, records the bag's ID and calls the
 * base Commit. Fields never sent keep their defaults of 0, false or null. Bad input becomes
 * ArgumentException or GateCmdException.
 */
using System;
using System.Net.Sockets;
using WelmeRel.Online.Command;
using Privitix.Reflection;
using Privitix.Nmea;
using NLog;
using WelmeRel.Online.Configuration;

namespace WelmeRel.Online.Net.Command
{
	#region UpdateProviderCmdBuilder
    public class UpdateProviderCmdBuilder : FRCMD 
	{
		/// <summary>
		/// The public constructor fixes the command name "_UpdateProvider" and delegates to the
		/// protected constructor.
		/// </summary>
		public UpdateProviderCmdBuilder(ProviderBag bag) : this(bag, "_UpdateProvider")
		{					
		}

		/// <summary>
		/// Subclasses can pass another command name while reusing the same field serialisation.
		/// </summary>
		protected UpdateProviderCmdBuilder(ProviderBag bag, string strCommandName) : base(null, strCommandName, 0)
		{			
			// ProviderID and the value-typed fields are always sent; string fields are sent only
			// when non-null, so the executor keeps null for any that are omitted.
			AddSentence(new FRVAL("ProviderID",bag.ID));
			//Store fields to be updated
			if(null != bag.Name)
				AddSentence(new FRVAL("Name",bag.Name));
			AddSentence(new FRVAL("Enabled",bag.Enabled));
			AddSentence(new FRVAL("TypeID",bag.TypeID));
			if(null != bag.Url)
				AddSentence(new FRVAL("Url",bag.Url));
			if(null != bag.Username)
				AddSentence(new FRVAL("Username",bag.Username));
			if(null != bag.Password)
				AddSentence(new FRVAL("Password",bag.Password));
			AddSentence(new FRVAL("CallInterval",bag.CallInterval));
			// CustomLong goes as text and is parsed back to long in ProcessSentence through
			// FRVAL.ToValue.
			AddSentence(new FRVAL("CustomLong",bag.CustomLong.ToString()));
			if(null != bag.CustomString)
				AddSentence(new FRVAL("CustomString",bag.CustomString));
			// The name "Timeout" matches the check in ProcessSentence, although the select
			// command's schema calls this column "CallTimeout".
			AddSentence(new FRVAL("Timeout",bag.Timeout));
			if(null != bag.RouteLabel)
				AddSentence(new FRVAL("RouteLabel",bag.RouteLabel));
			AddSentence(new FRVAL("DefaultProvider",bag.DefaultProvider));
		}
	}
	#endregion

	/// <summary>
	/// A cmd to update the parameters of the provider. FRVAL parameters that can be updated are:
	///		Name
	///		Enabled
	///		TypeID
	///		Url
	///		Username
	///		Password
	///		CallInterval
	///		CustomLong
	///		CustomString
	///		Timeout
	///		RouteLabel
	///		DefaultProvider
	/// 
	/// WARNING. if the provider does not exist this command
	/// will create a new instance of the provided TypeID
	/// </summary>
	[LoadableAttribute(Installable=true,Description="Updates provider parameters. Creates a new instance of the provided TypeID if the ProviderID does not exist")]
	public class UpdateProviderCmdExe : SystemCmd
	{
        protected static Logger m_nlog = LogManager.GetCurrentClassLogger(); 
        #region Command implementation
		public override void Begin()
		{
			this.AssertApplicationPrivileges(new string[] {"_SiteAdminUILogin"});
		}

		protected override void DoProcessSentence(Sentence sentence)
		{
			// Sentences that are not FRVALs are ignored here without error.
			if(FRVAL.IsFRVAL(sentence))
			{
				FRVAL val = new FRVAL(sentence);
				try
				{
					ProcessSentence(val);
				}
				catch(Exception exp)
				{
					// The wrapped message names the command and the FRVAL's name and value,
					// showing which field failed to convert.
					throw new WelmeRel.Online.GateCmdException("Error executing "+this.Namespace+"."+this.Name+" FRVAL "+ val.Name + " Value "+val.Value, exp);
				}
			}
		}

		public override void Rollback()
		{
			//no results of this command to rollback (because this command doesn't create any results)
		}

		public override void Commit()
		{			
			// If UpdateProvider throws, base.Commit is not reached.
			UpdateProvider();
            base.Commit();
		}
        #endregion

        #region Provider specific
        protected virtual void UpdateProvider()
        {
            ProviderBag provider;
            try
            {
                // Failures while building the bag are reported as ArgumentException, keeping them
                // apart from the manager failures handled below.
                provider=GetProviderBag();
            }
            catch (Exception exp)
            {
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
                throw new ArgumentException("Paramaters incorrect _UpdateProvider", exp);
            }

            try
            {
                NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

                //if no provider is found based on the ID a new one is created
                app.ProviderManager.UpdateProvider(provider);
                // Reading the ID back from the bag means the ProviderID property returns the ID
                // held after the update.
                this.m_iID = provider.ID;	//might have changed..
            }
			catch (Exception exp)
			{
                m_nlog.ErrorException(exp.GetType().ToString(), exp);
				throw new WelmeRel.Online.GateCmdException(exp.Message, exp);
			}
        }
        #endregion
					
		public override string Name
		{
			get{return "_UpdateProvider";}
		}
		
		public override string Namespace
		{
			get{return "WelmeRel";}
		}
        #region Provider specific
        /// <summary>
        /// Each check is independent, so unknown names are ignored and a repeated name overwrites
        /// the earlier value. For example, FRVAL "CallInterval" with value "30" sets
        /// m_iCallInterval to 30.
        /// </summary>
        protected virtual void ProcessSentence(FRVAL val)
        {
            if (val.IsName("ProviderID"))
                this.m_iID = (int)FRVAL.ToValue(val.Value, typeof(int));
            if (val.IsName("Name"))
                m_strName = val.Value;
            if (val.IsName("Enabled"))
                m_bEnabled = (bool)FRVAL.ToValue(val.Value, typeof(bool));
            if (val.IsName("TypeID"))
                m_iTypeID = (int)FRVAL.ToValue(val.Value, typeof(int));
            if (val.IsName("Url"))
                m_strUrl = val.Value;
            if (val.IsName("Username"))
                m_strUsername = val.Value;
            if (val.IsName("Password"))
                m_strPassword = val.Value;
            if (val.IsName("CallInterval"))
                m_iCallInterval = (int)FRVAL.ToValue(val.Value, typeof(int));
            if (val.IsName("CustomLong"))
                m_lngCustomLong = (long)FRVAL.ToValue(val.Value, typeof(long));
            if (val.IsName("CustomString"))
                m_strCustomString = val.Value;
            if (val.IsName("Timeout"))
                m_iTimeout = (int)FRVAL.ToValue(val.Value, typeof(int));
            if (val.IsName("RouteLabel"))
                m_strRouteLabel = val.Value;
            if (val.IsName("DefaultProvider"))
                m_bDefaultProvider = (bool)FRVAL.ToValue(val.Value, typeof(bool));
        }

        protected virtual ProviderBag GetProviderBag()
        {
            // The empty string, DateTime.MinValue and the final false are fixed here and cannot be
            // set through FRVALs. The other arguments come from the fields filled by
            // ProcessSentence.
            return new ProviderBag(m_iID,"",m_strName, m_bEnabled, m_iTypeID, DateTime.MinValue, m_strUrl, m_strUsername, m_strPassword, m_iCallInterval, m_lngCustomLong, m_strCustomString, m_iTimeout, m_strRouteLabel, m_bDefaultProvider,false);
        }

        #endregion

        #region protected members
        /// <summary>
        /// Gives subclasses read access to the ID, which is set by a ProviderID FRVAL and refreshed
        /// after the update.
        /// </summary>
        protected int ProviderID
        { get { return m_iID; } }
        #endregion

        #region private members
		/// <summary>
		/// These defaults reach the ProviderBag for any field the command never received. For
		/// example, an omitted Url stays null.
		/// </summary>
		private int m_iID = 0;
		private string m_strName = null;
		private bool m_bEnabled = false;
		private int m_iTypeID = 0;
		private string m_strUrl = null;
		private string m_strUsername = null;
		private string m_strPassword = null;
		private int m_iCallInterval = 0;
		private long m_lngCustomLong = 0;
		private string m_strCustomString = null;
		private int m_iTimeout = 0;
		private string m_strRouteLabel = null;
		private bool m_bDefaultProvider = false;
        #endregion
	}
}
