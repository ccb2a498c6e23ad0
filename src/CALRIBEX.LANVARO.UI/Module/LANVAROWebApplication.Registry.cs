using CALRIBEX.LANVARO.API.Serializer;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Module;
using CALRIBEX.LANVARO.Resources;
using CALRIBEX.LANVARO.UI.API;
using CALRIBEX.LANVARO.UI.API.Socket;
using CALRIBEX.LANVARO.UI.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.IO;
using CALRIBEX.LANVARO.UI.Module;

namespace CALRIBEX.LANVARO.UI.Module
{
    public partial class LANVAROWebApplication : global::CALRIBEX.LANVARO.Module.Module
    {
        /// <summary>
        /// Set only by RegisterDefaultPage. The last call wins.
        /// </summary>
        private string _defaultPage;

        #region Product Url
        private string _productUrl;

        /// <summary>
        /// Stores the url as given, with no checks. GetProductUrl returns null until this has been
        /// called.
        /// </summary>
        public void SetProductUrl(string url)
        {
            _productUrl = url;
        }

        public string GetProductUrl()
        {
            return _productUrl;
        }
        #endregion

        /// <summary>
        /// Derives a component name from the last path segment, without the last extension.
        /// Remaining dots become underscores, and the served type name is appended. For example,
        /// "/res/Widgets/My.Text.Input.vue" with String gives "my_text_input_string".
        /// </summary>
        private string GetNameFromVueUrl(string url, Type serveType)
        {
            string name = url.ToLower();
            if (url.LastIndexOf('/') != -1)
            {
                name = name.Substring(name.LastIndexOf('/') + 1);
            }

            int indexOfDot = name.LastIndexOf('.');
            if (indexOfDot != -1)
            {
                name = name.Substring(0, indexOfDot).Replace('.', '_');
            }
            if (serveType != null)
            {
                name = $"{name}_{serveType.Name.ToLower()}";
            }

            return name;
        }

        /// <summary>
        /// Registration order matters for these lists, because the lookups below use FirstOrDefault
        /// or LastOrDefault on them.
        /// </summary>
        private List<DashboardContentProviderConfiguration> _dashboardContentProviders = new List<DashboardContentProviderConfiguration>();

        private List<PrimaryTypeInputControlSetting> _primaryTypeInputControls = new List<PrimaryTypeInputControlSetting>();

        private List<ComplexTypeInputControlSetting> _complexTypeInputControls = new List<ComplexTypeInputControlSetting>();

        private Dictionary<string, Type> _resourceLibraries = new Dictionary<string, Type>();

        private List<WidgetSetting> _widgets = new List<WidgetSetting>();

        private List<WidgetSetting> _collectionWidgets = new List<WidgetSetting>();

        private List<WidgetSetting> _primaryCollectionWidgets = new List<WidgetSetting>();

        private List<ViewConfigurationItem> _views = new List<ViewConfigurationItem>();

        private List<PageConfigurationItem> _pages = new List<PageConfigurationItem>();

        private List<AppConfigurationItem> _apps = new List<AppConfigurationItem>();

        private List<ResourceItem> _dashboardItems = new List<ResourceItem>();

        private List<Link> _links = new List<Link>();

        /// <summary>
        /// The item is appended with no check on the name, so the same name can be registered
        /// twice.
        /// </summary>
        public LANVAROWebApplication RegisterDashboardWidget(string name, string url)
        {
            ResourceItem item = new ResourceItem();
            item.Name = name;
            item.ResourceUrl = url;
            _dashboardItems.Add(item);
            return this;
        }

        /// <summary>
        /// Registers an embedded widget for the dashboard. Might be shown as an option when the user wants
        /// to add a new widget to the dashboard. The name shouldn't contain umlauts or any other strange
        /// characters. It must be unique.
        /// </summary>
        public LANVAROWebApplication RegisterEmbeddedDashboardWidget(string name, string resourceUrl)
        {
            // GetCallingAssembly must stay in the public entry point. If it moves into a helper,
            // it returns this assembly, and the embedded resource url points at the wrong
            // assembly.
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterEmbeddedDashboardWidget(name, callingAssembly, resourceUrl);
            return this;
        }

