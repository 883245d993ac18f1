using System;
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
            // The page DriveMacrosView is registered here (_container.RegisterType<object,
            // DriveMacrosView>(...)) once that view exists; it does not yet, so nothing is
            // registered.
        }
    }
}
