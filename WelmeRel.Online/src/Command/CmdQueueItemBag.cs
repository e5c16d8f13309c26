/*
 * Holds a read-only record of one command queue item. The constructors form a chain: each shorter
 * overload fills one or more trailing parameters with a default and forwards to the next longer
 * one, until the full overload hands device, user, delivery, timing and queue ID data to
 * QueueItemBag and keeps the command-specific values in readonly fields. Nothing is validated or
 * altered on the way, and each property just returns its field, so the object cannot change after
 * construction.
 */
using System;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Serialization;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Command.DAO;

namespace WelmeRel.Online.Command
{
    /// <summary>
    /// Immutable snapshot of one command queue item, serialized as "CmdQueueItem"; device, user,
    /// delivery and timing data live in the base bag.
    /// </summary>
    [Serialize("CmdQueueItem")]
    public class CmdQueueItemBag : QueueItemBag
    {
        /// <summary>
        /// Item identifier from the caller, kept apart from the command ID and from the queue ID,
        /// which goes only to the base constructor.
        /// </summary>
        private readonly int			m_iID;
        private readonly string			m_strCommandName;
        /// <summary>
        /// Step position and step count are stored unchecked, so nothing here keeps the current
        /// step between zero and the maximum or the maximum above zero.
        /// </summary>
        private readonly int			m_iCurrentStep;
        private readonly int			m_iMaxSteps;
        private readonly string			m_strStepDesc;
        private readonly string			m_strErrorDesc;
        /// <summary>
        /// Null for items built through the shortest overload, which passes null on.
        /// </summary>
        private readonly string			m_strCustomState;
        /// <summary>
        /// Null, not empty, when an overload without a sender is used, so readers must handle null.
        /// </summary>
        private readonly string			m_strSenderUserName;
		/// <summary>
		/// False unless an overload that takes bGuaranteed is used.
		/// </summary>
		private readonly bool			m_bGuaranteed;
		private readonly string			m_strUserDisplayName;
		/// <summary>
		/// Zero for items built through any overload that lacks iCommandID.
		/// </summary>
		private readonly int			m_iCommandID;
		private readonly bool			m_bSpecial;
		
		/// <summary>
		/// Shortest overload: no custom state, sender, queue ID, guarantee, display name, command
		/// ID or special flag.
		/// </summary>
		public CmdQueueItemBag(int iID, string strCommandName, int iCurrentStep, int iMaxSteps, string strStepDesc, string strErrorDesc, int iClientDeviceID, string strClientDeviceName, int iClientUserID, string strClientUserName, DeliveryStatus deliveryStatus, bool bOutgoing, DateTime dtClient, DateTime dtQueued, DateTime dtDelivered, DateTime dtLastTry, int iRetryCount) :
			this(iID, strCommandName, iCurrentStep, iMaxSteps, strStepDesc, strErrorDesc, iClientDeviceID, strClientDeviceName, iClientUserID, strClientUserName, deliveryStatus, bOutgoing, dtClient, dtQueued, dtDelivered, dtLastTry, iRetryCount, null)
		{}
		
		/// <summary>
		/// Sender user name is passed on as null and queue ID as 0.
		/// </summary>
		public CmdQueueItemBag(int iID, string strCommandName, int iCurrentStep, int iMaxSteps, string strStepDesc, string strErrorDesc, int iClientDeviceID, string strClientDeviceName, int iClientUserID, string strClientUserName, DeliveryStatus deliveryStatus, bool bOutgoing, DateTime dtClient, DateTime dtQueued, DateTime dtDelivered, DateTime dtLastTry, int iRetryCount, string strCustomState) : 
			this(iID, strCommandName, iCurrentStep, iMaxSteps, strStepDesc, strErrorDesc, iClientDeviceID, strClientDeviceName, iClientUserID, strClientUserName, null, deliveryStatus, bOutgoing, dtClient, dtQueued, dtDelivered, dtLastTry, iRetryCount, strCustomState, 0)
		{ }

