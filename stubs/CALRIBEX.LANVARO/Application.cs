// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.Config;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Security.Principal;

namespace CALRIBEX.LANVARO
{
    public partial class Application
    {
        private static readonly AsyncLocal<CurrentUser> _user = new AsyncLocal<CurrentUser>();

        public Application()
        {
            var culture = string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? new CultureInfo("en-US") : CultureInfo.CurrentCulture;
            Configuration = new ApplicationConfiguration
            {
                API = new ApiConfiguration(),
                Environment = new EnvironmentConfiguration { ApplicationCulture = culture },
                Security = new SecurityConfiguration
                {
                    PasswordRequirements = new List<PasswordRequirement>
                    {
                        new PasswordRequirement { RegEx = ".{8,}", Description = "At least 8 characters" },
                        new PasswordRequirement { RegEx = "[0-9]", Description = "At least one digit" }
                    }
                }
            };
            Mapping = new ApplicationMappingConfiguration();
            Variables = new ApplicationVariables();
            ListenPath = "/";
            Current = this;
        }

        public ApplicationConfiguration Configuration { get; }

        public static Application Current { get; private set; }

        public bool HasModule<T>() where T : global::CALRIBEX.LANVARO.Module.Module => Mapping.Modules.IsRegistered<T>();

        /// <summary>The path the host listens on, with a leading and a trailing '/' (set by the HTTP host from its URL).</summary>
        public string ListenPath { get; set; }

        public DateTime LocalDateTime => DateTime.Now;

        public ApplicationMappingConfiguration Mapping { get; }

        public System.IO.DirectoryInfo ResolveDirectory(string location)
        {
            return new System.IO.DirectoryInfo(System.IO.Path.GetFullPath(location));
        }

        /// <summary>Reads `assembly/path` (lower-case assembly name, then the manifest resource name) of a registered assembly.</summary>
        public byte[] ResolveEmbeddedResource(string resource)
        {
            var index = resource.IndexOf('/');
            var assembly = index > 0 ? Mapping.Assembly.GetAssembly(resource.Substring(0, index)) : null;
            using (var stream = assembly?.GetManifestResourceStream(resource.Substring(index + 1)))
            {
                if (stream == null)
                {
                    throw new APIException(StatusCode.PATH_NOT_FOUND);
                }
                var buffer = new System.IO.MemoryStream();
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        public T ResolveModule<T>(bool required = false) where T : global::CALRIBEX.LANVARO.Module.Module
        {
            var module = Mapping.Modules.GetModule<T>();
            if (module == null && required)
            {
                throw new InvalidOperationException("Module not registered: " + typeof(T).FullName);
            }
            return module;
        }

        public string ResolveUrl() => ListenPath;

        /// <summary>`~/x` becomes ListenPath + `x`; other URLs stay as they are.</summary>
        public string ResolveUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return ListenPath;
            }
            return url.StartsWith("~/") ? ListenPath + url.Substring(2) : url;
        }

        /// <summary>The caller of the current request (set per request by the HTTP host); anonymous where none was set.</summary>
        public CurrentUser User
        {
            get => _user.Value ?? GetUser(null, null);
            set => _user.Value = value;
        }

        internal static CurrentUser GetUser(string accessToken, string deviceId) => CurrentUser.FromAccessToken(accessToken, deviceId);

        public ApplicationVariables Variables { get; }

        public static Version Version => typeof(Application).Assembly.GetName().Version;
    }

    public static class GenericExtensions
    {
        public static string ToCamelCase(this string value)
        {
            if (string.IsNullOrEmpty(value) || char.IsLower(value[0]))
            {
                return value;
            }
            return char.ToLowerInvariant(value[0]) + value.Substring(1);
        }
    }
}

namespace CALRIBEX.LANVARO.Output
{
    public static class Application
    {
        public static CALRIBEX.LANVARO.Application Current => CALRIBEX.LANVARO.Application.Current;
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
