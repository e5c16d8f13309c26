/*
 * Works out a per-message distance for each gate message. It uses the message's Odometer record
 * when that value is zero or more, and falls back to the point-to-point distance from the last
 * valid point when it is negative.
 */
namespace WelmeRel.Online.PostProcessing
{
    class DeltaOdometerEvaluator : OdometerEvaluator
    {
        public override void EvaluateNext(Message.GateMessage gmOriginal)
        {
            // Reset first, so a message without an Odometer record reports zero distance and
            // leaves LastTPwithOdo unchanged.
            Distance = 0;
            Message.GateMessageRecord gmrOdo = gmOriginal.GetRecord("Odometer");
            Privitix.Geo.TrackPoint tp = gmOriginal.TrackPoint;
            if (gmrOdo != null)
            {
                double d = (double)gmrOdo.RecordData.Data;
                if (d >= 0)
                {
                    UseOdometer = true; // At least one record has odometer
                    Distance = d;
                }
                else
                {
                    if (LastTPwithOdo != null && tp != null && tp.Valid)
                    {
                        Distance  = LastTPwithOdo.Position.Distance(tp.Position);
                    }
                }
                if (LastTPwithOdo != null && tp != null && tp.Valid && Distance > 0)
                {
                    double time = (tp.UTC - LastTPwithOdo.UTC).TotalSeconds;
                    if (time != 0)
                    {
                        // An odometer step faster than 100 distance units per second is replaced
                        // by the point-to-point distance; for example, 5000 over 10 s gives 500.
                        if (Distance / time > 100)
                        {
                            Distance = LastTPwithOdo.Position.Distance(tp.Position);
                        }
                    }
                }
                if (tp != null && tp.Valid)
                {
                    LastTPwithOdo = tp;
                }
            }
        }
    }
}
