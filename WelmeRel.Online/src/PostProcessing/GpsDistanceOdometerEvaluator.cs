/*
 * Odometer evaluator that sets Distance to 0 for every message, ignoring the message content.
 */
using WelmeRel.Online.Message;
using WelmeRel.Tracks;
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing
{
    class GpsDistanceOdometerEvaluator : OdometerEvaluator
    {
       public override void EvaluateNext(GateMessage gmOriginal)
       {
           Distance = 0;
       }
    }
}
