using System;
using Privitix.Geo;

namespace WelmeRel.Jalneria
{
    //This message is sent, normally accompanied with a 4140 position rmc
    //to register the status of some buttons or alarms.
    //41 Button A, Emergency SOS report
    //31,50,51,52,53 the same thing with input 1,2,3,4,5
    //Tot=0x9999
    //10 GPS hand setting command acknowledge
    //11 GPS hand clear command acknowledge
    //16 Device low voltage alarm report
    //17 Overspeed alarm
    //18 Move alarm
    //19 Go beyond range alarm (agreed time)
    //21 Device GPS antenna cut alarm  
    //22 GPS recover
    //50 ButtonB
    //51 ButtonC
    //80 Device power cut off alarm   
    //82 Device deviates from traveling alarm   
    public class JalneriaTcpAlarms : JalneriaTcpBase
    {
        public JalneriaTcpAlarms(JalneriaTcpSentence sen)
            : base(sen)
        { }

        public static bool IsAlarms(JalneriaTcpSentence sen)
        {
            return sen != null && sen.Command == 0x9999; //39321
        }

        protected override Privitix.Nmea.Sentence BuildSentence()
        {
            throw new NotImplementedException("JalneriaTcpAlarms.BuildSentence() The method or operation is not implemented.");
        }

        protected override void ParseSentence(Privitix.Nmea.Sentence sentence)
        {
            JalneriaTcpSentence sen = sentence as JalneriaTcpSentence;
            if (!IsAlarms(sen))
                throw new FormatException(string.Format("Not Jalneria Alarms 0x9999 {0}", sentence));
            
            try
            {
                // The first data byte is the alarm code and the rest, if any, is an RMC record.
                if (sen.Data.Length > 1)
                {
                    //GPS record (First byte is the status)
                    ParseRMC(sen.Data, 1, sen.Data.Length -1);
                }
                else
                {
                    //Create an empty track point to update the clients last seen
                    SetTrackPoint(new Privitix.Geo.TrackPoint(null, null, DateTime.UtcNow, false));
                }
                // These resets run after ParseRMC, so the alarm code below decides SOS and
                // LowBattery, not the I/O bits of the record.
                AddStatus("LowBattery", false); //Always reset...
                AddStatus("SOS", false); //Always reset...
                int iStatus = sen.Data[0];
                // Codes not listed leave only the reset values and whatever the RMC record gave.
                switch (iStatus)
                {
                    case 1:
                        AddStatus("SOS", true);
                        AddStatus("Input1", true);
                        break;
                    // ASCII digit codes 49 to 53 clear the state that the raw values 1 to 5 set.
                    case 49: //No = ASCII(1)
                        AddStatus("SOS", false);
                        AddStatus("Input1", false);
                        break;
                    case 2:
                        AddStatus("ButtonB", true);
                        AddStatus("Input2", true);
                        break;
                    case 50: //No = ASCII(2)
                        AddStatus("ButtonB", false);
                        AddStatus("Input2", false);
                        break;
                    case 3:
                        AddStatus("ButtonC", true);
                        AddStatus("Input3", true);
                        break;
                    case 51: //No = ASCII(3)
                        AddStatus("ButtonC", false);
                        AddStatus("Input3", false);
                        break;
                    case 4:
                        AddStatus("Input4", true);
                        break;
                    case 52: //No = ASCII(4)
                        AddStatus("Input4", false);
                        break;
                    case 5:
                        AddStatus("Input5", true);
                        break;
                    case 53: //No = ASCII(5)
                        AddStatus("Input5", false);
                        break;
                    case 16:
                        AddStatus("LowBattery", true);
                        break;
                    case 17:
                        AddStatus("Overspeed", true);
                        break;
                    case 18:
                        AddStatus("Movement", true);
                        break;
                    case 19:
                        AddStatus("Geofence", true);
                        break;
                    case 21:
                        AddStatus("GpsBlind", true);
                        break;
                    case 22:
                        AddStatus("GpsBlind", false);
                        break;
                    case 80:
                        AddStatus("ExternalPowerCut", true);
                        break;
                    case 82:
                        AddStatus("VeerReport", true);
                        break;
                }
            }
            catch (Exception exc)
            {
                throw new FormatException(string.Format("Not a Jalneria report {0}", sentence), exc);
            }
        }

    }
}
