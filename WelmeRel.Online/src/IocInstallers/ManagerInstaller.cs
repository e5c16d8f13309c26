/*
 * Registers UserTagManager as the IUserTagManager service with the Application lifestyle, unlike
 * the transient registrations in most sibling installers.
 */
using Privitix.Ioc;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.IocInstallers
{
    public class ManagerInstaller : IIocInstaller
    {
        #region IIocInstaller implementation

        public void Install(IIocContainer container, IIocConfigurationStore configurationStore)
        {
			container.Register<IUserTagManager, UserTagManager>(LifeStyle.Application);
        }

        #endregion
    }
}
