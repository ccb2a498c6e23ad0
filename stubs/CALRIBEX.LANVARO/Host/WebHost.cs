// Stand-in for the LANVARO host: the HTTP host (System.Net.HttpListener) that routes requests to the registered Apis and sockets.
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.API.Request;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Security.Principal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace CALRIBEX.LANVARO.Host
{
    public class ApiRequest : IAPIRequest
    {
        public HttpListenerRequest Http { get; set; }

        public string GetValue(string name) => Http.QueryString[name];

        public T GetValue<T>(string name)
        {
            var value = GetValue(name);
            return value == null ? default(T) : new JValue(value).ToObject<T>();
        }

        public APIMethod Method { get; set; }

        public string OriginalUrl { get; set; }

        public string RequestPath { get; set; }
    }

    public class ApiResponse : IAPIResponse
    {
        public string ContentType { get; set; }

        public APIStatus Status { get; set; }

        public byte[] Body { get; set; }

        public string FileName { get; set; }

        public void WriteObject(object value)
        {
            Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, WebHost.JsonSettings));
            ContentType = ContentType ?? "application/json";
        }
    }

    public class ApiContext : IAPIContext
    {
        public IAPIRequest Request { get; set; }

        public IAPIResponse Response { get; set; }
    }

    /// <summary>A ContentPointer travels as its string (`customer/{id}`).</summary>
    public class ContentPointerConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ContentPointer);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value == null ? null : ContentPointer.Parse((string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(value.ToString());
    }

    /// <summary>
    /// Serves an Application on a URL: `POST api/socket` calls a socket method; any other request goes to the first
    /// matching Api (regex routes, path prefixes, extensions, the default path). The URL's path is the ListenPath.
    /// </summary>
    public sealed class WebHost : IDisposable
    {
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = true } },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = { new ContentPointerConverter() }
        };

        private readonly Application _application;
        private readonly HttpListener _listener = new HttpListener();

        public WebHost(Application application, string url)
        {
            _application = application;
            url = url.EndsWith("/") ? url : url + "/";
            _application.ListenPath = new Uri(url).AbsolutePath;
            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(Listen);
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private async Task Handle(HttpListenerContext http)
        {
            var response = new ApiResponse();
            try
            {
                var authorization = http.Request.Headers["Authorization"];
                var token = authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization.Substring(7).Trim() : null;
                _application.User = Application.GetUser(token, http.Request.Headers["X-Device-ID"]);
                System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = _application.Configuration.Environment.ApplicationCulture;

                var path = Uri.UnescapeDataString(http.Request.Url.AbsolutePath);
                var listenPath = _application.ListenPath;
                if (!(path + "/").StartsWith(listenPath, StringComparison.OrdinalIgnoreCase))
                {
                    throw new APIException(StatusCode.PATH_NOT_FOUND);
                }
                var relative = path.Length > listenPath.Length ? path.Substring(listenPath.Length) : "";
                var method = Enum.TryParse(http.Request.HttpMethod, out APIMethod m) ? m : APIMethod.OTHER;

                if (method == APIMethod.POST && string.Equals(relative, "api/socket", StringComparison.OrdinalIgnoreCase))
                {
                    string body;
                    using (var reader = new System.IO.StreamReader(http.Request.InputStream, Encoding.UTF8))
                    {
                        body = await reader.ReadToEndAsync();
                    }
                    await CallSocket(body, response);
                }
                else if (!Execute(http, new ApiRequest { Http = http.Request, Method = method, OriginalUrl = path }, relative, response))
                {
                    http.Response.StatusCode = 304;
                    http.Response.Close();
                    return;
                }
            }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                http.Response.StatusCode = GetStatusCode(e);
                response.ContentType = "application/json";
                response.Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { error = e.Message, type = e.GetType().Name }));
                response.FileName = null;
                response.Status = null;
            }
            if (response.Status != null)
            {
                http.Response.StatusCode = GetStatusCode(response.Status.Code);
            }
            if (response.FileName != null)
            {
                http.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + response.FileName + "\"");
            }
            http.Response.ContentType = response.ContentType;
            var bytes = response.Body ?? new byte[0];
            http.Response.ContentLength64 = bytes.Length;
            http.Response.OutputStream.Write(bytes, 0, bytes.Length);
            http.Response.Close();
        }

        /// <summary>Runs the Api the path routes to; false where the caller's ETag is still valid (304).</summary>
        private bool Execute(HttpListenerContext http, ApiRequest request, string relative, ApiResponse response)
        {
            var api = _application.Mapping.API;
            Type type = null;
            var route = api.Regexes.FirstOrDefault(i => Regex.IsMatch(relative, i.Pattern));
            if (route != null)
            {
                type = route.ApiType;
                request.RequestPath = relative;
            }
            else if ((route = api.Paths.FirstOrDefault(i => relative.StartsWith(i.Pattern, StringComparison.OrdinalIgnoreCase))) != null)
            {
                type = route.ApiType;
                request.RequestPath = relative.Substring(route.Pattern.Length);
            }
            else if ((route = api.Extensions.FirstOrDefault(i => relative.EndsWith(i.Pattern, StringComparison.OrdinalIgnoreCase))) != null)
            {
                type = route.ApiType;
                request.RequestPath = relative.Substring(0, relative.Length - route.Pattern.Length);
            }
            else
            {
                type = api.DefaultApi;
                request.RequestPath = relative;
            }
            if (type == null)
            {
                throw new APIException(StatusCode.PATH_NOT_FOUND);
            }

            var instance = (Api)Activator.CreateInstance(type, true);
            var context = new ApiContext { Request = request, Response = response };
            var hash = (instance as ICachableApi)?.GetCacheHash(context);
            var etag = hash == null ? null : "\"" + Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(hash))) + "\"";
            if (etag != null && http.Request.Headers["If-None-Match"] == etag)
            {
                return false;
            }
            var lastModified = type.GetMethod("GetLastModifiedDate", new[] { typeof(IAPIContext) })?.Invoke(instance, new object[] { context }) as DateTime?;

            instance.Execute(context);

            if (response.Status == null && etag != null)
            {
                http.Response.AddHeader("ETag", etag);
            }
            if (response.Status == null && lastModified != null)
            {
                http.Response.AddHeader("Last-Modified", lastModified.Value.ToUniversalTime().ToString("r"));
            }
            return true;
        }

        /// <summary>`{"socket": name, "method": name, "args": {...}}`: calls the method, args bound by parameter name; answers its value.</summary>
        private async Task CallSocket(string body, ApiResponse response)
        {
            JObject call;
            try
            {
                call = JObject.Parse(body);
            }
            catch (JsonException e)
            {
                throw new APIException(StatusCode.INVALID_REQUEST, e.Message, e);
            }
            var args = call["args"] as JObject ?? new JObject();
            var socket = _application.Mapping.API.Sockets.FirstOrDefault(i => string.Equals(i.Name, (string)call["socket"], StringComparison.OrdinalIgnoreCase));
            var candidates = socket?.Type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(i => !i.IsSpecialName && string.Equals(i.Name, (string)call["method"], StringComparison.OrdinalIgnoreCase)).ToList();
            if (candidates == null || candidates.Count == 0)
            {
                throw new APIException(StatusCode.PATH_NOT_FOUND, "Unknown socket or method: " + call["socket"] + "." + call["method"], null);
            }
            if (!socket.AllowAnonymous && !_application.User.IsSignedIn)
            {
                throw new APIException(StatusCode.NOT_AUTHENTICATED, "Not signed in", null);
            }

            var method = candidates.FirstOrDefault(i => i.GetParameters().All(p => p.IsOptional || GetArgument(args, p.Name) != null)) ?? candidates[0];
            var serializer = JsonSerializer.Create(JsonSettings);
            var values = method.GetParameters().Select(p =>
            {
                var token = GetArgument(args, p.Name);
                if (token == null || token.Type == JTokenType.Null)
                {
                    return p.HasDefaultValue ? p.DefaultValue : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
                }
                return token.ToObject(p.ParameterType, serializer);
            }).ToArray();

            // the call is one unit of work: kept when it succeeds, dropped when it throws
            StoreData.BeginWork();
            object result;
            try
            {
                result = method.Invoke(Activator.CreateInstance(socket.Type), values);
                if (result is Task task)
                {
                    await task;
                    result = method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task) : null;
                }
                EntityStore.Flush();
            }
            catch (Exception)
            {
                EntityStore.Rollback();
                throw;
            }

            if (result is FileContent file)
            {
                var properties = file.GetType().GetProperties();
                var fileName = (string)properties.First(i => i.PropertyType == typeof(string)).GetValue(file);
                var data = (byte[])properties.First(i => i.PropertyType == typeof(byte[])).GetValue(file);
                APIWriter.WriteBinary(response, data, MimeMapping.MimeUtility.GetMimeMapping(fileName), fileName);
            }
            else
            {
                response.WriteObject(result);
            }
        }

        private static JToken GetArgument(JObject args, string name)
        {
            return args.Properties().FirstOrDefault(i => string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        private static int GetStatusCode(StatusCode code)
        {
            switch (code)
            {
                case StatusCode.PATH_NOT_FOUND: return 404;
                case StatusCode.INVALID_REQUEST: return 400;
                case StatusCode.NOT_AUTHENTICATED: return 401;
                default: return 500;
            }
        }

        private static int GetStatusCode(Exception e)
        {
            switch (e)
            {
                case APIException api: return GetStatusCode(api.Code);
                case NotAuthenticatedException _: return 401;
                case VerificationRequiredException _: return 401;
                case NotAuthorizedException _: return 403;
                case AccountException _: return 403;
                case APIMethodNotAllowedException _: return 405;
                case ObjectNotFoundException _: return 404;
                default: return 500;
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
