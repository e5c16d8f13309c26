/*
 * Registers the view, event-expression-evaluator and gate-user data adapters against their
 * interfaces with the transient lifestyle. Install is handed a configuration store but does not
 * read it.
 */
using Privitix.Ioc;
using WelmeRel.Online.DataAdapters;

namespace WelmeRel.Online.IocInstallers
{
    public class DataAdapterInstaller : IIocInstaller
    {
        #region IIocInstaller implementation

        public void Install(IIocContainer container, IIocConfigurationStore configurationStore)
        {
			container.Register<IViewDataAdapter, ViewDataAdapter>(LifeStyle.Transient);
			container.Register<IEventExpressionEvaluatorDataAdapter, EventExpressionEvaluatorDataAdapter>(LifeStyle.Transient);
			container.Register<IGateUserDataAdapter, GateUserDataAdapter>(LifeStyle.Transient);
        }

        #endregion
    }
}
