using Privitix.Reflection;
using WelmeRel.Import;

namespace WelmeRel.PointsOfInterest.Import
{
    /// <summary>
    /// Installable registers the plugin with the loader; the host loads the control from the
    /// virtual path below.
    /// </summary>
    [LoadableAttribute(Description="POI import plugin.", Installable=true)]
    public class ImportPlugin : ImportPluginBase
    {
        #region Properties
        
        /// <summary>
        /// Gets the name of the plugin
        /// </summary>
        public override string Name
        {
            get { return "Points of Interest"; }
        }

        /// <summary>
        /// Gets the uri to a local virtual file
        /// </summary>
        public override string VirtualASCXFilePath
        {
            get { return "~/Resources/ScriptPlugins/com.WelmeRel/PointsOfInterest/Import/ImportControl.ascx"; }
        }
        #endregion
    }
}
