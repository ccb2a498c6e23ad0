// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.API.Request;
using CALRIBEX.LANVARO.EntityServices.MQL;
using CALRIBEX.LANVARO.Model.ImageProcessing;
using CALRIBEX.LANVARO.Config;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Mapping.Schema;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Security;
using CALRIBEX.LANVARO.Security.Principal;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.Mapping
{
    public class ApiMapping
    {
        public void RegisterApiByDefaultPath<T>() where T : Api
        {
            throw new NotImplementedException();
        }

        public void RegisterApiByExtension<T>(string extension) where T : Api
        {
            throw new NotImplementedException();
        }

        public void RegisterApiByPath<T>(string path, bool flag) where T : Api
        {
            throw new NotImplementedException();
        }

        public void RegisterApiByRegex<T>(string name, string regex) where T : Api
        {
            throw new NotImplementedException();
        }

        public void RegisterSocket<T>(string name)
        {
            throw new NotImplementedException();
        }

        public void RegisterSocket<T>(string name, bool flag)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<WebSocketConfigurationItem> Sockets { get; set; }
    }

    public class ApplicationMappingConfiguration
    {
        public ApiMapping API { get; set; }

        public ApplicationProcessMapping Application { get; set; }

        public AssemblyMapping Assembly { get; set; }

        public BrandingMapping Branding { get; set; }

        public ModelMapping Model { get; set; }

        public ModuleMapping Modules { get; set; }

        public MQLMapping MQL { get; set; }

        public SecurityMapping Security { get; set; }

        public SettingsMapping Settings { get; set; }

        public StatisticsMapping Statistics { get; set; }

        public UIMapping UI { get; set; }
    }

    public class AppLogo
    {
        public int Height { get; set; }

        public string Url { get; set; }

        public int Width { get; set; }
    }

    public class AssemblyInformation
    {

    }

    public class AssemblyMapping
    {
        public Assembly GetAssembly(string name)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<AssemblyInformation> GetAssemblyInformation()
        {
            throw new NotImplementedException();
        }
    }

    public class BrandingMapping
    {
        public void AddEmbeddedAppLogo(string resource, int width, int height)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<AppLogo> GetAppLogos()
        {
            throw new NotImplementedException();
        }

        public string GetFavicon()
        {
            throw new NotImplementedException();
        }

        public IEnumerable<IconLibrary> GetIconLibraries()
        {
            throw new NotImplementedException();
        }

        public string Name { get; set; }

        public void SetDefaultEmbeddedIconLibrary(string resource)
        {
            throw new NotImplementedException();
        }

        public void SetEmbeddedFavicon(string resource)
        {
            throw new NotImplementedException();
        }

        public void SetEmbeddedIconLibrary(string name, string resource)
        {
            throw new NotImplementedException();
        }

        public string ShortName { get; set; }

        public class IconLibrary
        {
            public string Name { get; set; }
    
            public string Url { get; set; }
        }
    }

    public class Link
    {
        public Link()
        {
        }

        public string Label { get; set; }

        public string Url { get; set; }
    }

    public class MappingException : System.Exception
    {
        public MappingException(string message) : base(message)
        {
        }
    }

    public class ModuleMapping
    {
        public IEnumerable<global::CALRIBEX.LANVARO.Module.Module> ActiveModules { get; set; }

        public T GetModule<T>() where T : global::CALRIBEX.LANVARO.Module.Module
        {
            throw new NotImplementedException();
        }

        public bool IsRegistered<T>() where T : global::CALRIBEX.LANVARO.Module.Module
        {
            throw new NotImplementedException();
        }

        public T RegisterModule<T>() where T : global::CALRIBEX.LANVARO.Module.Module, new()
        {
            throw new NotImplementedException();
        }
    }

    public class MQLMapping
    {
        public IEnumerable<MQLOperator> GetConfiguration()
        {
            throw new NotImplementedException();
        }

        public MQLOperatorRegistration RegisterOperator<T>(params string[] names)
        {
            throw new NotImplementedException();
        }
    }

    public class MQLOperatorRegistration
    {
        public MQLOperatorRegistration AddType<T>()
        {
            throw new NotImplementedException();
        }
    }

    public class SecurityMapping
    {
        public IEnumerable<UserProfileInformation> GetAccessPolicies()
        {
            return UserProfileInformation.FromAccounts();
        }
    }

    public class SettingsMapping
    {
        public Dictionary<string, Dictionary<string, object>> GetAllSettings()
        {
            throw new NotImplementedException();
        }
    }

    public class UIMapping
    {
        public bool Debug { get; set; }
    }
}
