// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.EntityServices.MQL;
using CALRIBEX.LANVARO.Security;

namespace CALRIBEX.LANVARO.Mapping
{
    /// <summary>How a request reaches an Api: regex routes, then path prefixes, then extensions, then the default path.</summary>
    public class ApiRoute
    {
        public Type ApiType { get; set; }

        public string Pattern { get; set; }
    }

    public class ApiMapping
    {
        private readonly List<WebSocketConfigurationItem> _sockets = new List<WebSocketConfigurationItem>();

        public List<ApiRoute> Regexes { get; } = new List<ApiRoute>();

        public List<ApiRoute> Paths { get; } = new List<ApiRoute>();

        public List<ApiRoute> Extensions { get; } = new List<ApiRoute>();

        public Type DefaultApi { get; private set; }

        public void RegisterApiByDefaultPath<T>() where T : Api => DefaultApi = typeof(T);

        public void RegisterApiByExtension<T>(string extension) where T : Api => Extensions.Add(new ApiRoute { ApiType = typeof(T), Pattern = "." + extension.TrimStart('.') });

        public void RegisterApiByPath<T>(string path, bool flag) where T : Api => Paths.Add(new ApiRoute { ApiType = typeof(T), Pattern = path.TrimStart('/') });

        public void RegisterApiByRegex<T>(string name, string regex) where T : Api => Regexes.Add(new ApiRoute { ApiType = typeof(T), Pattern = regex });

        public void RegisterSocket<T>(string name) => RegisterSocket<T>(name, false);

        /// <summary>Registers a socket; with <paramref name="flag"/> true anonymous callers may use it.</summary>
        public void RegisterSocket<T>(string name, bool flag)
        {
            var methods = typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(i => i.DeclaringType != typeof(object) && !i.IsSpecialName);
            _sockets.Add(new WebSocketConfigurationItem { Name = name, Type = typeof(T), AllowAnonymous = flag, Methods = methods.Select(i => i.Name).Distinct().ToList() });
        }

        public IEnumerable<WebSocketConfigurationItem> Sockets => _sockets.AsReadOnly();
    }

    public class ApplicationMappingConfiguration
    {
        public ApiMapping API { get; } = new ApiMapping();

        public ApplicationProcessMapping Application { get; } = new ApplicationProcessMapping();

        public AssemblyMapping Assembly { get; } = new AssemblyMapping();

        public BrandingMapping Branding { get; } = new BrandingMapping();

        public ModelMapping Model { get; } = new ModelMapping();

        public ModuleMapping Modules { get; }

        public MQLMapping MQL { get; } = new MQLMapping();

        public SecurityMapping Security { get; } = new SecurityMapping();

        public SettingsMapping Settings { get; } = new SettingsMapping();

        public StatisticsMapping Statistics { get; } = new StatisticsMapping();

        public UIMapping UI { get; } = new UIMapping();

        public ApplicationMappingConfiguration()
        {
            Modules = new ModuleMapping(this);
        }
    }

    public class AppLogo
    {
        public int Height { get; set; }

        public string Url { get; set; }

        public int Width { get; set; }
    }

