/*
 * Builds a web app manifest as JSON for the application named by the last segment of the request
 * URL. The name is looked up in the web application module, and if no path is registered the
 * response gets a path-not-found status instead. Besides the standard manifest fields, the
 * manifest carries socket settings and a block telling the client where to mount and load the app.
 */
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.UI.Module;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;

namespace CALRIBEX.LANVARO.UI.API
{
    class ManifestRenderer : Api, IAnonymousApi, IStaticContentApi
    {
        public override void Execute(IAPIContext context)
        {
            var module = Application.Current.ResolveModule<WebApplication>(true);
            // For example, a request ending in "admin.json" gives "admin", and an empty name falls
            // back to the default application.
            var name = Path.GetFileNameWithoutExtension(context.Request.OriginalUrl);
            if (string.IsNullOrEmpty(name))
                name = WebApplication.DEFAULT_APPLICATION_NAME;
            var path = module.GetApplication(name);
            if (!string.IsNullOrEmpty(path))
            {
                dynamic pkg = new ExpandoObject();
                pkg.name = Application.Current.Mapping.Branding.ShortName;
                pkg.short_name = Application.Current.Mapping.Branding.ShortName;
                pkg.icons = new List<object>();
                // Each logo adds two entries with the same URL and sizes, one marked maskable and
                // one marked any.
                foreach (var logo in Application.Current.Mapping.Branding.GetAppLogos())
                {
                    dynamic icon = new ExpandoObject();
                    icon.src = Application.Current.ResolveUrl(logo.Url);
                    icon.purpose = "maskable";
                    // When both dimensions are zero, sizes is "any"; otherwise a 192 by 192 logo
                    // gives "192x192".
                    if (logo.Width == 0 && logo.Height == 0)
                        icon.sizes = "any";
                    else
                        icon.sizes = string.Format("{0}x{1}", logo.Width, logo.Height);
                    pkg.icons.Add(icon);

                    dynamic fallback = new ExpandoObject();
                    fallback.src = Application.Current.ResolveUrl(logo.Url);
                    fallback.purpose = "any";
                    if (logo.Width == 0 && logo.Height == 0)
                        fallback.sizes = "any";
                    else
                        fallback.sizes = string.Format("{0}x{1}", logo.Width, logo.Height);
                    pkg.icons.Add(fallback);
                }

                pkg.theme_color = "#fff";
                pkg.background_color = "#fff";
                pkg.start_url = Application.Current.ResolveUrl();
                pkg.display = "standalone";
                pkg.socket = new ExpandoObject();
                // Compression is an empty string when API compression is turned off.
                pkg.socket.compression = (Application.Current.Configuration.API.EnableCompression) ? "gzip" : string.Empty;
                pkg.socket.url = Application.Current.ResolveUrl("~/api/socket");
                pkg.app = new ExpandoObject();
                pkg.app.container = ".lanvaro-container";
                pkg.app.src = Application.Current.ResolveUrl(path);
                pkg.app.baseUrl = Application.Current.ListenPath;
                pkg.app.debug = Application.Current.Mapping.UI.Debug;

                context.Response.ContentType = "application/json";
                // The cast to object makes this call bind at compile time rather than through
                // dynamic dispatch.
                context.Response.WriteObject((object)pkg);
            }
            else
                context.Response.Status = new APIStatus(StatusCode.PATH_NOT_FOUND);
        }
    }
}
