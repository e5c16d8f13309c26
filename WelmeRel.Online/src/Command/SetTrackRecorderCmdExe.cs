/*
 * Applies new track recorder settings for a user at the request of a trusted system connection.
 * DoProcessSentence gathers FRVAL name/value pairs. Commit loads the user named by parameter 0,
 * disconnects each device that user owns, then hands the pairs to the user's LifeTrackRecorder and
 * saves it.
 */
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Tracks;


namespace WelmeRel.Online.Command
{
    /*
     * This command is used to change TrackRecorder settings.
     * It first disconnects all devices, sets the new parameters and saves them.
     */
    [Loadable(Installable = true, Description = "Sets new paramaters for a user's trackrecorder.")]
    public class SetTrackRecorderCmdExe : SystemCmd
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        Dictionary<string, string> m_dicNewSettings = new Dictionary<string, string>();
        
        List<Sentence> m_listArguments = new List<Sentence>();

        public override void Begin()
        {

        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL val = new FRVAL(sentence);

                // Names are case-sensitive keys, and a repeated name keeps the last value.
                m_dicNewSettings[val.Name] = val.Value;
            }

            m_listArguments.Add(sentence);
        }

        public override void Rollback()
        {
        }

        public override void Commit()
        {      
            string userID = FRCMD.GetParameter(0);
            // int.Parse throws on a missing or non-numeric parameter, before any device is
            // disconnected.
            int userID_parsed = int.Parse(userID);
            GateUser targetUser = new GateUser();
            targetUser.LoadByID(userID_parsed);

            //Find all devices associated with targetUser
            Directory.DeviceReader deviceReader = new Directory.DeviceReader();
            List<Directory.DeviceBag> deviceBags = new List<Directory.DeviceBag>(deviceReader.GetByOwnerID(userID_parsed));

            //Disconnect all devices
            foreach (Directory.DeviceBag deviceBag in deviceBags)
            {
                // Disconnects run one per device. An exception from one stops the loop before the
                // settings are saved.
                WelmeRel.Online.Net.Direct.WelmeRelClientDirect.Execute(new Privitix.Nmea.Command.DisconnectDeviceCmdBuilder(deviceBag.ID));
            }

            TrackRecorder lifeTrackRecorder = targetUser.LifeTrackRecorder;
            
            //Set the parameters for the TrackRecorder
            lifeTrackRecorder.SetParameters(m_dicNewSettings);            
            // Update runs only after every disconnect call has returned.
            lifeTrackRecorder.Update();

            base.Commit();
        }

        public override string Name
        {
            get
            {
                return "_SetTrackRecorder";
            }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }
    }
}
