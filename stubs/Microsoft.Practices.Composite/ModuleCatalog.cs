// Stand-in for Composite WPF v2's module catalog (Microsoft.Practices.Composite.Modularity), written from the
// project's calls: modules added by name and type, or found in the assemblies of a folder by their [Module] and
// [ModuleDependency] attributes, validated and put in dependency order. Touches no WPF type.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;

namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>A module of the catalog: its name, its type's assembly-qualified name and the modules it needs.</summary>
    public class ModuleInfo
    {
        public ModuleInfo(string moduleName, string moduleType, params string[] dependsOn)
        {
            ModuleName = moduleName;
            ModuleType = moduleType;
            DependsOn = new Collection<string>(new List<string>(dependsOn ?? new string[0]));
        }

        public string ModuleName { get; set; }

        public string ModuleType { get; set; }

        public Collection<string> DependsOn { get; private set; }

        /// <summary>The type itself when the catalog found it in a loaded assembly.</summary>
        internal Type Type { get; set; }

        internal bool IsInitialized { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }

        void AddModule(ModuleInfo moduleInfo);

        /// <summary>Loads the catalog's modules and checks names and dependencies.</summary>
        void Initialize();
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();
        private bool _isLoaded;

        public IEnumerable<ModuleInfo> Modules
        {
            get { return _modules.ToArray(); }
        }

        public virtual void AddModule(ModuleInfo moduleInfo)
        {
            _modules.Add(moduleInfo);
        }

        public ModuleCatalog AddModule(string moduleName, string moduleType, params string[] dependsOn)
        {
            AddModule(new ModuleInfo(moduleName, moduleType, dependsOn));
            return this;
        }

        public virtual void Initialize()
        {
            if (!_isLoaded)
            {
                InnerLoad();
                _isLoaded = true;
            }
            InLoadOrder(_modules);
        }

        /// <summary>Adds the modules the catalog finds by itself; the plain catalog has only the added ones.</summary>
        protected virtual void InnerLoad()
        {
        }

        /// <summary>
        /// The modules ordered so that each comes after the modules it depends on (otherwise in catalog order).
        /// A duplicate name, a missing dependency or a dependency cycle throws.
        /// </summary>
        internal static List<ModuleInfo> InLoadOrder(IEnumerable<ModuleInfo> modules)
        {
            var byName = new Dictionary<string, ModuleInfo>();
            var all = new List<ModuleInfo>(modules);
            foreach (ModuleInfo module in all)
            {
                if (byName.ContainsKey(module.ModuleName))
                {
                    throw new InvalidOperationException(string.Format("A module named '{0}' is in the catalog more than once.", module.ModuleName));
                }
                byName.Add(module.ModuleName, module);
            }

            var ordered = new List<ModuleInfo>();
            var visiting = new HashSet<string>();
            foreach (ModuleInfo module in all)
            {
                Visit(module, byName, visiting, ordered);
            }
            return ordered;
        }

        private static void Visit(ModuleInfo module, Dictionary<string, ModuleInfo> byName, HashSet<string> visiting, List<ModuleInfo> ordered)
        {
            if (ordered.Contains(module))
            {
                return;
            }
            if (!visiting.Add(module.ModuleName))
            {
                throw new InvalidOperationException(string.Format("The dependencies of module '{0}' form a cycle.", module.ModuleName));
            }
            foreach (string dependency in module.DependsOn)
            {
                ModuleInfo required;
                if (!byName.TryGetValue(dependency, out required))
                {
                    throw new InvalidOperationException(string.Format("Module '{0}' depends on module '{1}', which is not in the catalog.", module.ModuleName, dependency));
                }
                Visit(required, byName, visiting, ordered);
            }
            visiting.Remove(module.ModuleName);
            ordered.Add(module);
        }
    }

    /// <summary>
    /// A catalog that also holds the module classes of the assemblies in <see cref="ModulePath"/>: every
    /// non-abstract IModule class, named by its [Module] attribute (else by its type name), depending on the
    /// modules of its [ModuleDependency] attributes.
    /// </summary>
    public class DirectoryModuleCatalog : ModuleCatalog
    {
        /// <summary>The assemblies loaded from the folder by name: a type named with its assembly (Type.GetType) finds them.</summary>
        private readonly Dictionary<string, Assembly> _loaded = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        public string ModulePath { get; set; }

        protected override void InnerLoad()
        {
            if (string.IsNullOrEmpty(ModulePath))
            {
                throw new InvalidOperationException("The ModulePath of the module catalog is not set.");
            }
            if (!Directory.Exists(ModulePath))
            {
                throw new InvalidOperationException(string.Format("The module directory '{0}' does not exist.", ModulePath));
            }

            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                Assembly loaded;
                return _loaded.TryGetValue(new AssemblyName(args.Name).Name, out loaded) ? loaded : null;
            };
            var scanned = new HashSet<Assembly>();
            string[] files = Directory.GetFiles(ModulePath, "*.dll");
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
            {
                Assembly assembly = LoadAssembly(file);
                if (assembly != null)
                {
                    _loaded[assembly.GetName().Name] = assembly;
                }
                if (assembly == null || !scanned.Add(assembly) || !ReferencesModuleContract(assembly))
                {
                    continue;
                }
                foreach (Type type in GetLoadableTypes(assembly))
                {
                    if (type != null && IsModuleClass(type))
                    {
                        AddModule(CreateModuleInfo(type));
                    }
                }
            }
        }

        /// <summary>Only an assembly built against IModule can hold module classes.</summary>
        private static bool ReferencesModuleContract(Assembly assembly)
        {
            string contract = typeof(IModule).Assembly.GetName().Name;
            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                if (reference.Name == contract)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A type whose fields or base cannot be loaded here (e.g. WPF types under Mono) is no module.</summary>
        private static bool IsModuleClass(Type type)
        {
            try
            {
                return type.IsClass && !type.IsAbstract && typeof(IModule).IsAssignableFrom(type);
            }
            catch (TypeLoadException)
            {
                return false;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// The assembly of the file: the one already loaded under its name (e.g. beside the program), else the
        /// file itself. Native and other non-.NET files give null.
        /// </summary>
        private static Assembly LoadAssembly(string file)
        {
            AssemblyName name;
            try
            {
                name = AssemblyName.GetAssemblyName(file);
            }
            catch (BadImageFormatException)
            {
                return null;
            }
            foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (string.Equals(loaded.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return loaded;
                }
            }
            try
            {
                return Assembly.Load(new AssemblyName(name.FullName));
            }
            catch (FileNotFoundException)
            {
                return Assembly.LoadFrom(file);
            }
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types;
            }
        }

        private static ModuleInfo CreateModuleInfo(Type type)
        {
            string name = type.Name;
            var dependsOn = new List<string>();
            foreach (object attribute in type.GetCustomAttributes(false))
            {
                if (attribute is ModuleAttribute && !string.IsNullOrEmpty(((ModuleAttribute)attribute).ModuleName))
                {
                    name = ((ModuleAttribute)attribute).ModuleName;
                }
                else if (attribute is Prism.Modularity.ModuleAttribute && !string.IsNullOrEmpty(((Prism.Modularity.ModuleAttribute)attribute).ModuleName))
                {
                    name = ((Prism.Modularity.ModuleAttribute)attribute).ModuleName;
                }
                else if (attribute is ModuleDependencyAttribute)
                {
                    dependsOn.Add(((ModuleDependencyAttribute)attribute).ModuleName);
                }
                else if (attribute is Prism.Modularity.ModuleDependencyAttribute)
                {
                    dependsOn.Add(((Prism.Modularity.ModuleDependencyAttribute)attribute).ModuleName);
                }
            }
            return new ModuleInfo(name, type.AssemblyQualifiedName, dependsOn.ToArray()) { Type = type };
        }
    }
}
