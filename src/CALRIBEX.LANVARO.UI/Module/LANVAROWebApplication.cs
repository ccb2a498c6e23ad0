/*
 * Installs the LANVARO UI into an application configuration. It registers the base WebApplication
 * module with its default app script, two JavaScript bundles, branding, model translations,
 * sockets and HTTP handlers. It then fills this class's own registries (pages, apps, widgets,
 * views, resource libraries and input controls) through the Register methods of the partial class.
 * The "~/" paths in those calls go through the overloads that read Assembly.GetCallingAssembly, so
 * they resolve against this module's assembly. Registration order matters: exact-type widget
 * lookups take the last match, while input-control registration ignores a repeated type and
 * format, so the first one wins.
 */
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.API.Serializer;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.UI.API;
using CALRIBEX.LANVARO.UI.API.Socket;
using CALRIBEX.LANVARO.Resources;
using CALRIBEX.LANVARO.UI.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CALRIBEX.LANVARO.UI.Module
{
    public partial class LANVAROWebApplication : global::CALRIBEX.LANVARO.Module.Module
    {
        /// <summary>
        /// Installs the current module into the given application.
        /// </summary>
        public override void Apply(ApplicationMappingConfiguration mapping)
        {
            mapping.Modules.RegisterModule<WebApplication>().RegisterDefaultApplication("~/assets/calribex.lanvaro.ui/template/app.js");

            // register js library
            mapping.Modules.GetModule<WebApplication>().RegisterJavascriptModule("lanvaro")
                .SetBootScript("calribex.lanvaro.ui/js/boot/lanvaro.js")
                .AddResource("calribex.lanvaro.ui/js/extensions/string.js")
                .AddResource("calribex.lanvaro.ui/js/extensions/date.js")
                .AddResource("calribex.lanvaro.ui/js/extensions/array.js")
                .AddResource("calribex.lanvaro.ui/js/module/utilities.js")
                .AddResource("calribex.lanvaro.ui/js/module/resourceloader.js")
                .AddResource("calribex.lanvaro.ui/js/module/vueloader.js")
                .AddResource("calribex.lanvaro.ui/js/vendor/emitter.js")
                .AddResource("calribex.lanvaro.ui/js/module/socket.js")
                .AddResource("calribex.lanvaro.ui/js/module/applicationstore.js")
                .AddResource("calribex.lanvaro.ui/js/module/mappingstore.js")
                .AddResource("calribex.lanvaro.ui/js/module/entitystore.js")
                .AddResource("calribex.lanvaro.ui/js/module/mql.js")
                .AddResource("calribex.lanvaro.ui/js/module/reporting.js");

            // The "service" bundle is a smaller copy of "lanvaro": it has no boot script and
            // leaves out the resource loader, vue loader, mql and reporting scripts.
            mapping.Modules.GetModule<WebApplication>().RegisterJavascriptModule("service")
                .AddResource("calribex.lanvaro.ui/js/extensions/string.js")
                .AddResource("calribex.lanvaro.ui/js/extensions/date.js")
                .AddResource("calribex.lanvaro.ui/js/extensions/array.js")
                .AddResource("calribex.lanvaro.ui/js/module/utilities.js")
                .AddResource("calribex.lanvaro.ui/js/vendor/emitter.js")
                .AddResource("calribex.lanvaro.ui/js/module/socket.js")
                .AddResource("calribex.lanvaro.ui/js/module/applicationstore.js")
                .AddResource("calribex.lanvaro.ui/js/module/mappingstore.js")
                .AddResource("calribex.lanvaro.ui/js/module/entitystore.js");

            // prepare branding stuff
            mapping.Branding.Name = "LANVARO";
            mapping.Branding.ShortName = "LANVARO";
            mapping.Branding.AddEmbeddedAppLogo("images/logos/app-logo250.jpg", 250, 250);
            mapping.Branding.SetEmbeddedFavicon("images/logos/lanvaro.png");
            mapping.Branding.SetDefaultEmbeddedIconLibrary("images/branding.svg");
            mapping.Branding.SetEmbeddedIconLibrary("lanvaro", "~/images/icons.svg");

            // register some default poco types
            mapping.Model.RegisterPoco<TimelineEntry>();

            // prepare default translations and model informations
            mapping.Model.RegisterTitleTranslation<ModelTranslation>();
            mapping.Model.RegisterDescriptionTranslation<DescriptionTranslation>();

            // prepare api...
            mapping.API.RegisterSocket<ApplicationSocket>("lanvaro", true);
            mapping.API.RegisterSocket<ModelStore>("model");
            mapping.API.RegisterSocket<EntityStoreSocket>("entity");
            // ToLower runs before Replace because Replace is case-sensitive and would not match
            // "Socket". The result here is "export", and the same rule gives "timeline", "grid",
            // "dictionary" and "job" below.
            mapping.API.RegisterSocket<ExportSocket>(nameof(ExportSocket).ToCamelCase().ToLower().Replace("socket", ""));
            mapping.API.RegisterSocket<MediaStoreSocket>("media");
            mapping.API.RegisterSocket<MappingStoreSocket>("mapping");
            mapping.API.RegisterSocket<TimelineSocket>(nameof(TimelineSocket).ToCamelCase().ToLower().Replace("socket", ""));
            mapping.API.RegisterSocket<GridSocket>(nameof(GridSocket).ToCamelCase().ToLower().Replace("socket", ""));
            mapping.API.RegisterSocket<DictionarySocket>(nameof(DictionarySocket).ToCamelCase().ToLower().Replace("socket", ""));
            mapping.API.RegisterSocket<LabelValueSocket>("label");
            mapping.API.RegisterSocket<JobSocket>(nameof(JobSocket).ToCamelCase().ToLower().Replace("socket", ""));

            mapping.API.RegisterApiByDefaultPath<HtmlRenderer>();
            mapping.API.RegisterApiByExtension<HtmlRenderer>("htm");
            // Requests under "assets/" go to the embedded resource handler.
            mapping.API.RegisterApiByPath<API.EmbeddedResourceApi>("assets/", true);
            mapping.API.RegisterApiByPath<ImageRenderer>("media/", true);

            // register the product url
            SetProductUrl("https://www.product.example");

            // register default dashboard widgets
            RegisterEmbeddedDashboardWidget("entity-table", "~/template/dashboard/entity-table.vue");

            // register default framework pages (signin, configure,...)
            RegisterEmbeddedPage("signin", "~/template/page/signin.vue");
            RegisterEmbeddedPage("configure", "~/template/page/configure.vue");
            // Besides adding the page, this sets the name GetDefaultPageName returns to "store". A
            // later RegisterDefaultPage call would replace it.
            RegisterDefaultEmbeddedPage("store", "~/template/page/storemanager.vue");

            // register default app frames (settings and store)
            RegisterEmbeddedApp("settings", "Settings", "~/template/app/settings.vue");
            RegisterEmbeddedApp("warehouse", "Warehouse", "~/template/app/warehouse.vue");

            // register some default complex input controls (widgets)
            RegisterDefaultWidget("~/template/widget/form.vue", null, false);

            // register some default collection widgets
            RegisterDefaultCollectionWidget("~/template/widget/list-count.vue", "count", false);
            // Default collection widgets serve typeof(object), so any content type inherits from
            // them. With context "count", the context-aware inheritance step in
            // GetCollectionWidget picks this one.
            RegisterDefaultCollectionWidget("~/template/widget/list-quick-select.vue", "quick-select", false);
            // The widget with no context is the fallback when a lookup with an unmatched context
            // calls itself again with null.
            RegisterDefaultCollectionWidget("~/template/widget/list-table.vue", null, false);

            // An exact ServedType match on EntityImage is found before the inheritance step, so it
            // beats the object-wide defaults.
            RegisterCollectionWidget<EntityImage>("~/template/widget/multiple-mediaeditor.vue", null, false);
            RegisterWidget<EntityImage>("~/template/widget/mediaeditor.vue", null, false);

            // register some default primary collection widgets
            RegisterPrimaryCollectionWidget<System.DateTime>("~/template/widget/list-datetime.vue", null, false);

            RegisterPrimaryCollectionWidget<string>("~/template/widget/list-string.vue", null, false);
            // A lookup with context "profile" on a string collection gets this widget. Other
            // contexts fall back to list-string.vue.
            RegisterPrimaryCollectionWidget<string>("~/template/widget/list-string.profile.vue", "profile", false);

            // register default views
            RegisterDefaultView("~/template/view/dashboard.vue");
            // GetView keeps only views whose ServeType is not null and sorts them by inheritance
            // distance. These typeof(object) views therefore apply only when no closer type has a
            // view. The dashboard view above has a null ServeType and is reached only through
            // GetDefaultView.
            RegisterCollectionView("~/template/view/grid.vue");
            RegisterInstanceView("~/template/view/widget.vue");

            // register default language files (used by the translation-engine)
            RegisterResourceLibrary<UITranslations>("Default");

            // register primary (low-level) data types
            RegisterPrimaryTypeInputControl<System.Enum>("~/template/input/enum.vue");
            // Primary controls are keyed by type and format. Enum thus has two entries, and a
            // request with format "flags" selects this one.
            RegisterPrimaryTypeInputControl<System.Enum>("~/template/input/enum.flags.vue", "flags");

            RegisterPrimaryTypeInputControl<string>("~/template/input/string.vue");
            RegisterPrimaryTypeInputControl<System.Guid>("~/template/input/guid.vue");

            // One template serves short, int and long because lookups compare the type exactly and
            // do not follow inheritance.
            RegisterPrimaryTypeInputControl<short>("~/template/input/int.vue");
            RegisterPrimaryTypeInputControl<int>("~/template/input/int.vue");
            RegisterPrimaryTypeInputControl<long>("~/template/input/int.vue");
            // Both decimal entries are kept because their formats differ. For format "currency"
            // GetPrimaryTypeInputControl returns this one; for any other format it returns the
            // format-less decimal.vue.
            RegisterPrimaryTypeInputControl<decimal>("~/template/input/decimal.currency.vue", "currency");
            RegisterPrimaryTypeInputControl<decimal>("~/template/input/decimal.vue");
            RegisterPrimaryTypeInputControl<double>("~/template/input/decimal.vue");
            RegisterPrimaryTypeInputControl<float>("~/template/input/decimal.vue");

            RegisterPrimaryTypeInputControl<bool>("~/template/input/boolean.vue");

            // register primary input control templates
            RegisterPrimaryTypeInputControl<System.DateTime>("~/template/input/datetime.vue");
            // The duplicate check compares formats case-insensitively, but
            // GetPrimaryTypeInputControl compares them with ==. A request for "DateTime" would
            // therefore skip this entry and return datetime.vue.
            RegisterPrimaryTypeInputControl<System.DateTime>("~/template/input/datetime.datetime.vue", "datetime");

            // Each string format adds its own entry. A second registration of string with the same
            // format, even in different case, would be silently ignored.
            RegisterPrimaryTypeInputControl<string>("~/template/input/string.multiline.vue", "multiline");
            RegisterPrimaryTypeInputControl<string>("~/template/input/string.type.vue", "type");
            RegisterPrimaryTypeInputControl<string>("~/template/input/string.key.vue", "key");
            RegisterPrimaryTypeInputControl<string>("~/template/input/string.html.vue", "html");
            RegisterPrimaryTypeInputControl<string>("~/template/input/string.html-basic.vue", "html-basic");

            // register entity input control templates
            RegisterComplexTypeInputControl("~/template/input/entity.vue");
            // GetComplexTypeInputControl("quick-select") returns this control. Any other or empty
            // format falls back to entity.vue, the entry with no format.
            RegisterComplexTypeInputControl("quick-select", "~/template/input/entity-quick-select.vue");

            // StatisticsModule is registered after all of this module's own registrations.
            mapping.Modules.RegisterModule<StatisticsModule>();
        }
    }
}