        /// <summary>
        /// Registers an embedded widget for the dashboard. Might be shown as an option when the user wants
        /// to add a new widget to the dashboard. The name shouldn't contain umlauts or any other strange
        /// characters. It must be unique.
        /// </summary>
        internal LANVAROWebApplication RegisterEmbeddedDashboardWidget(string name, Assembly assembly, string resourceUrl)
        {
            // The resource url is resolved against the given assembly. The public overload passes
            // the assembly of its own caller.
            RegisterDashboardWidget(name, MappingStore.GetEmbeddedResourceUrl(assembly, resourceUrl));
            return this;
        }

        public LANVAROWebApplication RegisterMenuLink(string label, string url)
        {
            Link link = new Link();
            link.Label = label;
            link.Url = url;
            _links.Add(link);
            return this;
        }

        public IEnumerable<Link> GetMenuLinks()
        {
            // A read-only wrapper over the live list, so links registered later also appear
            // through it.
            return _links.AsReadOnly();
        }

        public IEnumerable<AppConfigurationItem> GetApplications(Type entityType)
        {
            // Matches apps registered for the exact entity type or for any base type of it.
            return _apps.Where(i => entityType == i.EntityType || ReflectionHelper.Inherits(entityType, i.EntityType));
        }

        private AppConfigurationItem RegisterApp(string name, string label, string resourceUrl)
        {
            AppConfigurationItem appConfiguration = new AppConfigurationItem(name, label, resourceUrl);
            _apps.Add(appConfiguration);
            return appConfiguration;
        }

        private AppConfigurationItem RegisterEmbeddedApp(string name, string label, Assembly assembly, string resourceUrl)
        {
            return RegisterApp(name, label, MappingStore.GetEmbeddedResourceUrl(assembly, resourceUrl));
        }

        public AppConfigurationItem RegisterEmbeddedApp(string name, string label, string resourceUrl)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            return RegisterEmbeddedApp(name, label, callingAssembly, resourceUrl);
        }

        /// <summary>
        /// The page is also added to the normal page list. Only its name is kept as the default.
        /// </summary>
        public PageConfigurationItem RegisterDefaultPage(string name, string resourceUrl)
        {
            _defaultPage = name;
            return RegisterPage(name, resourceUrl);
        }

