/*
 * Serves JavaScript registered with the WebApplication module, for a request path that is a single
 * segment with no slash. A name ending in ".lib" returns that module's registered resources joined
 * in registration order; any other name returns the module's boot script. A missing boot script, a
 * missing WebApplication module and a path containing a slash each produce a not-found status,
 * while an unknown ".lib" name yields an empty script.
 */
using System.Reflection;
using System.Text;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.API.Request;
using CALRIBEX.LANVARO.UI.Module;

namespace CALRIBEX.LANVARO.UI.API
{
    public class JavascriptModuleRenderer : Api, IAnonymousApi, IStaticContentApi, ICachableApi
    {
        private void RenderModule(IAPIContext context, string name)
        {
            var webApplication = Application.Current.ResolveModule<WebApplication>();

            if (webApplication != null)
            {
                // Names are matched case-insensitively. An unknown name gives an empty list, so
                // the response is an empty script rather than not found.
                var resources = webApplication.GetJavascriptModuleResources(name);

                var sb = new StringBuilder();

                foreach (var resource in resources)
                {
                    var buffer = Application.Current.ResolveEmbeddedResource(resource);
                    var script = Encoding.UTF8.GetString(buffer);
                    // Removes the first character of each decoded resource, the position where a
                    // UTF-8 byte-order mark decodes to U+FEFF. An empty resource makes Substring
                    // throw. A blank line separates consecutive resources.
                    sb.AppendLine(script.Substring(1));
                    sb.AppendLine();
                }

                var bytes = Encoding.UTF8.GetBytes(sb.ToString());
                APIWriter.WriteBinary(context.Response, bytes, "application/javascript");
            }
            else
            {
                context.Response.Status = new APIStatus(StatusCode.PATH_NOT_FOUND);
            }
        }

        private void RenderBootScript(IAPIContext context, string name)
        {
            var webApplication = Application.Current.ResolveModule<WebApplication>();

            if (webApplication != null)
            {
                var bootResource = webApplication.GetBootScript(name);

                if (!string.IsNullOrEmpty(bootResource))
                {
                    var buffer = Application.Current.ResolveEmbeddedResource(bootResource);
                    var script = Encoding.UTF8.GetString(buffer);
                    var bytes = Encoding.UTF8.GetBytes(script);
                    APIWriter.WriteBinary(context.Response, bytes, "application/javascript");
                }
                else
                {
                    context.Response.Status = new APIStatus(StatusCode.PATH_NOT_FOUND);
                }
            }
            else
            {
                context.Response.Status = new APIStatus(StatusCode.PATH_NOT_FOUND);
            }
        }

        public override void Execute(IAPIContext context)
        {
            if (!context.Request.RequestPath.Contains("/"))
            {
                var name = context.Request.RequestPath;

                var ext = ".lib";

                if (name.EndsWith(ext))
                {
                    // "vue-website.lib" becomes "vue-website", which bundles the six resources
                    // WebApplication.Apply registers for it; "vue-website" alone returns its boot
                    // script.
                    name = name.Substring(0, name.Length - ext.Length);

                    this.RenderModule(context, name);
                }
                else
                {
                    this.RenderBootScript(context, name);
                }
            }

            else
            {
                context.Response.Status = new APIStatus(StatusCode.PATH_NOT_FOUND);
            }
        }

        public string GetCacheHash(IAPIContext context)
        {
            // Depends only on this class's assembly build date, so the hash does not change when
            // only embedded resources from other assemblies change.
            var assembly = this.GetType().Assembly;

            var buildDate = assembly.GetBuildDate();

            return string.Format("{0};{1}", assembly.GetFullName(), buildDate.ToString("s"));
        }
    }
}
