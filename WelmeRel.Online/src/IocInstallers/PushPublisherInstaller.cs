/*
 * Registers the open generic PushPublisherFactory<> for IPushPublisherFactory<> with the
 * Application lifestyle, so one registration serves every closed factory type the container is
 * asked for.
 */
using Privitix.Ioc;
using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Online.IocInstallers
{
    public class PushPublisherInstaller : IIocInstaller
    {
        #region IIocInstaller implementation

        public void Install(IIocContainer container, IIocConfigurationStore configurationStore)
        {
			// The factory implementation (class).
			container.Register(typeof(IPushPublisherFactory<>), typeof(PushPublisherFactory<>), LifeStyle.Application);
		}

        #endregion
    }
}
