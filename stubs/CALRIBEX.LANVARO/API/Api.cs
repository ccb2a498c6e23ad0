// Stand-in for the LANVARO host: a plain, in-memory replacement of the host types this module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.API.Request;
using CALRIBEX.LANVARO.EntityServices.MQL;
using CALRIBEX.LANVARO.Model.ImageProcessing;
using CALRIBEX.LANVARO.Config;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Mapping.Schema;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Attribute;
using CALRIBEX.LANVARO.Security;
using CALRIBEX.LANVARO.Security.Principal;
using CALRIBEX.LANVARO.Statistics;

namespace CALRIBEX.LANVARO.API
{
    public abstract class Api
    {
        public abstract void Execute(IAPIContext context);

        public static void WriteBinary(IAPIContext context, Assembly assembly, string path)
        {
            throw new NotImplementedException();
        }

        public static void WriteHtml(IAPIContext context, Assembly assembly, string path)
        {
            throw new NotImplementedException();
        }
    }

    public class APIException : System.Exception
    {
        public APIException(StatusCode code)
        {
        }

        public APIException(StatusCode code, string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class APIMethodNotAllowedException : System.Exception
    {
        public APIMethodNotAllowedException(IAPIContext context)
        {
        }
    }

    public class APIStatus
    {
        public APIStatus(StatusCode code)
        {
        }
    }

    public static class APIWriter
    {
        public static void WriteBinary(IAPIResponse response, byte[] data, string contentType)
        {
            throw new NotImplementedException();
        }

        public static void WriteBinary(IAPIResponse response, byte[] data, string contentType, string filename)
        {
            throw new NotImplementedException();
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
    }
}

namespace CALRIBEX.LANVARO.API.Request
{
    public enum APIMethod
    {
        GET
    }
}

namespace CALRIBEX.LANVARO.API.Serializer
{
    public class CamelCaseToPascalCaseExpandoObjectConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }

    public class DefaultJsonContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {

    }
}
