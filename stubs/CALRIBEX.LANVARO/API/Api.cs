// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using CALRIBEX.LANVARO.API.Request;

namespace CALRIBEX.LANVARO.API
{
    public abstract class Api
    {
        public abstract void Execute(IAPIContext context);

        /// <summary>Writes the manifest resource <paramref name="path"/> of <paramref name="assembly"/>, typed by its extension; 404 where there is none.</summary>
        public static void WriteBinary(IAPIContext context, Assembly assembly, string path)
        {
            WriteResource(context, assembly, path, MimeMapping.MimeUtility.GetMimeMapping(path));
        }

        public static void WriteHtml(IAPIContext context, Assembly assembly, string path)
        {
            WriteResource(context, assembly, path, "text/html");
        }

        private static void WriteResource(IAPIContext context, Assembly assembly, string path, string contentType)
        {
            using (var stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    throw new APIException(StatusCode.PATH_NOT_FOUND);
                }
                var buffer = new System.IO.MemoryStream();
                stream.CopyTo(buffer);
                APIWriter.WriteBinary(context.Response, buffer.ToArray(), contentType);
            }
        }
    }

    public class APIException : System.Exception
    {
        public APIException(StatusCode code) : base(code.ToString())
        {
            Code = code;
        }

        public APIException(StatusCode code, string message, Exception inner) : base(message, inner)
        {
            Code = code;
        }

        public StatusCode Code { get; }
    }

    public class APIMethodNotAllowedException : System.Exception
    {
        public APIMethodNotAllowedException(IAPIContext context) : base("Method not allowed: " + context.Request.Method)
        {
        }
    }

    public class APIStatus
    {
        public APIStatus(StatusCode code)
        {
            Code = code;
        }

        public StatusCode Code { get; }
    }

    public static class APIWriter
    {
        public static void WriteBinary(IAPIResponse response, byte[] data, string contentType) => WriteBinary(response, data, contentType, null);

        /// <summary>Sends <paramref name="data"/> as the answer; with a file name as an attachment.</summary>
        public static void WriteBinary(IAPIResponse response, byte[] data, string contentType, string filename)
        {
            var target = (CALRIBEX.LANVARO.Host.ApiResponse)response;
            target.ContentType = contentType;
            target.Body = data;
            target.FileName = filename;
        }
    }

    public interface IAnonymousApi
    {

    }

    public interface IAPIContext
    {
        IAPIRequest Request { get; }

        IAPIResponse Response { get; }
    }

    public interface IAPIRequest
    {
        string GetValue(string name);

        T GetValue<T>(string name);

        APIMethod Method { get; }

        string OriginalUrl { get; }

        string RequestPath { get; }
    }

    public interface IAPIResponse
    {
        string ContentType { get; set; }

        APIStatus Status { get; set; }

        void WriteObject(object value);
    }

    public interface ICachableApi
    {
        string GetCacheHash(IAPIContext context);
    }

    public interface IStaticContentApi
    {

    }

    public enum StatusCode
    {
        PATH_NOT_FOUND,
        INVALID_REQUEST,
        NOT_AUTHENTICATED
    }

    public class WebSocketConfigurationItem
    {
        public IEnumerable<string> Methods { get; set; }

        public string Name { get; set; }

        public Type Type { get; set; }

        public bool AllowAnonymous { get; set; }
    }
}

namespace CALRIBEX.LANVARO.API.Request
{
    public enum APIMethod
    {
        GET,
        POST,
        PUT,
        DELETE,
        OTHER
    }
}

namespace CALRIBEX.LANVARO.API.Serializer
{
    /// <summary>Reads a JSON object into an ExpandoObject whose member names are PascalCase (`name` becomes `Name`).</summary>
    public class CamelCaseToPascalCaseExpandoObjectConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ExpandoObject);

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            return ToExpando(Newtonsoft.Json.Linq.JToken.Load(reader));
        }

        private static object ToExpando(Newtonsoft.Json.Linq.JToken token)
        {
            if (token is Newtonsoft.Json.Linq.JObject value)
            {
                IDictionary<string, object> expando = new ExpandoObject();
                foreach (var property in value.Properties())
                {
                    expando[char.ToUpperInvariant(property.Name[0]) + property.Name.Substring(1)] = ToExpando(property.Value);
                }
                return expando;
            }
            if (token is Newtonsoft.Json.Linq.JArray array)
            {
                return array.Select(ToExpando).ToList();
            }
            return ((Newtonsoft.Json.Linq.JValue)token).Value;
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            serializer.Serialize(writer, new Dictionary<string, object>((IDictionary<string, object>)value));
        }
    }

    /// <summary>The host's contract resolver: Newtonsoft's defaults (member names matched without regard to case).</summary>
    public class DefaultJsonContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {

    }
}