        /// <summary>
        /// The strSenderUserName argument is forwarded as given and the
        /// guaranteed flag is false.
        /// </summary>
        public CmdQueueItemBag(int iID, string strCommandName, int iCurrentStep, int iMaxSteps, string strStepDesc, string strErrorDesc, int iClientDeviceID, string strClientDeviceName, int iClientUserID, string strClientUserName, string strSenderUserName, DeliveryStatus deliveryStatus, bool bOutgoing, DateTime dtClient, DateTime dtQueued, DateTime dtDelivered, DateTime dtLastTry, int iRetryCount, string strCustomState, int iQueueID)
            : this(iID, strCommandName, iCurrentStep, iMaxSteps, strStepDesc, strErrorDesc, iClientDeviceID, strClientDeviceName, iClientUserID, strClientUserName, strSenderUserName, deliveryStatus, bOutgoing, dtClient, dtQueued, dtDelivered, dtLastTry, iRetryCount, strCustomState, iQueueID, false)
		{ }

		/// <summary>
		/// User display name defaults to the empty string here, not null.
		/// </summary>
		public CmdQueueItemBag(int iID, string strCommandName, int iCurrentStep, int iMaxSteps, string strStepDesc, string strErrorDesc, int iClientDeviceID, string strClientDeviceName, int iClientUserID, string strClientUserName, string strSenderUserName, DeliveryStatus deliveryStatus, bool bOutgoing, DateTime dtClient, DateTime dtQueued, DateTime dtDelivered, DateTime dtLastTry, int iRetryCount, string strCustomState, int iQueueID, bool bGuaranteed)
			: this(iID, strCommandName, iCurrentStep, iMaxSteps, strStepDesc, strErrorDesc, iClientDeviceID, strClientDeviceName, iClientUserID, strClientUserName, strSenderUserName, deliveryStatus, bOutgoing, dtClient, dtQueued, dtDelivered, dtLastTry, iRetryCount, strCustomState, iQueueID, bGuaranteed, "")
		{ }
		
		/// <summary>
		/// Command ID is passed on as 0.
		/// </summary>
		public CmdQueueItemBag(int iID, string strCommandName, int iCurrentStep, int iMaxSteps, string strStepDesc, string strErrorDesc, int iClientDeviceID, string strClientDeviceName, int iClientUserID, string strClientUserName, string strSenderUserName, DeliveryStatus deliveryStatus, bool bOutgoing, DateTime dtClient, DateTime dtQueued, DateTime dtDelivered, DateTime dtLastTry, int iRetryCount, string strCustomState, int iQueueID, bool bGuaranteed, string strUserDisplayName) :
			this(iID, strCommandName, iCurrentStep, iMaxSteps, strStepDesc, strErrorDesc, iClientDeviceID, strClientDeviceName, iClientUserID, strClientUserName, strSenderUserName, deliveryStatus, bOutgoing, dtClient, dtQueued, dtDelivered, dtLastTry, iRetryCount, strCustomState, iQueueID, bGuaranteed, strUserDisplayName, 0)
		{ }

		/// <summary>
		/// Special defaults to false.
		/// </summary>
		public CmdQueueItemBag(int iID, string strCommandName, int iCurrentStep, int iMaxSteps, string strStepDesc, string strErrorDesc, int iClientDeviceID, string strClientDeviceName, int iClientUserID, string strClientUserName, string strSenderUserName, DeliveryStatus deliveryStatus, bool bOutgoing, DateTime dtClient, DateTime dtQueued, DateTime dtDelivered, DateTime dtLastTry, int iRetryCount, string strCustomState, int iQueueID, bool bGuaranteed, string strUserDisplayName, int iCommandID) :
			this(iID, strCommandName, iCurrentStep, iMaxSteps, strStepDesc, strErrorDesc, iClientDeviceID, strClientDeviceName, iClientUserID, strClientUserName, strSenderUserName, deliveryStatus, bOutgoing, dtClient, dtQueued, dtDelivered, dtLastTry, iRetryCount, strCustomState, iQueueID, bGuaranteed, strUserDisplayName, iCommandID, false)
		{ }
		
