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

namespace CALRIBEX.LANVARO
{
    public partial class Application
    {
        public ApplicationConfiguration Configuration { get; set; }

        public static Application Current { get; set; }

        public bool HasModule<T>() where T : global::CALRIBEX.LANVARO.Module.Module
        {
            throw new NotImplementedException();
        }

        public string ListenPath { get; set; }

        public DateTime LocalDateTime { get; set; }

        public ApplicationMappingConfiguration Mapping { get; set; }

        public System.IO.DirectoryInfo ResolveDirectory(string location)
        {
            throw new NotImplementedException();
        }

        public byte[] ResolveEmbeddedResource(string resource)
        {
            throw new NotImplementedException();
        }

        public T ResolveModule<T>(bool required = false) where T : global::CALRIBEX.LANVARO.Module.Module
        {
            throw new NotImplementedException();
        }

        public string ResolveUrl()
        {
            throw new NotImplementedException();
        }

        public string ResolveUrl(string url)
        {
            throw new NotImplementedException();
        }

        public CurrentUser User { get; set; }

        public ApplicationVariables Variables { get; set; }

        public static Version Version { get; set; }
    }

    public static class GenericExtensions
    {
        public static string ToCamelCase(this string value)
        {
            throw new NotImplementedException();
        }
    }
}

namespace CALRIBEX.LANVARO.Output
{
    public static class Application
    {
        public static CALRIBEX.LANVARO.Application Current { get; set; }
    }
}

namespace CALRIBEX.LANVARO.Module
{
    public abstract class Module
    {
        public virtual void Apply(ApplicationMappingConfiguration mapping)
        {
        }
    }
}
