using System;
using MCComposer.Views;
using Microsoft.Practices.Prism.Modularity;
using Unity;

namespace MCComposer
{
    /// <summary>
    /// Prism module of the composer: registers the composer's page with the container under its
    /// navigation key.
    /// </summary>
    public class MCComposerModule : IModule
    {
        private readonly IUnityContainer _container;

        public MCComposerModule(IUnityContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            _container = container;
        }

        public void Initialize()
        {
            // No page key names this page anywhere: it is registered under its class name.
            _container.RegisterType<object, DriveMacrosView>("DriveMacrosView");
        }
    }
}