    public class AssemblyInformation
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }

    /// <summary>The assemblies of the registered modules, found by their lower-case name.</summary>
    public class AssemblyMapping
    {
        private readonly List<Assembly> _assemblies = new List<Assembly>();

        public void RegisterAssembly(Assembly assembly)
        {
            if (!_assemblies.Contains(assembly))
            {
                _assemblies.Add(assembly);
            }
        }

        public Assembly GetAssembly(string name) => _assemblies.FirstOrDefault(i => string.Equals(i.GetName().Name, name, StringComparison.OrdinalIgnoreCase));

        public IEnumerable<AssemblyInformation> GetAssemblyInformation() => _assemblies.Select(i => new AssemblyInformation { Name = i.GetName().Name, Version = ReflectionHelper.GetVersionString(i) }).ToList();
    }

    public class BrandingMapping
    {
        private readonly List<AppLogo> _logos = new List<AppLogo>();
        private readonly List<IconLibrary> _iconLibraries = new List<IconLibrary>();
        private string _favicon;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddEmbeddedAppLogo(string resource, int width, int height)
        {
            _logos.Add(new AppLogo { Url = GetUrl(System.Reflection.Assembly.GetCallingAssembly(), resource), Width = width, Height = height });
        }

        public IEnumerable<AppLogo> GetAppLogos() => _logos.AsReadOnly();

        public string GetFavicon() => _favicon;

        public IEnumerable<IconLibrary> GetIconLibraries() => _iconLibraries.AsReadOnly();

        public string Name { get; set; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetDefaultEmbeddedIconLibrary(string resource)
        {
            SetIconLibrary("default", GetUrl(System.Reflection.Assembly.GetCallingAssembly(), resource));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetEmbeddedFavicon(string resource)
        {
            _favicon = GetUrl(System.Reflection.Assembly.GetCallingAssembly(), resource);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetEmbeddedIconLibrary(string name, string resource)
        {
            SetIconLibrary(name, GetUrl(System.Reflection.Assembly.GetCallingAssembly(), resource));
        }

        public string ShortName { get; set; }

        private void SetIconLibrary(string name, string url)
        {
            _iconLibraries.RemoveAll(i => i.Name == name);
            _iconLibraries.Add(new IconLibrary { Name = name, Url = url });
        }

        private static string GetUrl(Assembly assembly, string resource) => MappingStore.GetEmbeddedResourceUrl(assembly, resource.StartsWith("~/") ? resource : "~/" + resource);

        public class IconLibrary
        {
            public string Name { get; set; }

            public string Url { get; set; }
        }
    }

    public class Link
    {
        public string Label { get; set; }

        public string Url { get; set; }
    }

    public class MappingException : System.Exception
    {
        public MappingException(string message) : base(message)
        {
        }
    }

    /// <summary>The registered modules: each is created once, added, then applied.</summary>
    public class ModuleMapping
    {
        private readonly ApplicationMappingConfiguration _mapping;
        private readonly List<global::CALRIBEX.LANVARO.Module.Module> _modules = new List<global::CALRIBEX.LANVARO.Module.Module>();

        public ModuleMapping(ApplicationMappingConfiguration mapping)
        {
            _mapping = mapping;
        }

        public IEnumerable<global::CALRIBEX.LANVARO.Module.Module> ActiveModules => _modules.AsReadOnly();

        public T GetModule<T>() where T : global::CALRIBEX.LANVARO.Module.Module => _modules.OfType<T>().FirstOrDefault();

        public bool IsRegistered<T>() where T : global::CALRIBEX.LANVARO.Module.Module => GetModule<T>() != null;

        public T RegisterModule<T>() where T : global::CALRIBEX.LANVARO.Module.Module, new()
        {
            var module = GetModule<T>();
            if (module == null)
            {
                module = new T();
                _modules.Add(module);
                _mapping.Assembly.RegisterAssembly(typeof(T).Assembly);
                module.Apply(_mapping);
            }
            return module;
        }
    }

    /// <summary>The MQL operators: each under its names, for the types it was registered for.</summary>
    public class MQLMapping
    {
        private readonly List<MQLOperator> _operators = new List<MQLOperator>();

        public IEnumerable<MQLOperator> GetConfiguration() => _operators.AsReadOnly();

        public MQLOperatorRegistration RegisterOperator<T>(params string[] names)
        {
            var item = new MQLOperator { Name = typeof(T).Name.ToCamelCase(), Names = names.ToList() };
            _operators.Add(item);
            return new MQLOperatorRegistration(item);
        }
    }

    public class MQLOperatorRegistration
    {
        private readonly MQLOperator _operator;

        public MQLOperatorRegistration(MQLOperator item)
        {
            _operator = item;
        }

        public MQLOperatorRegistration AddType<T>()
        {
            _operator.Types.Add(typeof(T).Name.ToLower());
            return this;
        }
    }

    public class SecurityMapping
    {
        public IEnumerable<UserProfileInformation> GetAccessPolicies()
        {
            return UserProfileInformation.FromAccounts();
        }
    }

    /// <summary>Settings per group; the stand-in has no registered settings, so this is empty.</summary>
    public class SettingsMapping
    {
        public Dictionary<string, Dictionary<string, object>> GetAllSettings() => new Dictionary<string, Dictionary<string, object>>();
    }

    public class UIMapping
    {
        public bool Debug { get; set; }
    }
}