		/// <summary>
		/// All other overloads end here; only this one calls the base constructor, so new fields
		/// must be set below and threaded through the chain.
		/// </summary>
		public CmdQueueItemBag(int iID, string strCommandName, int iCurrentStep, int iMaxSteps, string strStepDesc, string strErrorDesc, int iClientDeviceID, string strClientDeviceName, int iClientUserID, string strClientUserName, string strSenderUserName, DeliveryStatus deliveryStatus, bool bOutgoing, DateTime dtClient, DateTime dtQueued, DateTime dtDelivered, DateTime dtLastTry, int iRetryCount, string strCustomState, int iQueueID, bool bGuaranteed, string strUserDisplayName, int iCommandID, bool bSpecial) : 
			base(iClientDeviceID, strClientDeviceName, iClientUserID, strClientUserName, deliveryStatus, bOutgoing, dtClient, dtQueued, dtDelivered, dtLastTry, iRetryCount, iQueueID)
        {
            // Tracing the shortest overload: custom state becomes null, then sender null and queue
            // ID 0, then guaranteed false, display name "", command ID 0 and special false. A
            // caller giving only the seventeen core values therefore gets these seven defaults,
            // and the queue ID among them reaches only the base.
            m_iID               = iID;
            m_strCommandName    = strCommandName;
            m_iCurrentStep      = iCurrentStep;
            m_iMaxSteps         = iMaxSteps;
            m_strStepDesc       = strStepDesc;
            m_strErrorDesc      = strErrorDesc;
            m_strCustomState    = strCustomState;
            m_strSenderUserName = strSenderUserName;
			m_bGuaranteed		= bGuaranteed;
			m_strUserDisplayName = strUserDisplayName;
			m_iCommandID		= iCommandID;
			m_bSpecial			= bSpecial;
        }
		
        /// <summary>
        /// Each getter returns its stored field unchanged; only the ones marked Serialize are
        /// tagged for serialization.
        /// </summary>
        [Serialize]
        public int ID
        {
            get {return m_iID;}
        }
        [Serialize]
        public string CommandName
        {
            get {return m_strCommandName;}
        }
        [Serialize]
        public int CurrentStep
        {
            // Raw step numbers as supplied; no ratio or clamping is computed here.
            get {return m_iCurrentStep;}
        }

        [Serialize]
        public int MaxSteps
        {
            get {return m_iMaxSteps;}
        }

        [Serialize]
        public string StepDesc
        {
            get {return m_strStepDesc;}
        }
        [Serialize]
        public string ErrorDesc
        {
            get {return m_strErrorDesc;}
        }
        [Serialize]
        public string CustomState
        {
            // Null for items created through the shortest overload.
            get {return m_strCustomState;}
        }
        [Serialize]
        public string SenderUserName
        {
            // Null whenever the item came from one of the two shortest overloads.
            get {return m_strSenderUserName;}
        }

		/// <summary>
		/// Unlike its neighbours this property has no Serialize attribute, so the guaranteed flag
		/// is not part of the serialized form.
		/// </summary>
		public bool Guaranteed
		{
			get {return m_bGuaranteed;}
		}
		[Serialize]
		public string UserDisplayName
		{
			// Returns "" when built without a display name, though the longer overloads still let
			// a caller pass null explicitly.
			get {return m_strUserDisplayName;}
		}		
		[Serialize]
		public int CommandID
		{
			// Returns 0 unless the caller used an overload that takes iCommandID.
			get {return m_iCommandID;}
		}
		/// <summary>
		/// Set only through the full constructor; every shorter overload leaves it false.
		/// </summary>
		[Serialize]
		public bool Special
		{
			get {return m_bSpecial;}
		}
	}
}
