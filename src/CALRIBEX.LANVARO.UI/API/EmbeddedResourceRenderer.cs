/*
 * Serves a file embedded in a loaded assembly. The first segment of the request path names the
 * assembly, and the remaining segments name the resource inside it. Execute resolves the assembly,
 * rebuilds the inner path, and passes it to Api.WriteHtml when it ends in ".html" or to
 * Api.WriteBinary otherwise. GetLastModifiedDate and GetCacheHash both take their values from that
 * assembly's build date, so their results change only when the assembly is rebuilt.
 */
using System;
using System.Linq;
using System.Reflection;
using CALRIBEX.LANVARO.API;

namespace CALRIBEX.LANVARO.UI.API
{
    public class EmbeddedResourceApi : Api, IAnonymousApi, IStaticContentApi, ICachableApi
    {
        private Assembly GetAssembly(IAPIContext context)
        {
            var parts = context.Request.RequestPath.Split('/');

            // A path without a slash, such as "images", splits into one part and leaves no
            // resource name, so it is treated as unresolvable.
            if (parts.Length < 2)
            {
                return null;
            }

            var assemblyName = parts.FirstOrDefault();

            return Application.Current.Mapping.Assembly.GetAssembly(assemblyName);
        }

        public override void Execute(IAPIContext context)
        {
            var assembly = this.GetAssembly(context);

            if (assembly == null)
            {
                // Reached when the path has fewer than two segments or when no assembly matches
                // the first one.
                throw new APIException(StatusCode.PATH_NOT_FOUND);
            }

            var parts = context.Request.RequestPath.Split('/');

            // Drops the assembly segment, so "calribex.lanvaro.ui/images/global.svg" becomes
            // "images/global.svg".
            var routePath = string.Join("/", parts.Skip(1));

            if (routePath.EndsWith(".html"))
            {
                Api.WriteHtml(context, assembly, routePath);
            }

            else
            {
                Api.WriteBinary(context, assembly, routePath);
            }
        }

        public DateTime? GetLastModifiedDate(IAPIContext context)
        {
            var parts = context.Request.RequestPath.Split('/');

            if (parts.Length < 2)
            {
                return null;
            }

            var assemblyName = parts.FirstOrDefault();

            var assembly = Application.Current.Mapping.Assembly.GetAssembly(assemblyName);

            if (assembly == null)
            {
                return null;
            }

            return assembly.GetBuildDate();
        }

        public string GetCacheHash(IAPIContext context)
        {
            var assembly = this.GetAssembly(context);

            if (assembly == null)
            {
                return null;
            }

            var buildDate = assembly.GetBuildDate();

            return string.Format("{0};{1}", assembly.GetFullName(), buildDate.ToString("s"));
        }
    }
}
