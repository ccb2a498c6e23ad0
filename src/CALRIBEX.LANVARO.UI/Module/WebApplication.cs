/*
 * Keeps the registries the UI layer reads at request time: application names mapped to manifest
 * sources with a default fallback, and named JavaScript modules. Each module is an ordered
 * resource list plus an optional boot script. Names are lower-cased on registration and lookup, so
 * matching ignores case. HtmlRenderer checks applications here, and JavascriptModuleRenderer reads
 * module resources and boot scripts here. Apply registers the "vue-website" module and the
 * manifest and .mjs routes.
 */
using System.Collections.Generic;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.MQL;
using CALRIBEX.LANVARO.UI.API;

namespace CALRIBEX.LANVARO.UI.Module
{
    public class JavascriptModule
    {
        private string _bootScript;
        private List<string> _resources = new List<string>();

        /// <summary>
        /// Duplicates are skipped, so a resource's first insertion fixes its position. That order
        /// is the order in which JavascriptModuleRenderer joins them.
        /// </summary>
        public JavascriptModule AddResource(string resource)
        {
            if (!this._resources.Contains(resource))
            {
                this._resources.Add(resource);
            }

            return this;
        }

        public JavascriptModule SetBootScript(string resource)
        {
            // A later call replaces the earlier boot script.
            this._bootScript = resource;
            return this;
        }

        internal string GetBootScript() => this._bootScript;

        internal IEnumerable<string> GetResources() => this._resources.AsReadOnly();
    }

    public class WebApplication : CALRIBEX.LANVARO.Module.Module
    {
        public const string DEFAULT_APPLICATION_NAME = "lanvaro";

        private Dictionary<string, string> _applications = new Dictionary<string, string>();
        private Dictionary<string, JavascriptModule> _javascriptModules = new Dictionary<string, JavascriptModule>();
        private string _defaultManifest;

        public bool HasApplication(string name)
        {
            // Because GetApplication falls back to the default manifest, this returns true for
            // every name once a non-empty default is registered.
            return !string.IsNullOrEmpty(this.GetApplication(name));
        }

        public string GetApplication(string name)
        {
            // A null or empty name resolves to the default manifest, just as an unknown name does.
            // The default is itself null until RegisterDefaultApplication is called.
            if (string.IsNullOrEmpty(name))
            {
                return this._defaultManifest;
            }

            name = name.ToLower();

            if (this._applications.ContainsKey(name))
            {
                return this._applications[name];
            }

            return this._defaultManifest;
        }

        public WebApplication RegisterDefaultApplication(string source)
        {
            this._defaultManifest = source;

            return this;
        }

        public WebApplication RegisterApplication(string name, string source)
        {
            name = name.ToLower();

            // Re-registering a name replaces its source, so the last registration wins.
            if (this._applications.ContainsKey(name))
            {
                this._applications[name] = source;
            }
            else
            {
                this._applications.Add(name, source);
            }

            return this;
        }

        public JavascriptModule RegisterJavascriptModule(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                // Chaining AddResource onto a call made with an empty name throws
                // NullReferenceException.
                return null;
            }

            name = name.ToLower();

            // Returns the existing module for a repeated name, so several callers can add
            // resources to one module.
            if (this._javascriptModules.ContainsKey(name))
            {
                return this._javascriptModules[name];
            }

            var m = new JavascriptModule();

            this._javascriptModules.Add(name, m);

            return m;
        }

        internal IEnumerable<string> GetJavascriptModules()
        {
            return this._javascriptModules.Keys;
        }

        public IEnumerable<string> GetJavascriptModuleResources(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                name = name.ToLower();

                if (this._javascriptModules.ContainsKey(name))
                {
                    return this._javascriptModules[name].GetResources();
                }
            }

            // A fresh empty list is returned for unknown or empty names.
            return new List<string>();
        }

        public string GetBootScript(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                name = name.ToLower();

                if (this._javascriptModules.ContainsKey(name))
                {

                    return this._javascriptModules[name].GetBootScript();
                }
            }

            return null;
        }

        public override void Apply(ApplicationMappingConfiguration mapping)
        {
            // The boot script answers requests for "vue-website", and the six resources, in this
            // order, make up "vue-website.lib".
            this.RegisterJavascriptModule("vue-website")
                .SetBootScript("calribex.lanvaro.ui/js/boot/vue-website.js")
                .AddResource("calribex.lanvaro.ui/js/extensions/string.js")
                .AddResource("calribex.lanvaro.ui/js/extensions/date.js")
                .AddResource("calribex.lanvaro.ui/js/extensions/array.js")
                .AddResource("calribex.lanvaro.ui/js/module/utilities.js")
                .AddResource("calribex.lanvaro.ui/js/module/resourceloader.js")
                .AddResource("calribex.lanvaro.ui/js/module/vueloader.js");

            // api extensions

            mapping.API.RegisterApiByRegex<ManifestRenderer>("manifest", "assets\\/.*\\.manifest$");
            // The regex above matches paths such as "assets/lanvaro.manifest", which HtmlRenderer
            // links. The "mjs" extension routes script URLs like "~/lanvaro.lib.mjs" to
            // JavascriptModuleRenderer.
            mapping.API.RegisterApiByExtension<JavascriptModuleRenderer>("mjs");

            // mql extensions

            mapping.MQL.RegisterOperator<EqualsOperator>("eq", "is")
                .AddType<string>();
        }
    }
}
