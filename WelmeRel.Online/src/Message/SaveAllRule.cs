using System;
using Privitix.Reflection;
using Privitix.DAO;
using WelmeRel.Online.Message;

using WelmeRel.Online.Directory;
using Privitix.Directory;
using NLog;

namespace WelmeRel.Online.Message
{
    /// <summary>
    /// Enables the administrator of the showcase applicationto set settings 
    /// that enables a devices to save all incoming data to the db to make removal of
    /// old tracks easy for the administrator.
    /// </summary>
    [Loadable(Installable=true,Description="Saves all data. Enabled by SaveAllRule setting")]
    public class SaveAllRule : RecorderRule
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public SaveAllRule()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Called by the GateServer to decide what to do with the single NMEA message.
        /// </summary>
        /// <param name="gateMessage">Gate message to process</param>
        /// <param name="device">Clients's device</param>
        public override void ProcessMessage(GateMessageWriter gateMessage, Device device)
        {
            // A null message is ignored.
            if (gateMessage != null)
            {
                // The user setting is read only once per rule instance, for the owner of the first
                // device seen; later devices reuse that result.
                if (!m_bSettingRead)
                {
                    m_bSettingRead = true;
                    UserSettings settings = new UserSettings();
                    settings.LoadByKey(Settings.WelmeRelServerNamespace, device.DeviceOwnerID, "SaveAllRule");
                    // With no setting the rule stays off. The stored value must be a Boolean or
                    // the cast throws.
                    if (settings.Count > 0)
                    {
                        m_bEnabled = (Boolean)((SettingsItem)settings[0]).value;
                    }
                }
                if (m_bEnabled)
                {
                    // Both the message and every record get the flag, whatever the record type.
                    gateMessage.SaveFlag = true;
                    foreach (GateMessageRecord rec in gateMessage.Records)
                    {
                        // Upgrade Track Rule will always come in here even when the GateMessageRecords are not of type 
                        // OriginalMessageRecord.
                        rec.SaveFlag = true;
                    }
                }
            }
        }
        public override void Upgrade(LoadableType typeInfo)
        {
            // Looks up the installed SaveAllRule in the default chain and turns it off, leaving
            // its behaviour to the user setting.
            RecorderRuleReader reader = new RecorderRuleReader(new RecorderRuleChain());
            LoadableType? type = reader.GetLoadableType(typeof(SaveAllRule).ToString());
            if (type.HasValue)
            {
                LoadByID(type.Value.InstanceID);
                Enabled = false;
                this.Update();
            }
            base.Upgrade(typeInfo);
        }
        public override void Install(LoadableType typeInfo)
        {
            // Installed disabled at order 90000, which runs before TrackRule at 100000 in the
            // default chain.
            Enabled = false;
            ExecutionOrder = 90000;
            Name = "SaveAll recorder rule";
            Description = "Saves all data. Enabled by SaveAllRule setting";
            Chain = new RecorderRuleChain();
            this.Update();

            base.Install(typeInfo);
        }
        #endregion

        #region Private Attributes
        private bool m_bEnabled = false;
        private bool m_bSettingRead = false;
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
