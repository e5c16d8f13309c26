/*
 * Registers TimeZoneManager as the transient implementation of ITimeZoneProvider; the
 * configuration store is not used.
 */
using Privitix.Ioc;
using Privitix.Localization;

namespace WelmeRel.Online.IocInstallers
{
    public class LocalizationInstaller : IIocInstaller
    {
        #region IIocInstaller implementation

        public void Install(IIocContainer container, IIocConfigurationStore configurationStore)
        {
			container.Register<ITimeZoneProvider, TimeZoneManager>(LifeStyle.Transient);
        }

        #endregion
    }
}