        public PageConfigurationItem RegisterDefaultEmbeddedPage(string name, string resourceUrl)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            return RegisterDefaultEmbeddedPage(name, callingAssembly, resourceUrl);
        }

        public PageConfigurationItem RegisterDefaultEmbeddedPage(string name, Assembly assembly, string resourceUrl)
        {
            return RegisterDefaultPage(name, MappingStore.GetEmbeddedResourceUrl(assembly, resourceUrl));
        }

        public PageConfigurationItem RegisterPage(string name, string resourceUrl)
        {
            PageConfigurationItem pageConfiguration = new PageConfigurationItem();
            pageConfiguration.Name = name;
            pageConfiguration.ResourceUrl = resourceUrl;
            _pages.Add(pageConfiguration);
            return pageConfiguration;
        }

        internal PageConfigurationItem RegisterEmbeddedPage(string name, Assembly assembly, string resourceUrl)
        {
            return RegisterPage(name, MappingStore.GetEmbeddedResourceUrl(assembly, resourceUrl));
        }

        public PageConfigurationItem RegisterEmbeddedPage(string name, string resourceUrl)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            return RegisterEmbeddedPage(name, callingAssembly, resourceUrl);
        }

        /// <summary>
        /// The url is turned into an embedded resource url before the name is derived, so the name
        /// comes from the resolved url.
        /// </summary>
        internal LANVAROWebApplication RegisterPrimaryCollectionWidget(Assembly assembly, Type servedType, string url, string propertyContext, bool handlesSubGraph)
        {
            url = MappingStore.GetEmbeddedResourceUrl(assembly, url);
            string name = GetNameFromVueUrl(url, servedType);
            _primaryCollectionWidgets.Add(new WidgetSetting(servedType, name, url, propertyContext, handlesSubGraph));
            return this;
        }

        /// <summary>
        /// Registers a primary collection input control. Primary values are Strings, Numbers, Dates, Timespans and Enums.
        /// </summary>
        public LANVAROWebApplication RegisterPrimaryCollectionWidget(Type servedType, string url, string propertyContext, bool handlesSubGraph)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterPrimaryCollectionWidget(callingAssembly, servedType, url, propertyContext, handlesSubGraph);
            return this;
        }

        /// <summary>
        /// Registers a primary collection input control. Primary values are Strings, Numbers, Dates, Timespans and Enums.
        /// </summary>
        public LANVAROWebApplication RegisterPrimaryCollectionWidget<T>(string url, string propertyContext, bool handlesSubGraph)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterPrimaryCollectionWidget(callingAssembly, typeof(T), url, propertyContext, handlesSubGraph);
            return this;
        }

        internal LANVAROWebApplication RegisterCollectionWidget(Assembly assembly, Type servedType, string url, string propertyContext, bool handlesSubGraph)
        {
            url = MappingStore.GetEmbeddedResourceUrl(assembly, url);
            string name = GetNameFromVueUrl(url, servedType);
            _collectionWidgets.Add(new WidgetSetting(servedType, name, url, propertyContext, handlesSubGraph));
            return this;
        }

        /// <summary>
        /// Registers a complex object collection input control. Primary values are Strings, Numbers, Dates, Timespans and Enums but also user defined classes or an entire object graph.
        /// </summary>
        public LANVAROWebApplication RegisterCollectionWidget(Type servedType, string url, string propertyContext, bool handlesSubGraph)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterCollectionWidget(callingAssembly, servedType, url, propertyContext, handlesSubGraph);
            return this;
        }

        /// <summary>
        /// Registers a complex object collection input control. Primary values are Strings, Numbers, Dates, Timespans and Enums but also user defined classes or an entire object graph.
        /// </summary>
        public LANVAROWebApplication RegisterCollectionWidget<T>(string url, string propertyContext, bool handlesSubGraph)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterCollectionWidget(callingAssembly, typeof(T), url, propertyContext, handlesSubGraph);
            return this;
        }

        /// <summary>
        /// Registers a complex object collection input control. Primary values are Strings, Numbers, Dates, Timespans and Enums but also user defined classes or an entire object graph.
        /// </summary>
        public LANVAROWebApplication RegisterDefaultCollectionWidget(string url, string propertyContext, bool handlesSubGraph)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            // Registered for object, so the inheritance step of the widget lookup can find it for
            // any content type that has no closer widget.
            RegisterCollectionWidget(callingAssembly, typeof(object), url, propertyContext, handlesSubGraph);
            return this;
        }

        internal LANVAROWebApplication RegisterWidget(Assembly assembly, Type servedType, string url, string propertyContext, bool handlesSubGraph)
        {
            url = MappingStore.GetEmbeddedResourceUrl(assembly, url);
            string name = GetNameFromVueUrl(url, servedType);
            _widgets.Add(new WidgetSetting(servedType, name, url, propertyContext, handlesSubGraph));
            return this;
        }

        /// <summary>
        /// Registers a complex object input control. Primary values are Strings, Numbers, Dates, Timespans and Enums but also user defined classes or an entire object graph.
        /// </summary>
        public LANVAROWebApplication RegisterWidget(Type servedType, string url, string propertyContext, bool handlesSubGraph)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterWidget(callingAssembly, servedType, url, propertyContext, handlesSubGraph);
            return this;
        }

        /// <summary>
        /// Registers a complex object input control. Primary values are Strings, Numbers, Dates, Timespans and Enums but also user defined classes or an entire object graph.
        /// </summary>
        public LANVAROWebApplication RegisterWidget<T>(string url, string propertyContext, bool handlesSubGraph)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterWidget(callingAssembly, typeof(T), url, propertyContext, handlesSubGraph);
            return this;
        }

        /// <summary>
        /// Registers a complex object input control. Primary values are Strings, Numbers, Dates, Timespans and Enums but also user defined classes or an entire object graph.
        /// </summary>
        public LANVAROWebApplication RegisterDefaultWidget(string url, string propertyContext, bool handlesSubGraph)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterWidget(callingAssembly, typeof(object), url, propertyContext, handlesSubGraph);
            return this;
        }

        /// <summary>
        /// The name comes from the url as passed, before it is turned into an embedded resource
        /// url.
        /// </summary>
        internal LANVAROWebApplication RegisterView(Assembly assembly, Type serveType, ViewType viewType, string url)
        {
            ViewConfigurationItem config = new ViewConfigurationItem();
            config.Name = GetNameFromVueUrl(url, serveType);
            config.ServeType = serveType;
            config.Type = viewType;
            config.ResourceUrl = MappingStore.GetEmbeddedResourceUrl(assembly, url);

            _views.Add(config);
            return this;
        }

        /// <summary>
        /// Registers a view frame (embedded widget provider). Sets a specified widget into an application framework/view. Views can serve a primary 
        /// type (collection for an entity), a class type or an entity.
        /// </summary>
        public LANVAROWebApplication RegisterView(Type serveType, ViewType viewType, string url)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterView(callingAssembly, serveType, viewType, url);
            return this;
        }

        /// <summary>
        /// Registers a view frame (embedded widget provider). Sets a specified widget into an application framework/view. Views can serve a primary 
        /// type (collection for an entity), a class type or an entity.
        /// </summary>
        public LANVAROWebApplication RegisterDefaultView(string url)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            // A dashboard view has a null ServeType. GetView skips views without a ServeType, so
            // this view is reachable only through GetDefaultView.
            RegisterView(callingAssembly, null, ViewType.Dashboard, url);
            return this;
        }

        /// <summary>
        /// Registers a view frame (embedded widget provider). Sets a specified widget into an application framework/view. Views can serve a collection. Wildcards available (*)
        /// </summary>
        public LANVAROWebApplication RegisterCollectionView(Type serveType, string url)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterView(callingAssembly, serveType, ViewType.Collection, url);
            return this;
        }

        /// <summary>
        /// Registers a view frame (embedded widget provider). Sets a specified widget into an application framework/view. Views can serve a collection. Wildcards available (*)
        /// </summary>
        public LANVAROWebApplication RegisterCollectionView(string url)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            // Registered for object, so any content type that has no closer collection view falls
            // back to it.
            RegisterView(callingAssembly, typeof(object), ViewType.Collection, url);
            return this;
        }

        /// <summary>
        /// Registers a view frame (embedded widget provider). Sets a specified widget into an application framework/view. Views can serve a collection. Wildcards available (*)
        /// </summary>
        public LANVAROWebApplication RegisterCollectionView<T>(string url)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterView(callingAssembly, typeof(T), ViewType.Collection, url);
            return this;
        }

        /// <summary>
        /// Registers a view frame (embedded widget provider). Sets a specified widget into an application framework/view. Views can serve a primary 
        /// type (collection for an entity), a class type or an entity. Wildcards available (*)
        /// </summary>
        public LANVAROWebApplication RegisterInstanceView(Type serveType, string url)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterView(callingAssembly, serveType, ViewType.Instance, url);
            return this;
        }

        /// <summary>
        /// Registers a view frame (embedded widget provider). Sets a specified widget into an application framework/view. Views can serve a primary 
        /// type (collection for an entity), a class type or an entity. Wildcards available (*)
        /// </summary>
        public LANVAROWebApplication RegisterInstanceView(string url)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterView(callingAssembly, typeof(object), ViewType.Instance, url);
            return this;
        }

        /// <summary>
        /// Registers a view frame (embedded widget provider). Sets a specified widget into an application framework/view. Views can serve a primary 
        /// type (collection for an entity), a class type or an entity. Wildcards available (*)
        /// </summary>
        public LANVAROWebApplication RegisterInstanceView<T>(string url)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterView(callingAssembly, typeof(T), ViewType.Instance, url);
            return this;
        }

        /// <summary>
        /// The first registration for a type and format wins, with format compared
        /// case-insensitively. Later ones are ignored without error.
        /// </summary>
        internal LANVAROWebApplication RegisterPrimaryTypeInputControl(Assembly assembly, Type inputType, string url, string format)
        {
            int existingInputs = _primaryTypeInputControls.Where(i => i.Type == inputType && string.Equals(i.Format, format, StringComparison.InvariantCultureIgnoreCase)).Count();
            if (existingInputs == 0)
            {
                url = MappingStore.GetEmbeddedResourceUrl(assembly, url);
                RegisterPrimaryTypeInputControl(inputType, format, url);
            }
            return this;
        }

        /// <summary>
        /// Registers a primary type input control. Primary values are Strings, Numbers, Dates, Timespans and Enums.
        /// </summary>
        public LANVAROWebApplication RegisterPrimaryTypeInputControl(Type inputType, string format, string resourceUrl)
        {
            _primaryTypeInputControls.Add(new PrimaryTypeInputControlSetting(inputType, format, resourceUrl));
            return this;
        }

        /// <summary>
        /// Every subdirectory of the folder is a plugin and must contain manifest.json, or
        /// File.ReadAllText throws. A folder that does not exist registers nothing.
        /// </summary>
        public LANVAROWebApplication RegisterInputControlFolder(string location)
        {
            DirectoryInfo directory = Application.Current.ResolveDirectory(location);
            if (directory.Exists)
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.ContractResolver = new DefaultJsonContractResolver();
                serializer.Converters.Add(new CamelCaseToPascalCaseExpandoObjectConverter());

                foreach (var pluginDirectory in directory.GetDirectories())
                {

                    string manifestContent = File.ReadAllText(Path.Combine(pluginDirectory.FullName, "manifest.json"));
                    using (StringReader stringReader = new StringReader(manifestContent))
                    using (JsonTextReader jsonTextReader = new JsonTextReader(stringReader))
                    {
                        var manifest = serializer.Deserialize<PluginManifest>(jsonTextReader);

                        // Type.GetType returns null for a name it cannot resolve, and the control
                        // is then registered with a null type.
                        Type serveType = Type.GetType(manifest.Type);

                        string resourceUrl;
                        // A slash is added after location only when ListenPath is set. For
                        // example, location "plugins/" with no ListenPath gives
                        // "/plugins/date/index.js". ListenPath "/app/" with location "plugins"
                        // gives "/app/plugins/date/index.js".
                        if (string.IsNullOrEmpty(Application.Current.ListenPath))
                        {
                            resourceUrl = string.Format("/{0}{1}/{2}", location, pluginDirectory.Name, manifest.Location);
                        }
                        else
                        {
                            resourceUrl = string.Format("{0}{1}/{2}/{3}", Application.Current.ListenPath, location, pluginDirectory.Name, manifest.Location);
                        }
                        // The manifest name is used as the format of the control.
                        RegisterPrimaryTypeInputControl(serveType, manifest.Name, resourceUrl);
                    }
                }
            }
            return this;
        }

        public LANVAROWebApplication RegisterPrimaryTypeInputControl<T>(string resourceUrl, string format)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterPrimaryTypeInputControl(callingAssembly, typeof(T), resourceUrl, format);
            return this;
        }

        public LANVAROWebApplication RegisterPrimaryTypeInputControl<T>(string resourceUrl)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterPrimaryTypeInputControl(callingAssembly, typeof(T), resourceUrl, null);
            return this;
        }

        /// <summary>
        /// Complex controls are keyed by format only. The first registration per format, compared
        /// case-insensitively, is kept.
        /// </summary>
        internal LANVAROWebApplication RegisterComplexTypeInputControl(Assembly assembly, string url, string format)
        {
            int existingInputs = _complexTypeInputControls.Where(i => string.Equals(i.Format, format, StringComparison.InvariantCultureIgnoreCase)).Count();
            if (existingInputs == 0)
            {
                url = MappingStore.GetEmbeddedResourceUrl(assembly, url);
                _complexTypeInputControls.Add(new ComplexTypeInputControlSetting(format, url));
            }
            return this;
        }

        public LANVAROWebApplication RegisterComplexTypeInputControl(string resourceUrl)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterComplexTypeInputControl(callingAssembly, resourceUrl, null);
            return this;
        }

        public LANVAROWebApplication RegisterComplexTypeInputControl(string format, string resourceUrl)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            RegisterComplexTypeInputControl(callingAssembly, resourceUrl, format);
            return this;
        }

        public string GetPrimaryTypeInputControl(Type type)
        {
            return GetPrimaryTypeInputControl(type, null);
        }

        /// <summary>
        /// A format lookup compares exactly, not case-insensitively. If nothing matches, it falls
        /// back to the control registered without a format, and returns null if there is none.
        /// </summary>
        public string GetPrimaryTypeInputControl(Type type, string format)
        {
            PrimaryTypeInputControlSetting setting = null;
            if (!string.IsNullOrEmpty(format))
            {
                setting = _primaryTypeInputControls.Where(i => i.Type == type && i.Format == format).FirstOrDefault();
            }
            if (setting == null)
            {
                setting = _primaryTypeInputControls.Where(i => i.Type == type && string.IsNullOrEmpty(i.Format)).FirstOrDefault();
            }
            if (setting != null)
            {
                return setting.ResourceUrl;
            }
            return null;
        }

        public string GetComplexTypeInputControl() => GetComplexTypeInputControl(null);

        /// <summary>
        /// Same rule as the primary lookup: exact format first, then the control without a format,
        /// otherwise null.
        /// </summary>
        public string GetComplexTypeInputControl(string format)
        {
            ComplexTypeInputControlSetting setting = null;
            if (!string.IsNullOrEmpty(format))
            {
                setting = _complexTypeInputControls.Where(i => i.Format == format).FirstOrDefault();
            }
            if (setting == null)
            {
                setting = _complexTypeInputControls.Where(i => string.IsNullOrEmpty(i.Format)).FirstOrDefault();
            }
            if (setting != null)
            {
                return setting.ResourceUrl;
            }

            return null;
        }

        public bool HasPrimaryInputControl(Type type) => _primaryTypeInputControls.Where(i => i.Type == type).Count() > 0;

        public bool HasPrimaryInputControl<T>() => HasPrimaryInputControl(typeof(T));

        public bool HasPrimaryInputControl(Type type, string format) => _primaryTypeInputControls.Where(i => i.Type == type && string.Equals(i.Format, format, StringComparison.InvariantCultureIgnoreCase)).Count() > 0;

        public bool HasPrimaryInputControl<T>(string format) => HasPrimaryInputControl(typeof(T), format);

        public bool HasComplexInputControl() => _complexTypeInputControls.Count > 0;

        public bool HasComplexInputControl(string format) => _complexTypeInputControls.Where(i => string.Equals(i.Format, format, StringComparison.InvariantCultureIgnoreCase)).Count() > 0;

        public IEnumerable<PageConfigurationItem> GetPages() => _pages.AsReadOnly();

        public IEnumerable<ResourceItem> GetDashboardWidgets() => _dashboardItems.AsReadOnly();

        public IEnumerable<AppConfigurationItem> GetApplications() => _apps.AsReadOnly();

        /// <summary>
        /// Collection pointers use collection views and all other pointers use instance views. When
        /// two views are equally close, OrderBy keeps registration order, so the first registered
        /// wins.
        /// </summary>
        public ViewConfigurationItem GetView(ContentPointer pointer)
        {
            ViewType viewType = ViewType.Instance;
            if (pointer.IsCollectionPointer)
            {
                viewType = ViewType.Collection;
            }
            // sort by inheritance distance and return first
            return _views.Where(i => i.Type == viewType && i.ServeType != null && ReflectionHelper.Inherits(pointer.NavigationClass.ContentType, i.ServeType)).OrderBy(i => ReflectionHelper.AmountOfBaseClasses(pointer.NavigationClass.ContentType, i.ServeType)).FirstOrDefault();
        }

        public string GetDefaultPageName() => _defaultPage;

        public ViewConfigurationItem GetDefaultView()
        {
            // Returns the first registered dashboard view. Later default views are never returned.
            return _views.Where(i => i.Type == ViewType.Dashboard).FirstOrDefault();
        }

        public WidgetSetting GetWidget(ContentPointer pointer)
        {
            if (pointer.IsCollectionPointer)
            {
                if (pointer.MappingType == MappingType.Primary)
                {
                    return GetPrimaryCollectionWidget(pointer.NavigationMapping.ContentType, pointer.ContextType);
                }
                return GetCollectionWidget(pointer.NavigationMapping.ContentType, pointer.ContextType);
            }
            return GetSingleWidget(pointer.NavigationMapping.ContentType, pointer.ContextType);
        }

        public WidgetSetting GetSingleWidget(Type contentType) => GetSingleWidget(contentType, null);

        /// <summary>
        /// Lookup order: exact type with this context (the last registered wins), then exact type
        /// with no context, then the nearest base type with the same context. After that it retries
        /// without a context. For example, a Derived type with context "x", when only the object
        /// default exists, ends at the object widget on the retry.
        /// </summary>
        public WidgetSetting GetSingleWidget(Type contentType, string propertyContext)
        {
            if (contentType == null)
            {
                // A null content type is treated as object, so only the default widget can match
                // it.
                contentType = typeof(object);
            }

            WidgetSetting widget = null;
            if (!string.IsNullOrEmpty(propertyContext))
            {
                widget = _widgets.Where(i => string.Equals(i.PropertyContext, propertyContext) && contentType == i.ServedType).LastOrDefault();
            }
            if (widget == null)
            {
                widget = _widgets.Where(i => string.IsNullOrEmpty(i.PropertyContext) && contentType == i.ServedType).LastOrDefault();
            }
            if (widget == null)
            {
                // With a null context, string.Equals matches only widgets whose context is null,
                // not an empty string.
                widget = _widgets.Where(i => string.Equals(i.PropertyContext, propertyContext) && ReflectionHelper.Inherits(contentType, i.ServedType)).OrderBy(i => ReflectionHelper.AmountOfBaseClasses(contentType, i.ServedType)).FirstOrDefault();
            }
            if (widget == null && !string.IsNullOrEmpty(propertyContext))
            {
                return GetSingleWidget(contentType, null);
            }
            return widget;
        }

        /// <summary>
        /// Same lookup order as GetSingleWidget, but over the collection widgets.
        /// </summary>
        public WidgetSetting GetCollectionWidget(Type contentType, string propertyContext)
        {
            WidgetSetting widget = null;
            if (!string.IsNullOrEmpty(propertyContext))
            {
                widget = _collectionWidgets.Where(i => string.Equals(i.PropertyContext, propertyContext) && contentType == i.ServedType).LastOrDefault();
            }
            if (widget == null)
            {
                widget = _collectionWidgets.Where(i => string.IsNullOrEmpty(i.PropertyContext) && contentType == i.ServedType).LastOrDefault();
            }
            if (widget == null)
            {
                widget = _collectionWidgets.Where(i => string.Equals(i.PropertyContext, propertyContext) && ReflectionHelper.Inherits(contentType, i.ServedType)).OrderBy(i => ReflectionHelper.AmountOfBaseClasses(contentType, i.ServedType)).FirstOrDefault();
            }
            if (widget == null && !string.IsNullOrEmpty(propertyContext))
            {
                return GetCollectionWidget(contentType, null);
            }
            return widget;
        }

        /// <summary>
        /// Same lookup order as GetSingleWidget, but over the primary collection widgets.
        /// </summary>
        public WidgetSetting GetPrimaryCollectionWidget(Type contentType, string propertyContext)
        {
            WidgetSetting widget = null;
            if (!string.IsNullOrEmpty(propertyContext))
            {
                widget = _primaryCollectionWidgets.Where(i => string.Equals(i.PropertyContext, propertyContext) && contentType == i.ServedType).LastOrDefault();
            }
            if (widget == null)
            {
                widget = _primaryCollectionWidgets.Where(i => string.IsNullOrEmpty(i.PropertyContext) && contentType == i.ServedType).LastOrDefault();
            }
            if (widget == null)
            {
                widget = _primaryCollectionWidgets.Where(i => string.Equals(i.PropertyContext, propertyContext) && ReflectionHelper.Inherits(contentType, i.ServedType)).OrderBy(i => ReflectionHelper.AmountOfBaseClasses(contentType, i.ServedType)).FirstOrDefault();
            }
            if (widget == null && !string.IsNullOrEmpty(propertyContext))
            {
                return GetPrimaryCollectionWidget(contentType, null);
            }
            return widget;
        }

        /// <summary>
        /// Registers a resource library. The values can be loaded by the front-end code. The values are automatically scanned for variables
        /// and can be exchanged.
        /// </summary>
        public LANVAROWebApplication RegisterResourceLibrary(Type libraryType, string name)
        {
            // An empty or null name is ignored without error. A repeated name throws.
            if (string.IsNullOrEmpty(name))
            {
                return this;
            }
            if (_resourceLibraries.ContainsKey(name))
            {
                throw new MappingException(string.Format("There is already a resourcelibrary with the name {0}", name));
            }
            _resourceLibraries.Add(name, libraryType);
            return this;
        }

        /// <summary>
        /// Registers a resource library. The values can be loaded by the front-end code. The values are automatically scanned for variables
        /// and can be exchanged.
        /// </summary>
        public LANVAROWebApplication RegisterResourceLibrary<T>(string name)
        {
            RegisterResourceLibrary(typeof(T), name);
            return this;
        }

        public bool HasDefaultView() => GetDefaultView() != null;

        public LANVAROWebApplication RegisterDashboardContentProvider<T>(params string[] profiles) where T : IDashboardContentProvider
        {
            // One provider instance is created at registration and shared by every later caller. T
            // needs a public parameterless constructor.
            T provider = Activator.CreateInstance<T>();
            DashboardContentProviderConfiguration config = new DashboardContentProviderConfiguration(provider, profiles);
            _dashboardContentProviders.Add(config);
            return this;
        }

        public LANVAROWebApplication RegisterDashboardContentProvider(Type type, params string[] profiles)
        {
            IDashboardContentProvider provider = (IDashboardContentProvider)Activator.CreateInstance(type);
            DashboardContentProviderConfiguration config = new DashboardContentProviderConfiguration(provider, profiles);
            _dashboardContentProviders.Add(config);
            return this;
        }

        public Dictionary<string, Dictionary<string, string>> GetResourceLibraries()
        {
            Dictionary<string, Dictionary<string, string>> libraries = new Dictionary<string, Dictionary<string, string>>();
            foreach (var library in _resourceLibraries)
            {
                var translations = new Dictionary<string, string>();
                libraries.Add(GenericExtensions.ToCamelCase(library.Key), translations);

                ResourceManager manager = new ResourceManager(library.Value);
                // The resource set is loaded for the current UI culture, falling back to parent
                // cultures. The result therefore depends on the culture of the calling thread.
                foreach (System.Collections.DictionaryEntry r in manager.GetResourceSet(System.Globalization.CultureInfo.CurrentUICulture, true, true))
                {
                    translations.Add(r.Key.ToString(), r.Value.ToString());
                }
            }
            return libraries;
        }

        public IDashboardContentProvider GetDashboardContentProvider(string profile)
        {
            // A provider registered for this profile takes precedence. Among several, the first
            // registered wins.
            DashboardContentProviderConfiguration config = _dashboardContentProviders.Where(i => i.Profiles.Contains(profile)).FirstOrDefault();
            if (config != null)
            {
                return config.Provider;
            }
            // otherwise take the one that has no profile
            config = _dashboardContentProviders.Where(i => i.Profiles.Count == 0).FirstOrDefault();
            if (config != null)
            {
                return config.Provider;
            }
            return null;
        }

        /// <summary>
        /// Returns true if there is a dashboard content provider for the profiles of the signed-in user.
        /// </summary>
        public bool HasGlobalDashboardContentProvider()
        {
            var list = GetGlobalDashboardContentProvider();
            // This is true when at least one provider applies to the signed-in user, including a
            // provider registered with no profile.
            return list != null && list.Count() > 0;
        }

        /// <summary>
        /// Returns the global dashboard providers (based on users profile settings).
        /// </summary>
        public IEnumerable<IDashboardContentProvider> GetGlobalDashboardContentProvider()
        {
            List<IDashboardContentProvider> list = new List<IDashboardContentProvider>();
            // Returns an empty list when nobody is signed in.
            if (Application.Current.User.IsSignedIn)
            {
                foreach (var profile in Application.Current.User.Account.GetProfiles())
                {
                    var provider = GetDashboardContentProvider(profile);
                    // Several profiles can resolve to the same shared instance, including the
                    // no-profile fallback. Each instance is added only once.
                    if (provider != null && !list.Contains(provider))
                    {
                        list.Add(provider);
                    }
                }
            }
            return list;
        }

        public IEnumerable<PrimaryTypeInputControlSetting> PrimaryTypeInputControls
        {
            get
            {
                // Exposes the live list as a queryable, so controls registered later are visible
                // through it.
                return _primaryTypeInputControls.AsQueryable();
            }
        }

        public IEnumerable<ComplexTypeInputControlSetting> ComplexTypeInputControls
        {
            get
            {
                return _complexTypeInputControls.AsQueryable();
            }
        }
    }
}
