/*
 * Builds the _PostProcessor command that PostProcessorCmdExe executes; beyond the name, only the
 * route to the target device is set.
 */
using WelmeRel.Online.Command;
using Privitix.Nmea;
using Privitix.DAO;

namespace WelmeRel.Online.PostProcessing
{
    // PostProcessorCmdBuilder
    public class PostProcessorCmdBuilder : FRCMD 
    {
        // PostProcessorCmdBuilder
        public PostProcessorCmdBuilder(ROUTE route) 
            : base(null, "_PostProcessor", ParameterType.Inline)
        {
            SetRoute(route);
        }
    }
}
