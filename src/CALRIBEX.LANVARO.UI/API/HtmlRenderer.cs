/*
 * Builds the HTML shell page for a named web application. The name comes from the first request
 * path segment and defaults to WebApplication.DEFAULT_APPLICATION_NAME. Only GET is accepted; any
 * other method throws. When the WebApplication module reports the name as known, the page carries
 * an import map, metadata, a favicon, a module script pointing at that application's manifest, and
 * a fallback message for browsers without JavaScript. Otherwise a minimal page is written with a
 * not-found status. Each "~/" left in the markup is rewritten with
 * Application.Current.ResolveUrl() just before the UTF-8 bytes are sent.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.API.Request;
using CALRIBEX.LANVARO.UI.Module;

namespace CALRIBEX.LANVARO.UI.API
{
    public class HtmlRenderer : Api, IAnonymousApi, IStaticContentApi, ICachableApi
    {
        public override void Execute(IAPIContext context)
        {
            string applicationName = null;

            if (!string.IsNullOrEmpty(context.Request.RequestPath))
            {
                // "admin/settings" yields "admin". An empty first segment, as in "/admin", falls
                // through to the default name below.
                applicationName = context.Request.RequestPath.Split('/')
                    .FirstOrDefault();
            }

            if (string.IsNullOrEmpty(applicationName))
            {
                applicationName = WebApplication.DEFAULT_APPLICATION_NAME;
            }

            if (context.Request.Method == APIMethod.GET)
            {
                var webApplication = Application.Current.ResolveModule<WebApplication>(true);

                // HasApplication falls back to the default manifest for unknown names, so once a
                // default is registered, every name takes this branch.
                if (webApplication.HasApplication(applicationName))
                {
                    var sb = new StringBuilder();
                    sb.Append("<!DOCTYPE html>");
                    var culture = Application.Current.Configuration.Environment.GetApplicationCulture();
                    sb.AppendFormat("<html lang=\"{0}\">", culture);

                    sb.Append("<head>");

                    sb.AppendFormat("<script type=\"importmap\">", Application.Current.ResolveUrl("~/importmap.json"));
                    sb.Append("{");
                    sb.Append("\"imports\": {");
                    // Maps the bare specifier "lanvaro" to the library bundle, which
                    // JavascriptModuleRenderer serves through its "mjs" extension registration.
                    // The "lanvaro/" prefix maps sub-paths onto the URL returned by
                    // ResolveUrl("").
                    sb.AppendFormat("\"lanvaro\": \"{0}\",", Application.Current.ResolveUrl("~/lanvaro.lib.mjs"));
                    sb.AppendFormat("\"lanvaro/\": \"{0}\"", Application.Current.ResolveUrl(""));
                    sb.Append("}");
                    sb.Append("}");
                    sb.Append("</script>");

                    sb.Append("<meta content=\"text/html;charset=utf-8\" http-equiv=\"Content-Type\" />");
                    sb.Append("<meta content=\"utf-8\" http-equiv=\"encoding\" />");
                    sb.AppendFormat("<title>{0}</title>", Application.Current.Mapping.Branding.Name);
                    sb.Append("<style>");
                    // Works with the script that sets the root element's class to "js": whenever
                    // scripts run, the "no-javascript" error block is hidden, so it stays visible
                    // only when they do not.
                    sb.Append(".js .no-javascript { display:none; }");
                    sb.Append("</style>");
                    sb.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no\" />");
                    sb.Append("<meta name=\"mobile-web-app-capable\" content=\"yes\" />");
                    sb.AppendFormat("<link rel=\"manifest\" href=\"{0}\">", Application.Current.ResolveUrl("~/assets/lanvaro.manifest"));
                    sb.AppendFormat("<link rel=\"icon\" type=\"image/png\" href=\"{0}\">", Application.Current.ResolveUrl(Application.Current.Mapping.Branding.GetFavicon()));
                    sb.Append("<script>document.documentElement.className = 'js';</script>");
                    // The manifest URL embeds the application name taken from the request; for
                    // example, "admin" gives "~/assets/admin.manifest", a path matched by the
                    // ManifestRenderer route registered in WebApplication.Apply. It is
                    // HTML-encoded because it lands in an attribute. The literal "~/lanvaro.mjs"
                    // src is resolved later by the global replace.
                    sb.AppendFormat("<script type=\"module\" data-lanvaro-manifest=\"{0}\" src=\"~/lanvaro.mjs\"></script>", WebUtility.HtmlEncode(Application.Current.ResolveUrl($"~/assets/{applicationName}.manifest")));
                    sb.Append("</head>");

                    sb.Append("<body>");
                    sb.Append("<div class=\"lanvaro-container\">");
                    sb.Append("<div class=\"loading-error no-javascript\">");
                    sb.Append("<h1 class=\"title\">");
                    sb.AppendFormat("<svg class=\"icon\"><use xlink:href=\"{0}\"></use></svg>", Application.Current.ResolveUrl("~/assets/calribex.lanvaro.ui/images/global.svg#exclamination"));
                    sb.Append("<span>This application requires javascript</span>");
                    sb.Append("</h1>");
                    sb.Append("<div class=\"explaination\">JavaScript must be enabled in order for you to use LANVARO. However, it seems JavaScript is either disabled or not supported by your browser. To use LANVARO, enable JavaScript by changing your browser options, then <a href>try again</a>. For more information review our <a href=\"https://vendor.example/application/requirements/\" target=\"_blank\">requirements</a> page.</div>");
                    sb.Append("</div>");
                    sb.Append("<div class=\"lanvaro\">");
                    sb.Append("</div>");
                    sb.Append("</div>");
                    sb.Append("</body>");

                    sb.Append("</html>");

                    var output = sb.ToString();

                    // Rewrites every remaining "~/" literal, including the module script src, to
                    // the value of Application.Current.ResolveUrl().
                    output = output.Replace("~/", Application.Current.ResolveUrl());

                    APIWriter.WriteBinary(context.Response, Encoding.UTF8.GetBytes(output), "text/html");
                }

                else
                {
                    // The status is set first, and the small page below is still sent as the body
                    // of the not-found response.
                    context.Response.Status = new APIStatus(StatusCode.PATH_NOT_FOUND);

                    var sb = new StringBuilder();
                    sb.Append("<!DOCTYPE html>");
                    var culture = Application.Current.Configuration.Environment.ApplicationCulture;
                    sb.AppendFormat("<html lang=\"{0}\">", culture);

                    sb.Append("<head>");

                    sb.Append("<body>");
                    sb.Append("NOT FOUND!");
                    sb.Append("</body>");

                    sb.Append("</html>");

                    var output = sb.ToString();

                    output = output.Replace("~/", Application.Current.ResolveUrl());

                    APIWriter.WriteBinary(context.Response, Encoding.UTF8.GetBytes(output), "text/html");
                }
            }

            else
            {
                throw new APIMethodNotAllowedException(context);
            }
        }

        /// <summary>
        /// Keyed only on this assembly's name and build date, so the cached page changes when the
        /// UI assembly is rebuilt, not when applications or cultures change.
        /// </summary>
        public string GetCacheHash(IAPIContext context)
        {
            var assembly = this.GetType().Assembly;

            var buildDate = assembly.GetBuildDate();

            return string.Format("{0};{1}", assembly.GetFullName(), buildDate.ToString("s"));
        }
    }
}
