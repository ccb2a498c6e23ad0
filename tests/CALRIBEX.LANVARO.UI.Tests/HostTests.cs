/*
 * Covers the web host itself. Each fact starts its own TestHost and checks the HTML app page, the
 * web manifest, bundled JavaScript modules, embedded assets with caching, the getConfiguration
 * reply, module registration, hosting under a sub path and the socket's error codes. Most checks
 * go through host.Get and host.Call, while Send lets a plain HttpClient reach a host URL directly.
 * AuthorModule adds links, a page, an app and an input control folder, and ModuleRegistration
 * registers it after startup to find them in the configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using CALRIBEX.LANVARO.Host;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.UI.Module;
using LANVARO.Example.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CALRIBEX.LANVARO.UI.Tests
{
    /// <summary>
    /// No state is shared; each fact builds its host in a using block so it is disposed at the end.
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// Reads the whole body synchronously, matching the synchronous Send.
        /// </summary>
        private static string Text(HttpResponseMessage response) => new StreamReader(response.Content.ReadAsStream()).ReadToEnd();

        /// <summary>
        /// A POST gets empty string content and a GET gets no content.
        /// </summary>
        private static HttpResponseMessage Send(HttpClient client, HttpMethod method, string url) => client.Send(new HttpRequestMessage(method, url) { Content = method == HttpMethod.Post ? new StringContent("") : null });

        [Fact]
        public void AppPage()
        {
            using (var host = new TestHost())
            {
                var page = Text(host.Get("/"));
                // The html lang attribute follows the configured application culture.
                Assert.Contains("<html lang=\"" + host.Application.Configuration.Environment.ApplicationCulture + "\">", page);
                Assert.Contains("<title>LANVARO</title>", page);
                Assert.Contains("href=\"/assets/lanvaro.manifest\"", page);
                // No app-relative ~/ path is left in the served page.
                Assert.DoesNotContain("~/", page);
                // /reports serves the page bound to the reports manifest instead.
                Assert.Contains("data-lanvaro-manifest=\"/assets/reports.manifest\"", Text(host.Get("/reports")));
                using (var client = new HttpClient())
                {
                    // The app page answers a POST to the host URL with 405 Method Not Allowed.
                    Assert.Equal(405, (int)Send(client, HttpMethod.Post, host.Url).StatusCode);
                }
            }
        }

        [Fact]
        public void AppManifest()
        {
            using (var host = new TestHost())
            {
                var manifest = JObject.Parse(Text(host.Get("assets/lanvaro.manifest")));
                Assert.Equal("LANVARO", (string)manifest["name"]);
                Assert.Equal("LANVARO", (string)manifest["short_name"]);
                // There are two icons, maskable first and then any, both 250x250.
                Assert.Equal(new[] { "maskable", "any" }, manifest["icons"].Select(i => (string)i["purpose"]));
                Assert.All(manifest["icons"], i => Assert.Equal("250x250", (string)i["sizes"]));
                Assert.EndsWith("api/socket", (string)manifest["socket"]["url"]);
                Assert.Equal("/assets/calribex.lanvaro.ui/template/app.js", (string)manifest["app"]["src"]);
                Assert.Equal("/", (string)manifest["app"]["baseUrl"]);
                // The app script named in the manifest is itself served.
                Assert.Equal(200, (int)host.Get((string)manifest["app"]["src"]).StatusCode);
            }
        }

        [Fact]
        public void JavascriptModules()
        {
            using (var host = new TestHost())
            {
                // lanvaro.mjs holds only the boot file's line, and the lib bundle starts with the
                // string extensions, keeps socket before reporting and has no byte order mark
                // between joined files.
                Assert.Equal("// placeholder: js/boot/lanvaro.js", Text(host.Get("lanvaro.mjs")).Trim());
                var lib = Text(host.Get("lanvaro.lib.mjs"));
                Assert.StartsWith("// placeholder: js/extensions/string.js", lib);
                Assert.True(lib.IndexOf("js/module/socket.js") < lib.IndexOf("js/module/reporting.js"));
                Assert.False(lib.Contains('\uFEFF'));
                // The split count minus one is the number of times the marker text appears in the
                // service bundle.
                Assert.Equal(9, Text(host.Get("service.lib.mjs")).Split("placeholder").Length - 1);
                Assert.Contains("js/boot/vue-website.js", Text(host.Get("vue-website.mjs")));
                // Unknown bundle names and names containing a slash both give 404.
                Assert.Equal(404, (int)host.Get("nothing.mjs").StatusCode);
                Assert.Equal(404, (int)host.Get("a/b.mjs").StatusCode);
            }
        }

        [Fact]
        public void EmbeddedAssets()
        {
            using (var host = new TestHost())
            {
                var response = host.Get("assets/calribex.lanvaro.ui/js/module/socket.js");
                Assert.Equal(200, (int)response.StatusCode);
                // Embedded JavaScript is served with a javascript media type and a Last-Modified
                // header.
                Assert.Contains("javascript", response.Content.Headers.ContentType.MediaType);
                Assert.NotNull(response.Content.Headers.LastModified);
                var etag = response.Headers.ETag.Tag;
                // Sending the ETag back gives 304 Not Modified.
                Assert.Equal(304, (int)host.Get("assets/calribex.lanvaro.ui/js/module/socket.js", etag).StatusCode);
                // An unknown assembly folder and an unknown resource in a known one both give 404.
                Assert.Equal(404, (int)host.Get("assets/nosuchassembly/x.js").StatusCode);
                Assert.Equal(404, (int)host.Get("assets/calribex.lanvaro.ui/nosuch.js").StatusCode);
            }
        }

        [Fact]
        public void Configuration()
        {
            using (var host = new TestHost())
            {
                // getConfiguration answers without a token.
                var (status, config) = host.Call("lanvaro", "getConfiguration", new { });
                Assert.Equal(200, status);
                // Pages and apps are compared as ordered property name lists.
                Assert.Equal(new[] { "signin", "configure", "store" }, ((JObject)config["pages"]).Properties().Select(i => i.Name));
                Assert.Equal("store", (string)config["defaultPage"]);
                Assert.Equal(new[] { "settings", "warehouse", "analytics", "reports" }, ((JObject)config["apps"]).Properties().Select(i => i.Name));
                Assert.NotNull(config["dashboardWidgets"]["entity-table"]);
                Assert.Equal(11, config["statisticWidgets"].Count());
                Assert.Contains(config["controls"]["primaryTypeInputControls"], i => (string)i["type"] == "string" && (string)i["format"] == "html");
                Assert.Equal(2, config["controls"]["complexTypeInputControls"].Count());
                Assert.Equal(357, config["resources"]["default"].Count());
                // Each module entry has a name and version, and the web application module is
                // named by its full type name.
                Assert.Contains(config["modules"], i => (string)i["name"] == typeof(LANVAROWebApplication).FullName && (string)i["version"] == "1.0.0.0");
                Assert.Contains(config["models"], i => (string)i["name"] == "CALRIBEX.LANVARO.UI");
                var lanvaro = config["apis"].Single(i => (string)i["name"] == "lanvaro")["methods"].Select(i => (string)i);
                Assert.Contains("getConfiguration", lanvaro);
                // There is one API entry per mapped socket.
                Assert.Equal(host.Application.Mapping.API.Sockets.Count(), config["apis"].Count());
                Assert.Equal(13, config["reporting"]["dateSelection"].Count());
                // Date selections are computed from the current day, so one of them ends today.
                Assert.Contains(config["reporting"]["dateSelection"], i => ((DateTime)i["end"]).Date == DateTime.Today);
                Assert.Equal("LANVARO", (string)config["branding"]["name"]);
                Assert.Equal("/assets/calribex.lanvaro.ui/images/icons.svg", (string)config["branding"]["iconLibraries"]["lanvaro"]);
                // The first MQL operator has the names eq and is and applies to strings.
                Assert.Equal(new[] { "eq", "is" }, config["mql"]["operators"][0]["names"].Select(i => (string)i));
                Assert.Equal("string", (string)config["mql"]["operators"][0]["types"][0]);
                Assert.False((bool)config["isConfigured"]);
                Assert.Equal("1.0.0.0", (string)config["version"]);
                Assert.Equal("https://www.product.example", (string)config["productUrl"]);
                Assert.NotEmpty(config["passwordRequirements"]);
                Assert.NotNull(config["expression"]["email"][0]["regex"]);
            }
        }

        /// <summary>
        /// Registers a header link, an input control folder, a page and an embedded app on the web
        /// application module; the first two calls chain.
        /// </summary>
        public class AuthorModule : CALRIBEX.LANVARO.Module.Module
        {
            public override void Apply(ApplicationMappingConfiguration mapping)
            {
                mapping.Modules.GetModule<LANVAROWebApplication>()
                    .RegisterMenuLink("Help", "https://help.example")
                    .RegisterInputControlFolder("plugins-test");
                mapping.Modules.GetModule<LANVAROWebApplication>().RegisterPage("about", "/about.vue");
                // The ~/ path of an embedded app resolves against the registering assembly's
                // lower-cased asset folder, as asserted below.
                mapping.Modules.GetModule<LANVAROWebApplication>().RegisterEmbeddedApp("crm", "CRM", "~/crm.vue");
            }
        }

        [Fact]
        public void ModuleRegistration()
        {
            // The control folder is read relative to the working directory, and its manifest
            // declares a string control named color.
            Directory.CreateDirectory("plugins-test/color");
            File.WriteAllText("plugins-test/color/manifest.json", "{\"type\": \"System.String\", \"name\": \"color\", \"location\": \"color.vue\"}");
            using (var host = new TestHost())
            {
                // Registering a module after startup still changes what getConfiguration returns.
                host.Application.Mapping.Modules.RegisterModule<AuthorModule>();
                var (status, config) = host.Call("lanvaro", "getConfiguration", null);
                Assert.Equal("https://help.example", (string)config["headerLinks"][0]["url"]);
                Assert.Equal("/about.vue", (string)config["pages"]["about"]);
                Assert.Equal("~/assets/calribex.lanvaro.ui.tests/crm.vue", (string)config["apps"]["crm"]);
                Assert.Contains(config["controls"]["primaryTypeInputControls"], i => (string)i["format"] == "color" && (string)i["resourceUrl"] == "/plugins-test/color/color.vue");
                var web = host.Application.Mapping.Modules.GetModule<LANVAROWebApplication>();
                // Registering a resource library named Default throws MappingException.
                Assert.Throws<MappingException>(() => web.RegisterResourceLibrary<HostTests>("Default"));
            }
        }

        [Fact]
        public void ListenPathFollowsTheUrl()
        {
            // Binding port 0 lets the OS pick a free port, and stopping the listener frees it for
            // WebHost.
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            var port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var url = "http://127.0.0.1:" + port + "/app/";
            // A real WebHost on the /app/ sub path is used here instead of TestHost.
            using (new WebHost(Program.CreateApplication(new string[0]), url))
            using (var client = new HttpClient())
            {
                var page = Text(Send(client, HttpMethod.Get, url));
                // Page links, the socket URL and the base URL all carry the /app/ prefix.
                Assert.Contains("href=\"/app/assets/lanvaro.manifest\"", page);
                Assert.Contains("src=\"/app/lanvaro.mjs\"", page);
                var manifest = JObject.Parse(Text(Send(client, HttpMethod.Get, url + "assets/lanvaro.manifest")));
                Assert.Equal("/app/api/socket", (string)manifest["socket"]["url"]);
                Assert.Equal("/app/", (string)manifest["app"]["baseUrl"]);
                // Outside the prefix the host answers 404.
                Assert.Equal(404, (int)Send(client, HttpMethod.Get, "http://127.0.0.1:" + port + "/").StatusCode);
            }
        }

        [Fact]
        public void SocketRules()
        {
            using (var host = new TestHost())
            {
                // Socket and method names match regardless of case.
                Assert.Equal(200, host.Call("LANVARO", "GetConfiguration", null).Status);
                var (status, body) = host.Call("grid", "query", new { });
                // grid.query needs a token, and the 401 reply is typed APIException.
                Assert.Equal(401, status);
                Assert.Equal("APIException", (string)body["type"]);
                // An unknown socket and an unknown method both give 404.
                Assert.Equal(404, host.Call("nosuch", "query", null).Status);
                Assert.Equal(404, host.Call("lanvaro", "nosuch", null).Status);
            }
        }
    }
}
