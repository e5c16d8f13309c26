/*
 * Executes the _PushUpdatedUser system command. DoProcessSentence takes the user ID from a UserID
 * FRVAL, and Commit loads that user's full record and writes its static data into the
 * UserDataStore instance. Because SystemCmd rejects untrusted connections in Init, only trusted
 * connections reach these steps.
 */
using System;
using Privitix.Nmea;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Directory;
using Privitix.Functional.Linq;
using Privitix.Reflection;

namespace WelmeRel.Online.Command
{
    [Loadable(Installable = true, Description = "Pushes Updated User data to UserStaticDataPushPublisher subscribers")]
    public class PushUpdatedUserCmdExe : SystemCmd
    {
        public const string CommandName = "_PushUpdatedUser";

        int _iUserID = 0;

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL val = new FRVAL(sentence);

                if (val.IsName("UserID"))
                {
                    // A non-numeric value such as "abc" throws here, and TryParse has already set
                    // the ID to 0 by then.
                    if(!int.TryParse(val.Value, out _iUserID))
                        throw new ArgumentException(string.Format("UserID value {0} could not be parsed", val.Value));
                }
            }
        }

        public override void Commit()
        {
            // If no UserID sentence arrived, the lookup runs with ID 0.
            GateUserBag userBag = new GateUserReader().GetFullUsersByIDs(new int[] { _iUserID}, 0, 1).First();
            
            UserDataStore uds = UserDataStore.GetInstance();
            uds.UpdateStaticData(userBag.ToStaticBag());

            base.Commit();
        }
        
        public override void Begin()
        {
            
        }

        public override void Rollback()
        {
        }

        public override string Name
        {
            get
            {
                return CommandName;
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
