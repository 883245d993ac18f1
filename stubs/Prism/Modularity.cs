// Stand-in for Prism 4 (Microsoft.Practices.Prism.Modularity): the module catalog and the module contract.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public interface IModuleCatalog
    {
        /// <summary>The module types in the order they are initialized (a module after the ones it depends on).</summary>
        IEnumerable<Type> Modules { get; }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<KeyValuePair<Type, string[]>> _modules = new List<KeyValuePair<Type, string[]>>();

        /// <summary>Adds a module; dependsOn names (type names) of modules to initialize before it.</summary>
        public ModuleCatalog AddModule(Type moduleType, params string[] dependsOn)
        {
            _modules.Add(new KeyValuePair<Type, string[]>(moduleType, dependsOn ?? new string[0]));
            return this;
        }

        public IEnumerable<Type> Modules
        {
            get
            {
                List<Type> ordered = new List<Type>();
                foreach (KeyValuePair<Type, string[]> module in _modules)
                    Visit(module, ordered);
                return ordered;
            }
        }

        private void Visit(KeyValuePair<Type, string[]> module, List<Type> ordered)
        {
            if (ordered.Contains(module.Key))
                return;
            foreach (string name in module.Value)
                foreach (KeyValuePair<Type, string[]> dependency in _modules.Where(m => m.Key.Name == name))
                    Visit(dependency, ordered);
            ordered.Add(module.Key);
        }
    }
}
